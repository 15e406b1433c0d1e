using UnityEngine;
using Xunit;
using static CreatureTemplate.Relationship.Type;
using static CreatureTemplate.Type;

// Through the example's host; the mods are initialised twice, and the hooks must go in once.
public class MorskeTests {
  const string Blood = "MorskePrudzenja_Player<svB>{\"datas\":{\"0\":{\"isBlood\":true,\"colorStr\":\"FF8000\"}}}";
  static readonly RelationshipTracker.DynamicRelationship blood, plain;

  static MorskeTests() {
    Host.Load();
    Host.rainWorld.OnModsInit();
    blood = Host.Sees(Host.Spawn(Blood).player);
    plain = Host.Sees(Host.Spawn("").player);
  }

  static CreatureTemplate.Relationship Sees(IUseARelationshipTracker ai, RelationshipTracker.DynamicRelationship seen, int times = 1) {
    for (int i = 1; i < times; i++) ai.UpdateDynamicRelationship(seen);
    return ai.UpdateDynamicRelationship(seen);
  }

  [Fact]
  public void LoadsAtlasesImagesAndShader() {
    Futile.atlasManager.GetElementWithName("MorskeHeadA0");
    Futile.atlasManager.GetElementWithName("atlas-Morske/IMAGE_waterWing");
    Assert.Equal(("WaterWing.shader", "WaterDest"), (Host.rainWorld.Shaders["MorskePrudzenja.WaterWing"].shader.name, Morske.Plugin.noiseTexture.name));
  }

  // Player 0's saved data shows in the wings and the creatures below.
  [Fact]
  public void ReadsOnlyItsOwnPlayerNumber() {
    var (player, rCam, sLeaser) = Host.Spawn(Blood, "Morske", 1);
    Host.Tick(player, rCam, sLeaser);
    Assert.Equal((Color.white, new(Eats, 1)), (sLeaser.sprites[12].color, Sees(Host.Lizard(BlueLizard), Host.Sees(player))));
  }

  [Theory, InlineData("Morske", 1.5f), InlineData("White", 1f)]
  public void SwimsLikeRivuletButDoesNotRollLikeIt(string slugcat, float swimSpeed) {
    Player player = Host.Spawn("", slugcat).player;
    player.animation = Player.AnimationIndex.DeepSwim;
    player.Update(false);
    player.animation = Player.AnimationIndex.Roll;
    player.Update(false);
    Assert.Equal((swimSpeed, 1f), (player.swimSpeed, player.rollSpeed));
  }

  [Fact]
  public void DrawsWaterWings() {
    var (player, rCam, sLeaser) = Host.Spawn(Blood);
    Host.Tick(player, rCam, sLeaser);
    Assert.Equal(14, sLeaser.sprites.Length);
    foreach (TriangleMesh wing in sLeaser.sprites.Skip(12)) {
      Assert.Equal(("Midground", Host.rainWorld.Shaders["MorskePrudzenja.WaterWing"], 0.2f, RWCustom.Custom.hexToColor("FF8000")),
        (wing.container.name, wing.shader, wing._renderLayer._meshRenderer.material.GetFloat("_Magnitude"), wing.color));
    }
    Assert.Equal(12, Host.Spawn(Blood, "White").sLeaser.sprites.Length);
  }

  [Fact]
  public void LizardsFearABloodMorskeUntilUsedToIt() {
    IUseARelationshipTracker blue = Host.Lizard(BlueLizard);
    Assert.Equal(new(Afraid, 0.8f), Sees(blue, blood));
    Assert.Equal(new(Afraid, 0), Sees(blue, blood, 699));
    Assert.Equal(new(Eats, 1), Sees(blue, blood));
    Assert.Equal(new(Ignores, 0), Sees(Host.Lizard(GreenLizard), blood));
    Assert.Equal(new(Eats, 1), Sees(Host.Lizard(RedLizard), blood));
    Assert.Equal(new(Eats, 1), Sees(Host.Lizard(BlueLizard), plain));
  }

  [Fact]
  public void ScavengersFearABloodMorskeUntilUsedToItAndForgetUnseen() {
    ScavengerAI scavenger = new(new AbstractCreature(), null);
    Assert.Equal(new(Afraid, 0.6f), Sees(scavenger, blood));
    Assert.Equal(ScavengerAI.ViolenceType.NonLethal, ((ScavengerAI.ScavengerTrackState)blood.state).taggedViolenceType);
    Assert.Equal(new(Ignores, 0), Sees(scavenger, blood, 1000));
    for (int i = 0; i < 800; i++) scavenger.Update();
    Assert.Equal(Afraid, Sees(scavenger, blood).type);
  }
}
