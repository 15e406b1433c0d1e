// The host's part: BepInEx enables the plug-in, the game initialises the mods and plays a short session.
using Newtonsoft.Json.Linq;

// Load must come first: it registers the mod folder under the id read from its modinfo.json,
// enables the plug-in and runs OnModsInit, all before any player or creature exists.
Session.Load();
// The first argument names a save file whose text is split on "<svA>" into save strings, and
// without it the save is empty; the second argument picks the slugcat, Morske by default.
Session morske = new(args.Length > 0 ? File.ReadAllText(args[0]) : "", args.Length > 1 ? args[1] : "Morske");
ScavengerAI scavenger = new(new AbstractCreature(), null);
IUseARelationshipTracker[] creatures = { Session.Lizard(CreatureTemplate.Type.BlueLizard), Session.Lizard(CreatureTemplate.Type.GreenLizard), scavenger };
// With DeepSwim, each player Update goes through UpdateAnimation and sets swimSpeed.
morske.player.animation = Player.AnimationIndex.DeepSwim;
for (int tick = 0; tick < 3; tick++) {
  morske.Tick();
  scavenger.Update();
  Console.WriteLine($"swim speed {morske.player.swimSpeed}; blue lizard, green lizard, scavenger: " +
    string.Join(", ", creatures.Select(ai => ai.UpdateDynamicRelationship(morske.Seen()))));
}
Console.WriteLine($"sprites: {morske.sLeaser.sprites.Length}");
// The stub's twelve player sprites are plain FSprites, so only the meshes the mod adds are listed.
foreach (TriangleMesh wing in morske.sLeaser.sprites.OfType<TriangleMesh>()) {
  Console.WriteLine($"wing: {wing.shader.name}, {wing.color}, vertices {wing.vertices[0]} to {wing.vertices[^1]}, " +
    $"_Magnitude {wing._renderLayer._meshRenderer.material.GetFloat("_Magnitude")}");
}

public class Session {
  public static RainWorld rainWorld = new();
  public Player player;
  public RoomCamera rCam = new();
  public RoomCamera.SpriteLeaser sLeaser = new();

  public static void Load() {
    string path = AppContext.BaseDirectory + "mod";
    ModManager.ActiveMods.Add(new() { id = (string)JObject.Parse(File.ReadAllText(path + "/modinfo.json"))["id"], path = path });
    new Morske.Plugin().OnEnable();
    rainWorld.OnModsInit();
  }

  public Session(string save, string slugcat = "Morske", int playerNumber = 0) {
    // An empty save splits into one empty string, which no saved entry prefix matches.
    World world = new() { game = rCam.game = new() { rainWorld = rainWorld, GetStorySession = new() { saveState = new() { unrecognizedSaveStrings = save.Split("<svA>") } } } };
    player = new(new() { world = world, state = new() { playerNumber = playerNumber, slugcatCharacter = new(slugcat, false) } }, world);
    // Making PlayerGraphics runs the constructor hooks, and InitiateSprites fills sLeaser, so the
    // sprites exist before the first Tick draws them.
    new PlayerGraphics(player).InitiateSprites(sLeaser, rCam);
  }

  public void Tick() {
    foreach (BodyChunk chunk in player.bodyChunks) chunk.pos += new UnityEngine.Vector2(3, 1);
    player.Update(false);
    player.graphicsModule.Update();
    player.graphicsModule.DrawSprites(sLeaser, rCam, 1, default);
  }

  public RelationshipTracker.DynamicRelationship Seen() => new() { trackerRep = new() { representedCreature = player.abstractCreature }, state = new ScavengerAI.ScavengerTrackState() };

  public static IUseARelationshipTracker Lizard(CreatureTemplate.Type type) => new LizardAI { creature = new() { creatureTemplate = new() { type = type } } };
}
