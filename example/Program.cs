// The host's part, as BepInEx and the game do it: enables the plug-in, initialises the mods and plays a short story
// session. Arguments: [save file] [slugcat]; a save holds entries split by <svA>, each a key and value split by <svB>.
using Newtonsoft.Json.Linq;
using UnityEngine;

Player player = Host.Spawn(Host.Load(), args.Length > 0 ? File.ReadAllText(args[0]) : "", args.Length > 1 ? args[1] : "Morske");
var (rCam, sLeaser) = Host.Camera(player);
ScavengerAI scavenger = new ScavengerAI(new AbstractCreature(), null);
var creatures = new (string, IUseARelationshipTracker)[] {
  ("blue lizard", Host.Lizard(CreatureTemplate.Type.BlueLizard)), ("green lizard", Host.Lizard(CreatureTemplate.Type.GreenLizard)), ("scavenger", scavenger) };
player.animation = Player.AnimationIndex.DeepSwim;
for (int tick = 0; tick < 3; tick++) {
  Host.Tick(player, rCam, sLeaser);
  scavenger.Update();
  Console.Write($"swim speed {player.swimSpeed}");
  foreach (var (name, ai) in creatures) {
    CreatureTemplate.Relationship relationship = ai.UpdateDynamicRelationship(Host.Sees(player));
    Console.Write($"; {name} {relationship.type} {relationship.intensity}");
  }
  Console.WriteLine();
}
Console.WriteLine($"sprites: {sLeaser.sprites.Length}");
foreach (TriangleMesh wing in sLeaser.sprites.OfType<TriangleMesh>()) {
  Vector2 first = wing.vertices[0], last = wing.vertices[^1];
  Console.WriteLine($"wing: {wing.shader.name}, colour {wing.color.r:0.##} {wing.color.g:0.##} {wing.color.b:0.##}, vertices {first.x:0},{first.y:0}" +
    $" to {last.x:0},{last.y:0}, _Magnitude {wing._renderLayer._meshRenderer.material.GetFloat("_Magnitude")}");
}

public static class Host {
  public static RainWorld Load() {
    string path = AppContext.BaseDirectory + "mod";
    ModManager.ActiveMods.Add(new ModManager.Mod { id = (string)JObject.Parse(File.ReadAllText(path + "/modinfo.json"))["id"], path = path });
    new Morske.Plugin().OnEnable();
    RainWorld rainWorld = new RainWorld();
    rainWorld.OnModsInit();
    return rainWorld;
  }

  public static Player Spawn(RainWorld rainWorld, string save, string slugcat, int playerNumber = 0) {
    SaveState saveState = new SaveState { unrecognizedSaveStrings = save.Split("<svA>").ToList() };
    World world = new World { game = new RainWorldGame { rainWorld = rainWorld, GetStorySession = new StoryGameSession { saveState = saveState } } };
    Player player = new Player(new AbstractCreature { world = world, state = new PlayerState { playerNumber = playerNumber, slugcatCharacter = new(slugcat, false) } }, world);
    new PlayerGraphics(player);
    return player;
  }

  public static (RoomCamera, RoomCamera.SpriteLeaser) Camera(Player player) {
    var camera = (new RoomCamera { game = player.abstractCreature.world.game }, new RoomCamera.SpriteLeaser());
    player.graphicsModule.InitiateSprites(camera.Item2, camera.Item1);
    return camera;
  }

  // The body moves; the player and its graphics update, then are drawn.
  public static void Tick(Player player, RoomCamera rCam, RoomCamera.SpriteLeaser sLeaser) {
    foreach (BodyChunk chunk in player.bodyChunks) chunk.pos += new Vector2(3, 1);
    player.Update(false);
    player.graphicsModule.Update();
    player.graphicsModule.DrawSprites(sLeaser, rCam, 1, Vector2.zero);
  }

  public static LizardAI Lizard(CreatureTemplate.Type type) => new() { creature = new() { creatureTemplate = new() { type = type } } };

  public static RelationshipTracker.DynamicRelationship Sees(Player player) =>
    new() { trackerRep = new() { representedCreature = player.abstractCreature }, state = new ScavengerAI.ScavengerTrackState() };
}
