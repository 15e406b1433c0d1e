// The host's part, as BepInEx and the game do it: enables the plug-in, initialises the mods, plays a short session.
using Newtonsoft.Json.Linq;
using UnityEngine;

Host.Load();
var (player, rCam, sLeaser) = Host.Spawn(args.Length > 0 ? File.ReadAllText(args[0]) : "", args.Length > 1 ? args[1] : "Morske");
ScavengerAI scavenger = new(new AbstractCreature(), null);
IUseARelationshipTracker[] creatures = { Host.Lizard(CreatureTemplate.Type.BlueLizard), Host.Lizard(CreatureTemplate.Type.GreenLizard), scavenger };
player.animation = Player.AnimationIndex.DeepSwim;
for (int tick = 0; tick < 3; tick++) {
  Host.Tick(player, rCam, sLeaser);
  scavenger.Update();
  Console.WriteLine($"swim speed {player.swimSpeed}; blue lizard, green lizard, scavenger: " +
    string.Join(", ", creatures.Select(ai => ai.UpdateDynamicRelationship(Host.Sees(player)))));
}
Console.WriteLine($"sprites: {sLeaser.sprites.Length}");
foreach (TriangleMesh wing in sLeaser.sprites.OfType<TriangleMesh>()) {
  Console.WriteLine($"wing: {wing.shader.name}, {wing.color}, vertices {wing.vertices[0]} to {wing.vertices[^1]}, " +
    $"_Magnitude {wing._renderLayer._meshRenderer.material.GetFloat("_Magnitude")}");
}

public static class Host {
  public static RainWorld rainWorld = new();

  public static void Load() {
    string path = AppContext.BaseDirectory + "mod";
    ModManager.ActiveMods.Add(new() { id = (string)JObject.Parse(File.ReadAllText(path + "/modinfo.json"))["id"], path = path });
    new Morske.Plugin().OnEnable();
    rainWorld.OnModsInit();
  }

  // Its graphics drawn through a room camera.
  public static (Player player, RoomCamera rCam, RoomCamera.SpriteLeaser sLeaser) Spawn(string save, string slugcat = "Morske", int playerNumber = 0) {
    RoomCamera rCam = new() { game = new() { rainWorld = rainWorld, GetStorySession = new() { saveState = new() { unrecognizedSaveStrings = save.Split("<svA>").ToList() } } } };
    World world = new() { game = rCam.game };
    Player player = new(new() { world = world, state = new() { playerNumber = playerNumber, slugcatCharacter = new(slugcat, false) } }, world);
    RoomCamera.SpriteLeaser sLeaser = new();
    new PlayerGraphics(player).InitiateSprites(sLeaser, rCam);
    return (player, rCam, sLeaser);
  }

  public static void Tick(Player player, RoomCamera rCam, RoomCamera.SpriteLeaser sLeaser) {
    foreach (BodyChunk chunk in player.bodyChunks) chunk.pos += new Vector2(3, 1);
    player.Update(false);
    player.graphicsModule.Update();
    player.graphicsModule.DrawSprites(sLeaser, rCam, 1, Vector2.zero);
  }

  public static RelationshipTracker.DynamicRelationship Sees(Player player) =>
    new() { trackerRep = new() { representedCreature = player.abstractCreature }, state = new ScavengerAI.ScavengerTrackState() };

  public static LizardAI Lizard(CreatureTemplate.Type type) => new() { creature = new() { creatureTemplate = new() { type = type } } };
}
