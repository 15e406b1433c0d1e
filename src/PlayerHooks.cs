/*
 * Attaches a PlayerModule to every player of this mod's slugcat right after construction, and runs
 * its Update after each player update. It also patches UpdateAnimation so that this slugcat passes
 * checks otherwise gated on isRivulet. OnModsInit creates the table, so it must run before
 * TryGetModule is used.
 */
using BepInEx;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using System;
using System.Runtime.CompilerServices;
using static Player;


namespace Morske.Hooks {
  internal static class PlayerHooks {
    private static ConditionalWeakTable<Player, PlayerModule> modules;

    public static void OnModsInit() {
      modules = new ConditionalWeakTable<Player, PlayerModule>();
      On.Player.ctor += Player_ctor;
      On.Player.Update += Player_Update;
      IL.Player.UpdateAnimation += Player_UpdateAnimation;
    }

    private static void Player_Update(On.Player.orig_Update orig, Player self, bool eu) {
      orig(self, eu);
      if (modules.TryGetValue(self, out PlayerModule module)) {
        module.Update();
      }
    }

    private static void Player_UpdateAnimation(ILContext il) {
      ILCursor c = new ILCursor(il);
      // The patch only considers code after the first DeepSwim load, and GotoNext throws if that
      // load is not found.
      c.GotoNext(MoveType.After,
        i => i.MatchLdsfld<AnimationIndex>(nameof(AnimationIndex.DeepSwim))
      );
      while (c.TryGotoNext(MoveType.After,
        i => i.MatchLdsfld<AnimationIndex>(nameof(AnimationIndex.Roll)) || i.MatchCall<Player>("get_isRivulet"))) {
        // Patching stops at the first Roll load, so only isRivulet calls between DeepSwim and Roll
        // are changed.
        if (c.Prev.OpCode != OpCodes.Call) return;
        c.Emit(OpCodes.Ldarg_0);
        // Replaces the isRivulet result on the stack with that result ORed with whether the player
        // (pushed by Ldarg_0) is this slugcat.
        c.EmitDelegate<Func<bool, Player, bool>>((re, self) =>
          re || self.slugcatStats.name == Plugin.SlugName);
      }
    }

    private static void Player_ctor(On.Player.orig_ctor orig, Player self, AbstractCreature abstractCreature, World world) {
      orig(self, abstractCreature, world);
      if (!modules.TryGetValue(self, out _)
        && self.slugcatStats.name == Plugin.SlugName) {
        modules.Add(self, new PlayerModule(self));
      }
    }

    public static bool TryGetModule(this Player player, out PlayerModule module) {
      return modules.TryGetValue(player, out module);
    }
  }
}
