/*
 * Attaches a PlayerGraphicsModule to each PlayerGraphics whose player passes TryGetModule, and
 * forwards that graphics object's life to it. OnModsInit installs five On hooks, and each one runs
 * the game's method first and the module's matching method after it, so the module works on top of
 * the vanilla result. The module is made in the constructor hook, so it is in place before
 * InitiateSprites, DrawSprites, Update or AddToContainer runs. Graphics without a module pass
 * straight through, and other code reaches the module through TryGetModule.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Morske.Hooks {
  internal static class PlayerGraphicsHooks {
    /// <summary>
    /// A ConditionalWeakTable does not keep a PlayerGraphics alive, and its entry goes when that
    /// object is collected.
    /// </summary>
    private static ConditionalWeakTable<PlayerGraphics, PlayerGraphicsModule> modules = new ConditionalWeakTable<PlayerGraphics, PlayerGraphicsModule>();

    public static void OnModsInit() {
      On.PlayerGraphics.ctor += PlayerGraphics_ctor;
      On.PlayerGraphics.InitiateSprites += PlayerGraphics_InitiateSprites;
      On.PlayerGraphics.DrawSprites += PlayerGraphics_DrawSprites;
      On.PlayerGraphics.Update += PlayerGraphics_Update;
      On.PlayerGraphics.AddToContainer += PlayerGraphics_AddToContainer;
    }

    private static void PlayerGraphics_ctor(On.PlayerGraphics.orig_ctor orig, PlayerGraphics self, PhysicalObject ow) {
      orig(self, ow);
      // Checking first keeps Add from throwing ArgumentException if the constructor hook runs
      // twice for one object.
      if (!modules.TryGetValue(self, out _) && self.player.TryGetModule(out _)) {
        modules.Add(self, new PlayerGraphicsModule(self));
      }
    }

    private static void PlayerGraphics_InitiateSprites(On.PlayerGraphics.orig_InitiateSprites orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) {
      orig(self, sLeaser, rCam);
      if (modules.TryGetValue(self, out PlayerGraphicsModule module)) {
        module.InitSprites(sLeaser, rCam);
      }
    }

    private static void PlayerGraphics_DrawSprites(On.PlayerGraphics.orig_DrawSprites orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos) {
      orig(self, sLeaser, rCam, timeStacker, camPos);
      if (modules.TryGetValue(self, out PlayerGraphicsModule module)) {
        module.DrawSprites(sLeaser, rCam, timeStacker, camPos);
      }
    }

    private static void PlayerGraphics_Update(On.PlayerGraphics.orig_Update orig, PlayerGraphics self) {
      orig(self);
      if (modules.TryGetValue(self, out PlayerGraphicsModule module)) {
        module.Update();
      }
    }

    private static void PlayerGraphics_AddToContainer(On.PlayerGraphics.orig_AddToContainer orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner) {
      orig(self, sLeaser, rCam, newContatiner);
      if (modules.TryGetValue(self, out PlayerGraphicsModule module)) {
        module.AddToContainer(sLeaser, rCam, newContatiner);
      }
    }

    /// <summary>
    /// Returns false with a null module for graphics that never got one.
    /// </summary>
    public static bool TryGetModule(this PlayerGraphics self, out PlayerGraphicsModule module) {
      return modules.TryGetValue(self, out module);
    }
  }
}
