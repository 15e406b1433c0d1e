/*
 * Plain data holders for per-player save values, keyed by an integer in SaveData, with both flags
 * defaulting to false and the colour to "FFFFFF".
 */
using RWCustom;
using System.Collections.Generic;

namespace Morske {
  public class SaveData {
    public Dictionary<int, PlayerSaveData> datas = new Dictionary<int, PlayerSaveData>();
  }

  public class PlayerSaveData {
    public bool isLava = false;
    public bool isBlood = false;
    public string colorStr = "FFFFFF";
  }
}
