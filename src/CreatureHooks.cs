/*
 * Makes lizards and scavengers react to players whose PlayerModule reports IsBlood, by hooking
 * their relationship updates. Lizards other than black and red ones turn afraid, or green ones
 * ignore the player, while their own usedToVultureMask counter is below 700. Each such evaluation
 * raises that counter, so the fear fades with exposure. Scavengers get a ScavengerAIModule
 * attached right after construction, and Update and relationship evaluation are forwarded to it.
 * An AI without a module, such as one built before the hooks were added, falls through to the
 * original behaviour.
 */
using MonoMod.Cil;
using System;
using System.Runtime.CompilerServices;

namespace Morske.Hooks {
  internal static class CreatureHooks {
    /// <summary>
    /// Keys each AI by reference without keeping it alive, so a module is dropped together with its
    /// AI.
    /// </summary>
    private static ConditionalWeakTable<ScavengerAI, ScavengerAIModule> modules = new ConditionalWeakTable<ScavengerAI, ScavengerAIModule>();

    public static void OnModsInit() {
      On.LizardAI.IUseARelationshipTracker_UpdateDynamicRelationship += LizardAI_IUseARelationshipTracker_UpdateDynamicRelationship;
      On.ScavengerAI.ctor += ScavengerAI_ctor;
      On.ScavengerAI.Update += ScavengerAI_Update;
      On.ScavengerAI.IUseARelationshipTracker_UpdateDynamicRelationship += ScavengerAI_IUseARelationshipTracker_UpdateDynamicRelationship;
    }

    private static CreatureTemplate.Relationship ScavengerAI_IUseARelationshipTracker_UpdateDynamicRelationship(On.ScavengerAI.orig_IUseARelationshipTracker_UpdateDynamicRelationship orig, ScavengerAI self, RelationshipTracker.DynamicRelationship dRelation) {
      if (modules.TryGetValue(self, out ScavengerAIModule module)) {
        return module.UpdateDynamicRelationship(orig, self, dRelation);
      }
      return orig(self, dRelation);
    }

    private static void ScavengerAI_Update(On.ScavengerAI.orig_Update orig, ScavengerAI self) {
      // The original update runs first, and the module's counters advance once per AI tick after
      // it.
      orig(self);
      if (modules.TryGetValue(self, out ScavengerAIModule module)) {
        module.Update();
      }
    }

    private static void ScavengerAI_ctor(On.ScavengerAI.orig_ctor orig, ScavengerAI self, AbstractCreature creature, World world) {
      orig(self, creature, world);
      // ConditionalWeakTable.Add throws on a key that is already present, so the lookup prevents a
      // second module from being added.
      if (!modules.TryGetValue(self, out _)) {
        modules.Add(self, new ScavengerAIModule(self));
      }
    }

    private static CreatureTemplate.Relationship LizardAI_IUseARelationshipTracker_UpdateDynamicRelationship(On.LizardAI.orig_IUseARelationshipTracker_UpdateDynamicRelationship orig, LizardAI self, RelationshipTracker.DynamicRelationship dRelation) {
      // The original is always called, so its tracking work still happens even when its result is
      // replaced below.
      CreatureTemplate.Relationship relationship = orig(self, dRelation);
      if (dRelation?.trackerRep?.representedCreature?.realizedCreature is Player player &&
        PlayerHooks.TryGetModule(player, out PlayerModule module) &&
        module.IsBlood &&
        self.creature.creatureTemplate.type != CreatureTemplate.Type.BlackLizard &&
        self.creature.creatureTemplate.type != CreatureTemplate.Type.RedLizard &&
        self.usedToVultureMask < 700) {
        // The counter rises on every evaluation against such a player, and once it reaches 700 the
        // condition fails and the original relationship is returned.
        self.usedToVultureMask++;
        if (self.creature.creatureTemplate.type == CreatureTemplate.Type.GreenLizard) {
          return new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Ignores, 0f);
        }
        else return new CreatureTemplate.Relationship(
          CreatureTemplate.Relationship.Type.Afraid,
          UnityEngine.Mathf.InverseLerp(700, 600, self.usedToVultureMask) * (self.creature.creatureTemplate.type == CreatureTemplate.Type.BlueLizard ? 0.8f : 0.6f));
      }
      return relationship;
    }

    private class ScavengerAIModule {
      private WeakReference<ScavengerAI> scavengerAIRef;

      /// <summary>
      /// Counts evaluations against an IsBlood player and is capped at 1000 by the check in
      /// UpdateDynamicRelationship.
      /// </summary>
      private int usedToBloodCounter;
      /// <summary>
      /// Counts ticks since the last such evaluation, saturating at 800.
      /// </summary>
      private int noSeeCounter;

      public ScavengerAIModule(ScavengerAI scavengerAI) {
        scavengerAIRef = new WeakReference<ScavengerAI>(scavengerAI);
      }

      public void Update() {
        if (noSeeCounter < 800) noSeeCounter++;
        // Decay of the exposure counter only starts after 800 ticks in a row without an
        // evaluation, then removes 1 per tick.
        if (noSeeCounter >= 800 && usedToBloodCounter > 0) usedToBloodCounter--;
      }

      public CreatureTemplate.Relationship UpdateDynamicRelationship(On.ScavengerAI.orig_IUseARelationshipTracker_UpdateDynamicRelationship orig, ScavengerAI self, RelationshipTracker.DynamicRelationship dRelation) {
        CreatureTemplate.Relationship relationship = orig(self, dRelation);
        if (dRelation?.trackerRep?.representedCreature?.realizedCreature is Player player &&
          PlayerHooks.TryGetModule(player, out PlayerModule module) &&
          module.IsBlood &&
          usedToBloodCounter < 1000) {
          usedToBloodCounter++;
          // Any new evaluation restarts the 800-tick wait before decay.
          noSeeCounter = 0;
          (dRelation.state as ScavengerAI.ScavengerTrackState).taggedViolenceType = ScavengerAI.ViolenceType.NonLethal;
          // Fear is 0.6 while the counter is at most 600 and falls to zero at 1000. For example,
          // 800 gives InverseLerp 0.5, so the fear is 0.3.
          return new CreatureTemplate.Relationship(
            CreatureTemplate.Relationship.Type.Afraid,
            UnityEngine.Mathf.InverseLerp(1000, 600, usedToBloodCounter) * 0.6f);
        }
        return relationship;
      }
    }
  }
}
