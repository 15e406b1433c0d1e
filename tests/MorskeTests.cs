/*
 * Tests the mod through the same Session helper as the example. The static constructor loads the
 * mod once and makes one relationship record for a player whose saved entry sets isBlood and the
 * colour FF8000, and the tests reuse that record. The facts cover atlas and shader loading, which
 * player reads the saved entry, swim and roll speeds, the two wing meshes, and how lizards and
 * scavengers react to a blood Morske over time.
 */
using UnityEngine;
using Xunit;
using static CreatureTemplate.Relationship.Type;
using static CreatureTemplate.Type;

public class MorskeTests {
  const string Blood = "MorskePrudzenja_Player<svB>{\"datas\":{\"0\":{\"isBlood\":true,\"colorStr\":\"FF8000\"}}}";
  static readonly RelationshipTracker.DynamicRelationship blood;

  static MorskeTests() {
    Session.Load();
    Session.rainWorld.OnModsInit(); // again: the hooks go in once
    blood = new Session(Blood).Seen();
  }

  static CreatureTemplate.Relationship Sees(IUseARelationshipTracker ai, int times = 1) {
    // With times n it asks n-1 times first and returns the nth answer, so times 1 asks only once.
    for (int i = 1; i < times; i++) ai.UpdateDynamicRelationship(blood);
    return ai.UpdateDynamicRelationship(blood);
  }

  [Fact]
  public void LoadsAtlasesAndShader() {
    Futile.atlasManager.GetElementWithName("MorskeHeadA0");
    Assert.Equal(("WaterWing.shader", "WaterDest"), (Session.rainWorld.Shaders["MorskePrudzenja.WaterWing"].shader.name, Morske.Plugin.noiseTexture.name));
  }

  [Fact]
  public void ReadsOnlyItsOwnSavedEntry() {
    foreach (Session other in new Session[] { new(""), new(Blood, "Morske", 1) }) {
      other.Tick();
      // An empty save, and player number 1, which is not a key in Blood's datas, both keep the
      // defaults: a white thirteenth sprite and no fear.
      Assert.Equal((Color.white, new(Eats, 1)), (other.sLeaser.sprites[12].color, Session.Lizard(BlueLizard).UpdateDynamicRelationship(other.Seen())));
    }
  }

  [Theory, InlineData("Morske", 1.5f), InlineData("White", 1f)]
  public void SwimsLikeRivuletButDoesNotRollLikeIt(string slugcat, float swimSpeed) {
    Player player = new Session("", slugcat).player;
    player.animation = Player.AnimationIndex.DeepSwim;
    player.Update(false);
    player.animation = Player.AnimationIndex.Roll;
    player.Update(false);
    Assert.Equal((swimSpeed, 1f), (player.swimSpeed, player.rollSpeed));
  }

  [Fact]
  public void DrawsWaterWings() {
    Session morske = new(Blood);
    morske.Tick();
    Assert.Equal(14, morske.sLeaser.sprites.Length);
    foreach (TriangleMesh wing in morske.sLeaser.sprites.Skip(12)) {
      Assert.Equal(("Midground", "MorskePrudzenja.WaterWing", 0.2f, RWCustom.Custom.hexToColor("FF8000")),
        (wing.container.name, wing.shader.name, wing._renderLayer._meshRenderer.material.GetFloat("_Magnitude"), wing.color));
    }
    // The same save read by a White slugcat gets no wings, so only the stub's twelve sprites
    // remain.
    Assert.Equal(12, new Session(Blood, "White").sLeaser.sprites.Length);
  }

  [Fact]
  public void LizardsFearABloodMorskeUntilUsedToIt() {
    IUseARelationshipTracker blue = Session.Lizard(BlueLizard);
    Assert.Equal(new(Afraid, 0.8f), Sees(blue));
    // One sighting plus 699 more makes 700; the 700th gives fear at 0, and the next one gives Eats
    // at 1.
    Assert.Equal(new(Afraid, 0), Sees(blue, 699));
    Assert.Equal(new(Eats, 1), Sees(blue));
    Assert.Equal(new(Ignores, 0), Sees(Session.Lizard(GreenLizard)));
    Assert.Equal(new(Eats, 1), Sees(Session.Lizard(RedLizard)));
  }

  [Fact]
  public void ScavengersFearABloodMorskeUntilUsedToItAndForgetUnseen() {
    ScavengerAI scavenger = new(new AbstractCreature(), null);
    Assert.Equal(new(Afraid, 0.6f), Sees(scavenger));
    Assert.Equal(ScavengerAI.ViolenceType.NonLethal, ((ScavengerAI.ScavengerTrackState)blood.state).taggedViolenceType);
    Assert.Equal(new(Ignores, 0), Sees(scavenger, 1000));
    for (int i = 0; i < 2800; i++) scavenger.Update();
    // After 1001 sightings and then 2800 updates without seeing the player, the 800th sighting in
    // this new round still gives fear at 0.3.
    Assert.Equal(new(Afraid, 0.3f), Sees(scavenger, 800));
  }
}
