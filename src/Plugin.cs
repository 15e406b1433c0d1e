/*
 * BepInEx entry point that registers every hook and loads the mod's resources once, after Rain
 * World's own OnModsInit has run. Exceptions from the original call and from setup are logged, not
 * rethrown. LoadRes loads the atlases from the mod's atlas folder with element names prefixed by
 * the slugcat name, then loads standalone IMAGE_ pictures. It then loads the wing shader and noise
 * texture from an asset bundle for PlayerGraphicsModule.
 */
using BepInEx;
using RWCustom;
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Morske {
  [BepInPlugin(ModId, "Morske Prudzenja", "1.0.0")]
  public class Plugin : BaseUnityPlugin {
    public const string ModId = "MorskePrudzenja";
    public const string PlayerSaveData = "MorskePrudzenja_Player";
    public static SlugcatStats.Name SlugName = new SlugcatStats.Name("Morske", false);
    private static bool isLoaded = false;
    public static Texture2D noiseTexture;

    public void OnEnable() {
      On.RainWorld.OnModsInit += RainWorld_OnModsInit;
    }

    private void RainWorld_OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self) {
      try {
        orig(self);
      }
      catch (Exception e) { Debug.LogException(e); }
      // isLoaded is set only after every step succeeds, so an exception leaves it false.
      if (!isLoaded) {
        try {
          Hooks.PlayerHooks.OnModsInit();
          Hooks.PlayerGraphicsHooks.OnModsInit();
          Hooks.CreatureHooks.OnModsInit();
          LoadRes();
          isLoaded = true;
        }
        catch (Exception e) { Debug.LogException(e); }
      }
    }

    public static void LoadRes() {
      DirectoryInfo parentDirectory = new DirectoryInfo(
        ModManager.ActiveMods
        .First(i => i.id == ModId)
        .path + $"/atlas-{SlugName}"
        );
      // The name-prefixing hook is attached only while this mod's atlases load, so atlases from
      // elsewhere keep their names.
      On.FAtlasManager.AddAtlas += FAtlasManager_AddAtlas;

      foreach (FileInfo file in parentDirectory.GetFiles("*.txt")) {
        // The atlas path uses the file name up to its first dot, so "wing.txt" loads "wing".
        Futile.atlasManager.LoadAtlas($"atlas-{SlugName}/{file.Name.Split('.')[0]}");
        Log("load atlas: " + file.Name);
      }

      On.FAtlasManager.AddAtlas -= FAtlasManager_AddAtlas;

      foreach (FileInfo file in parentDirectory.GetFiles("IMAGE_*.png")) {
        Futile.atlasManager.LoadImage($"atlas-{SlugName}/{file.Name.Split('.')[0]}");
        Log("load Image: " + file.Name);
      }

      AssetBundle ab = AssetBundle.LoadFromFile(AssetManager.ResolveFilePath("shaders/morske"));
      Custom.rainWorld.Shaders.Add("MorskePrudzenja.WaterWing", FShader.CreateShader("MorskePrudzenja.WaterWing", ab.LoadAsset<Shader>("WaterWing.shader")));

      noiseTexture = ab.LoadAsset<Texture2D>("WaterDest");
    }

    private static void FAtlasManager_AddAtlas(On.FAtlasManager.orig_AddAtlas orig, FAtlasManager self, FAtlas atlas) {
      // Prefixes each element name with SlugName's string, so the names do not collide with other
      // atlases.
      foreach (var element in atlas.elements) element.name = $"{SlugName}{element.name}";
      orig(self, atlas);
    }

    public static void Log(object m) {
      Debug.Log($"[{ModId}] {m}");
    }

    public static void LogError(object m) {
      Debug.LogError($"[{ModId}] {m}");
    }
  }
}
