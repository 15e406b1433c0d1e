/*
 * Holds one player's saved settings and pushes the saved wing colour to that player's graphics
 * module on each Update. The constructor looks for the save string that starts with
 * Plugin.PlayerSaveData and "<svB>", parses the JSON after that prefix, and takes the entry keyed
 * by the player's number. With no story session the ?. chain gives null, so that case, a missing
 * string and a missing number all keep a default PlayerSaveData.
 */
using Newtonsoft.Json;
using RWCustom;
using System;
using System.Linq;
using UnityEngine;

namespace Morske.Hooks {
  internal class PlayerModule {
    private WeakReference<Player> playerRef;
    private PlayerSaveData saveData = new PlayerSaveData();

    public PlayerModule(Player player) {
      playerRef = new WeakReference<Player>(player);
      string entry = player.abstractCreature.world.game.GetStorySession?.saveState.unrecognizedSaveStrings
        .FirstOrDefault(i => i.StartsWith(Plugin.PlayerSaveData + "<svB>"));
      // The added 5 skips the five characters of "<svB>".
      if (entry != null &&
        JsonConvert.DeserializeObject<SaveData>(entry.Substring(Plugin.PlayerSaveData.Length + 5)).datas
        .TryGetValue(player.playerState.playerNumber, out PlayerSaveData data)) {
        saveData = data;
      }
    }

    public bool IsBlood => saveData.isBlood;

    public Color WingColor => Custom.hexToColor(saveData.colorStr);

    public void Update() {
      if (playerRef.TryGetTarget(out Player self) &&
        self.graphicsModule is PlayerGraphics graphics &&
        graphics.TryGetModule(out PlayerGraphicsModule module)) {
        module.SetColor(WingColor);
      }
    }
  }
}
