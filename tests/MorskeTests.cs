using Morske;
using Morske.Hooks;
using UnityEngine;
using Xunit;
using static CreatureTemplate.Relationship.Type;

// Through the example's host; the mods are initialised twice, and the hooks must go in once.
public class MorskeTests {
  const string Blood = "MorskePrudzenja_Player<svB>{\"datas\":{\"0\":{\"isBlood\":true,\"colorStr\":\"FF8000\"}}}";
  static readonly RainWorld rainWorld = Load();

  static RainWorld Load() {
    File.WriteAllText(AppContext.BaseDirectory + "mod/atlas-Morske/test.txt", "{\"frames\":{\"Head\":{}}}");
    RainWorld rainWorld = Host.Load();
    rainWorld.OnModsInit();
    return rainWorld;
  }

  static CreatureTemplate.Relationship Relationship(CreatureTemplate.Relationship.Type type, float intensity) => new(type, intensity);

  [Fact]
  public void LoadsAtlasesImagesAndShader() {
    Assert.NotNull(Futile.atlasManager.GetElementWithName("MorskeHead"));
    Assert.NotNull(Futile.atlasManager.GetElementWithName("atlas-Morske/IMAGE_waterWing"));
    Assert.Equal("WaterWing.shader", rainWorld.Shaders["MorskePrudzenja.WaterWing"].shader.name);
    Assert.Equal("WaterDest", Plugin.noiseTexture.name);
  }

  [Fact]
  public void ReadsTheSavedPlayerData() {
    Host.Spawn(rainWorld, Blood, "Morske").TryGetModule(out PlayerModule module);
    Assert.Equal((true, 0.5f), (module.IsBlood, MathF.Round(module.WingColor.g, 1)));
    foreach (Player other in new[] { Host.Spawn(rainWorld, "", "Morske"), Host.Spawn(rainWorld, Blood, "Morske", 1) }) {
      other.TryGetModule(out module);
      Assert.Equal((false, 1f), (module.IsBlood, module.WingColor.g));
    }
    Assert.False(Host.Spawn(rainWorld, Blood, "White").TryGetModule(out _));
  }

  [Theory]
  [InlineData("Morske", 1.5f)]
  [InlineData("White", 1f)]
  public void SwimsLikeRivuletButDoesNotRollLikeIt(string slugcat, float swimSpeed) {
    Player player = Host.Spawn(rainWorld, "", slugcat);
    player.animation = Player.AnimationIndex.DeepSwim;
    player.Update(false);
    player.animation = Player.AnimationIndex.Roll;
    player.Update(false);
    Assert.Equal((swimSpeed, 1f), (player.swimSpeed, player.rollSpeed));
  }

  [Fact]
  public void DrawsWaterWings() {
    Player player = Host.Spawn(rainWorld, Blood, "Morske");
    var (rCam, sLeaser) = Host.Camera(player);
    player.mainBodyChunk.pos = new Vector2(500, 300);
    Host.Tick(player, rCam, sLeaser);
    Assert.Equal(14, sLeaser.sprites.Length);
    foreach (TriangleMesh wing in sLeaser.sprites.Skip(12)) {
      Assert.Equal((rCam.ReturnFContainer("Midground"), rainWorld.Shaders["MorskePrudzenja.WaterWing"], 0.2f, 0.5f),
        (wing.container, wing.shader, wing._renderLayer._meshRenderer.material.GetFloat("_Magnitude"), MathF.Round(wing.color.g, 1)));
      Assert.InRange(RWCustom.Custom.Dist(wing.vertices[0], player.mainBodyChunk.pos), 1, 60);
    }
    Assert.Equal(12, Host.Camera(Host.Spawn(rainWorld, Blood, "White")).Item2.sprites.Length);
  }

  [Fact]
  public void LizardsFearABloodMorskeUntilUsedToIt() {
    var blood = Host.Sees(Host.Spawn(rainWorld, Blood, "Morske"));
    IUseARelationshipTracker blue = Host.Lizard(CreatureTemplate.Type.BlueLizard);
    Assert.Equal(Relationship(Afraid, 0.8f), blue.UpdateDynamicRelationship(blood));
    for (int i = 2; i < 700; i++) blue.UpdateDynamicRelationship(blood);
    Assert.Equal(Relationship(Afraid, 0), blue.UpdateDynamicRelationship(blood));
    Assert.Equal(Relationship(Eats, 1), blue.UpdateDynamicRelationship(blood));
    Assert.Equal(Relationship(Ignores, 0), ((IUseARelationshipTracker)Host.Lizard(CreatureTemplate.Type.GreenLizard)).UpdateDynamicRelationship(blood));
    Assert.Equal(Relationship(Eats, 1), ((IUseARelationshipTracker)Host.Lizard(CreatureTemplate.Type.RedLizard)).UpdateDynamicRelationship(blood));
    blue = Host.Lizard(CreatureTemplate.Type.BlueLizard);
    Assert.Equal(Relationship(Eats, 1), blue.UpdateDynamicRelationship(Host.Sees(Host.Spawn(rainWorld, "", "Morske"))));
  }

  [Fact]
  public void ScavengersFearABloodMorskeUntilUsedToItAndForgetUnseen() {
    var blood = Host.Sees(Host.Spawn(rainWorld, Blood, "Morske"));
    ScavengerAI scavenger = new ScavengerAI(new AbstractCreature(), null);
    IUseARelationshipTracker ai = scavenger;
    Assert.Equal(Relationship(Afraid, 0.6f), ai.UpdateDynamicRelationship(blood));
    Assert.Equal(ScavengerAI.ViolenceType.NonLethal, ((ScavengerAI.ScavengerTrackState)blood.state).taggedViolenceType);
    for (int i = 1; i < 1000; i++) ai.UpdateDynamicRelationship(blood);
    for (int i = 1; i < 800; i++) scavenger.Update();
    Assert.Equal(Relationship(Ignores, 0), ai.UpdateDynamicRelationship(blood));
    scavenger.Update();
    Assert.Equal(Afraid, ai.UpdateDynamicRelationship(blood).type);
  }
}
