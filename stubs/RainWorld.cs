// Stand-in for Rain World, its RWCustom and MoreSlugcats parts and its Futile renderer: the members that are called.
using MoreSlugcats;
using Newtonsoft.Json.Linq;
using RWCustom;
using System.Runtime.CompilerServices;

namespace RWCustom {
  public static class Custom {
    public static RainWorld rainWorld;
    public static float Dist(Vector2 a, Vector2 b) => (float)Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y));
    public static Vector2 DirVec(Vector2 a, Vector2 b) => (b - a).normalized;
    public static Vector2 PerpendicularVector(Vector2 v) => Vector2.Perpendicular(v.normalized);
    public static float AimFromOneVectorToAnother(Vector2 a, Vector2 b) => (float)(Math.Atan2(b.x - a.x, b.y - a.y) * 180 / Math.PI);
    public static Color hexToColor(string hex) {
      Func<int, float> part = i => Convert.ToInt32(hex.Substring(i, 2), 16) / 255f;
      return new(part(0), part(2), part(4));
    }
  }
}

namespace MoreSlugcats {
  public static class MoreSlugcatsEnums {
    public static class SlugcatStatsName { public static SlugcatStats.Name Rivulet = new("Rivulet", false); }
  }
}

public class RainWorld {
  public Dictionary<string, FShader> Shaders = new();
  public RainWorld() { Custom.rainWorld = this; }
  public void OnModsInit() => On.RainWorld.OnModsInit.Run(self => { })(this);
}

public static class ModManager {
  public static List<Mod> ActiveMods = new();
  public class Mod { public string id, path; }
}

public static class AssetManager {
  public static string ResolveFilePath(string path) => ModManager.ActiveMods.Select(mod => Path.Combine(mod.path, path)).LastOrDefault(File.Exists) ?? path;
}

public class RainWorldGame { public RainWorld rainWorld; public StoryGameSession GetStorySession; }
public class StoryGameSession { public SaveState saveState; }
public class SaveState { public string[] unrecognizedSaveStrings; }
public class World { public RainWorldGame game; }

public class SlugcatStats {
  public Name name;
  public record struct Name(string value, bool register) { public override string ToString() => value; }
}

public class CreatureTemplate {
  public Type type;
  public enum Type { BlueLizard, GreenLizard, RedLizard, BlackLizard }
  public record struct Relationship(Relationship.Type type, float intensity) {
    public enum Type { Ignores, Eats, Afraid }
  }
}

public class PlayerState { public int playerNumber; public SlugcatStats.Name slugcatCharacter; }
public class AbstractCreature { public World world; public CreatureTemplate creatureTemplate; public PlayerState state; public PhysicalObject realizedCreature; }
public class BodyChunk { public Vector2 pos, vel; }

public class PhysicalObject {
  public BodyChunk[] bodyChunks = { new() { pos = new(0, 17) }, new() };
  public BodyChunk mainBodyChunk => bodyChunks[0];
  public PlayerGraphics graphicsModule;
}

public class Player : PhysicalObject {
  public AbstractCreature abstractCreature;
  public SlugcatStats slugcatStats;
  public AnimationIndex animation = AnimationIndex.None;
  public BodyModeIndex bodyMode;
  public int flipDirection;
  public float swimSpeed, rollSpeed;
  public PlayerState playerState => abstractCreature.state;
  public bool isRivulet => slugcatStats.name == MoreSlugcatsEnums.SlugcatStatsName.Rivulet;

  public Player(AbstractCreature abstractCreature, World world) => On.Player.ctor.Run((self, creature, w) => {
    self.abstractCreature = creature;
    creature.realizedCreature = self;
    self.slugcatStats = new() { name = self.playerState.slugcatCharacter };
  })(this, abstractCreature, world);
  public void Update(bool eu) => On.Player.Update.Run((self, e) => self.UpdateAnimation())(this, eu);
  // Not inlined, so that its IL edit runs.
  [MethodImpl(MethodImplOptions.NoInlining)]
  public void UpdateAnimation() {
    if (animation == AnimationIndex.DeepSwim) swimSpeed = isRivulet ? 1.5f : 1f;
    else if (animation == AnimationIndex.Roll) rollSpeed = isRivulet ? 1.5f : 1f;
  }

  public class AnimationIndex { public static readonly AnimationIndex None = new(), DeepSwim = new(), Roll = new(); }
  public enum BodyModeIndex { Default, Stand, Crawl, CorridorClimb, ClimbIntoShortCut }
}

public class GenericBodyPart {
  public Vector2 pos, lastPos;
  public float rad;
  public GenericBodyPart(PlayerGraphics owner, float rad, float surfaceFric, float airFriction, BodyChunk connection) {
    this.rad = rad;
    pos = lastPos = connection.pos;
  }
  /// <summary>
  /// This only copies pos to lastPos, whereas the game's GenericBodyPart.Update also moves the part
  /// by its velocity and applies friction.
  /// </summary>
  public void Update() => lastPos = pos;
  /// <summary>
  /// This snaps to the point and ignores every other argument, whereas the game's version only
  /// keeps the part within connectionRad of the point.
  /// </summary>
  public void ConnectToPoint(Vector2 pnt, float connectionRad, bool push, float elasticMovement, Vector2 hostVel, float adaptVel, float exaggerateVel) => pos = pnt;
}

public class PlayerGraphics {
  public Player player;
  public Vector2[,] drawPositions = new Vector2[2, 2];
  public GenericBodyPart head;

  public PlayerGraphics(PhysicalObject ow) => On.PlayerGraphics.ctor.Run((self, owner) => {
    self.player = (Player)owner;
    owner.graphicsModule = self;
    self.head = new(self, 5f, 0.5f, 0.99f, owner.mainBodyChunk);
  })(this, ow);
  public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => On.PlayerGraphics.InitiateSprites.Run((self, s, r) => {
    // The count is twelve, as in the game, but the game's tail sprite is a TriangleMesh, so here
    // the mod's meshes are the only TriangleMesh sprites.
    s.sprites = Enumerable.Range(0, 12).Select(i => new FSprite()).ToArray();
    self.AddToContainer(s, r, null);
  })(this, sLeaser, rCam);
  public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos) =>
    On.PlayerGraphics.DrawSprites.Run((self, s, r, t, c) => { })(this, sLeaser, rCam, timeStacker, camPos);
  public void Update() => On.PlayerGraphics.Update.Run(self => {
    for (int i = 0; i < 2; i++) {
      self.drawPositions[i, 1] = self.drawPositions[i, 0];
      self.drawPositions[i, 0] = self.player.bodyChunks[i].pos;
    }
    self.head.Update();
    self.head.pos = self.player.mainBodyChunk.pos;
  })(this);
  public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner) => On.PlayerGraphics.AddToContainer.Run((self, s, r, c) => {
    foreach (FSprite sprite in s.sprites) (c ?? r.ReturnFContainer("Midground")).AddChild(sprite);
  })(this, sLeaser, rCam, newContatiner);
}

public class RoomCamera {
  public RainWorldGame game;
  /// <summary>
  /// A new container is made on each call, while the game hands back its existing layer container
  /// for that name.
  /// </summary>
  public FContainer ReturnFContainer(string layerName) => new() { name = layerName };
  public class SpriteLeaser { public FSprite[] sprites; }
}

public interface IUseARelationshipTracker {
  CreatureTemplate.Relationship UpdateDynamicRelationship(RelationshipTracker.DynamicRelationship dRelation);
}

public class Tracker {
  public class CreatureRepresentation { public AbstractCreature representedCreature; }
}

public class RelationshipTracker {
  public class TrackedCreatureState { }
  public class DynamicRelationship { public Tracker.CreatureRepresentation trackerRep; public TrackedCreatureState state; }
}

public class LizardAI : IUseARelationshipTracker {
  public AbstractCreature creature;
  public int usedToVultureMask;
  /// <summary>
  /// This always gives Eats at 1, whatever is tracked, where the game's lizard works the
  /// relationship out from what it sees.
  /// </summary>
  CreatureTemplate.Relationship IUseARelationshipTracker.UpdateDynamicRelationship(RelationshipTracker.DynamicRelationship dRelation) =>
    On.LizardAI.IUseARelationshipTracker_UpdateDynamicRelationship.Run((self, d) => new(CreatureTemplate.Relationship.Type.Eats, 1f))(this, dRelation);
}

public class ScavengerAI : IUseARelationshipTracker {
  public enum ViolenceType { None, NonLethal }
  public class ScavengerTrackState : RelationshipTracker.TrackedCreatureState { public ViolenceType taggedViolenceType; }
  public ScavengerAI(AbstractCreature creature, World world) => On.ScavengerAI.ctor.Run((self, c, w) => { })(this, creature, world);
  public void Update() => On.ScavengerAI.Update.Run(self => { })(this);
  CreatureTemplate.Relationship IUseARelationshipTracker.UpdateDynamicRelationship(RelationshipTracker.DynamicRelationship dRelation) =>
    On.ScavengerAI.IUseARelationshipTracker_UpdateDynamicRelationship.Run((self, d) => new(CreatureTemplate.Relationship.Type.Ignores, 0f))(this, dRelation);
}

public class FNode {
  public FContainer container;
  public bool isVisible;
  public Color color;
  /// <summary>
  /// These three do nothing here, whereas Futile reorders the node among its container's children.
  /// </summary>
  public void MoveBehindOtherNode(FNode node) { }
  public void MoveInFrontOfOtherNode(FNode node) { }
  public void MoveToFront() { }
}

public class FContainer : FNode {
  public string name;
  /// <summary>
  /// This only records the container, whereas Futile's AddChild also removes the node from any old
  /// container and adds it to the new container's child list.
  /// </summary>
  public void AddChild(FNode node) => node.container = this;
}
public class FFacetRenderLayer { public MeshRenderer _meshRenderer = new(); }

public class FSprite : FNode {
  public FShader shader;
  public FAtlasElement element;
  public FFacetRenderLayer _renderLayer = new();
}

public class TriangleMesh : FSprite {
  public Vector2[] vertices;
  public void MoveVertice(int index, Vector2 pos) => vertices[index] = pos;
  public static TriangleMesh MakeLongMesh(int segments, bool pointyTip, bool customColor, string elementName) => new() { element = Futile.atlasManager.GetElementWithName(elementName), vertices = new Vector2[segments * 2] };
}

public class FShader {
  public string name;
  public Shader shader;
  public static FShader CreateShader(string name, Shader shader) => new() { name = name, shader = shader };
}

public class FAtlasElement { public string name; }
public class FAtlas { public List<FAtlasElement> elements = new(); }

public class FAtlasManager {
  private Dictionary<string, FAtlasElement> elements = new();
  public void AddAtlas(FAtlas atlas) => On.FAtlasManager.AddAtlas.Run((self, a) => {
    foreach (FAtlasElement element in a.elements) self.elements[element.name] = element;
  })(this, atlas);
  /// <summary>
  /// Only the frame names are read from the atlas .txt; Futile also loads the atlas image.
  /// </summary>
  public void LoadAtlas(string atlasPath) => AddAtlas(new() {
    elements = JObject.Parse(File.ReadAllText(AssetManager.ResolveFilePath(atlasPath + ".txt")))["frames"].Cast<JProperty>().Select(frame => new FAtlasElement { name = frame.Name }).ToList()
  });
  public void LoadImage(string imagePath) {
    if (!File.Exists(AssetManager.ResolveFilePath(imagePath + ".png"))) throw new FileNotFoundException(imagePath);
    AddAtlas(new() { elements = { new() { name = imagePath } } });
  }
  public FAtlasElement GetElementWithName(string elementName) => elements.TryGetValue(elementName, out FAtlasElement element) ? element : throw new KeyNotFoundException(elementName);
}

public static class Futile { public static FAtlasManager atlasManager = new(); }
