/*
 * Binds every setting to the BepInEx config file and hands out the values the rest of the mod
 * reads. Bind must run once before any getter, because the entries start out null. Each numeric
 * getter reads its entry again on every call and passes it through Range or Wait. A value changed
 * on an entry therefore takes effect on the next reading, and an out-of-bounds value is replaced
 * and logged once per distinct value. LocalHostInfo packs the fog and rising numbers into one
 * HostInfo.
 */
using System.Globalization;
using BepInEx.Configuration;
using UnityEngine;
using System.Collections.Generic;
using FairHazards.Logic;

namespace FairHazards {
  internal static class HazardConfig {
    // Indexed by segment number; entries exist for Tropics, Alpine, Caldera and Peak.
    private static readonly ConfigEntry<float>[] FogTimeStart = new ConfigEntry<float>[HostInfo.FogIdCount];

    internal static ConfigEntry<bool> Enabled;
    private static ConfigEntry<float> fogStopMargin;
    private static ConfigEntry<float> fogSpeed;
    private static ConfigEntry<float> fogSync;

    internal static ConfigEntry<HudCorner> HudAnchor;
    internal static ConfigEntry<KeyCode> HudToggleKey;
    private static ConfigEntry<float> hudScale;
    private static ConfigEntry<float> warnMeters;
    private static ConfigEntry<float> warnSeconds;

    /// <summary>
    /// Read on every FogClearForReturning.Tick. Turning it off makes that tick forget its tracked
    /// players, and turning it back on starts a fresh first scan.
    /// </summary>
    internal static ConfigEntry<bool> ClearForReturningPlayers;

    // One entry per rising hazard kind, in the game's order.
    private static readonly ConfigEntry<float>[] RisingWaitEntries = new ConfigEntry<float>[HostInfo.RisingKindCount];
    private static readonly ConfigEntry<float>[] RisingSpeedEntries = new ConfigEntry<float>[HostInfo.RisingKindCount];
    private static readonly ConfigEntry<float>[] RisingSyncEntries = new ConfigEntry<float>[HostInfo.RisingKindCount];

    // An out-of-range value is replaced by a clamped one every reading, so a mistake would repeat
    // on every reading. Log each one once per session instead.
    private static readonly HashSet<string> Warned = new HashSet<string>();

    internal static void Bind(ConfigFile config) {
      Enabled = config.Bind("General", "Enabled", true,
        "false = the game's own fog and rising hazards, and no overlay.");

      fogStopMargin = config.Bind("Fog", "FogStopMargin", 10f,
        "Meters the fog stays short of the living climber farthest from its center (0-50).");
      fogSpeed = config.Bind("Fog", "FogSpeedMultiplier", 1.0f,
        "Fog shrink speed multiplier (0.1-5).");
      fogSync = config.Bind("Fog", "FogSyncSeconds", 1f,
        "Seconds between the fog updates the host sends (0.5-5). The game uses 5.");
      ClearForReturningPlayers = config.Bind("Fog", "ClearForReturningPlayers", true,
        "When a player appears inside the moving fog (for example after rejoining), the host " +
        "pushes the fog back once to FogStopMargin past them. false = the fog never grows back.");

      // Each segment is stored at its enum value, so FogWait(id) reads the same index as
      // fog.currentID. Ids with no bound segment stay null and give -1.
      BindTimeStart(config, Segment.Tropics);
      BindTimeStart(config, Segment.Alpine);
      BindTimeStart(config, Segment.Caldera);
      BindTimeStart(config, Segment.Peak);

      // Each kind gets its own section named after the enum, all with the same three keys, stored
      // at the kind's integer value.
      BindRising(config, LavaRising.RisingFieldType.Lava);
      BindRising(config, LavaRising.RisingFieldType.Water);
      BindRising(config, LavaRising.RisingFieldType.BurningOil);

      // The overlay needs nothing from the host, so it also works solo.
      HudAnchor = config.Bind("Hud", "HudAnchor", HudCorner.TopLeft,
        "Screen corner of the overlay.");
      hudScale = config.Bind("Hud", "HudScale", 1f,
        "Overlay size (0.5-3).");
      HudToggleKey = config.Bind("Hud", "HudToggleKey", KeyCode.F8,
        "Key that shows or hides the overlay.");
      warnMeters = config.Bind("Hud", "WarnMeters", 10f,
        "Orange when a hazard is this many meters away or closer (0-100).");
      warnSeconds = config.Bind("Hud", "WarnSeconds", 20f,
        "Orange when a hazard reaches you in this many seconds or fewer (0-300).");
    }

    /// <summary>
    /// Example: FogStopMargin written as 80 reads as 50 and logs one warning, while 20 is returned
    /// unchanged.
    /// </summary>
    internal static float FogStopMarginMeters() { return Range(fogStopMargin, 0f, 50f); }
    internal static float FogSpeed() { return Range(fogSpeed, 0.1f, 5f); }
    internal static float FogSync() { return Range(fogSync, 0.5f, 5f); }

    // A fog with no entry gives -1.
    internal static float FogWait(int fogId) {
      // Both the index and the entry are checked, so a negative id or one for a segment without a
      // setting falls back to -1 instead of throwing.
      return fogId >= 0 && fogId < FogTimeStart.Length && FogTimeStart[fogId] != null
        ? Wait(FogTimeStart[fogId])
        : -1f;
    }

    internal static float RisingWait(int kind) {
      return kind >= 0 && kind < RisingWaitEntries.Length ? Wait(RisingWaitEntries[kind]) : -1f;
    }
    internal static float RisingSpeed(int kind) {
      // Out-of-range kinds get a multiplier of 1, and RisingSync gives them 15, the interval the
      // setting's description names as the game's.
      return kind >= 0 && kind < RisingSpeedEntries.Length ? Range(RisingSpeedEntries[kind], 0.1f, 5f) : 1f;
    }
    internal static float RisingSync(int kind) {
      return kind >= 0 && kind < RisingSyncEntries.Length ? Range(RisingSyncEntries[kind], 1f, 15f) : 15f;
    }

    internal static float HudScale() { return Range(hudScale, 0.5f, 3f); }
    internal static float WarnMeters() { return Range(warnMeters, 0f, 100f); }
    internal static float WarnSeconds() { return Range(warnSeconds, 0f, 300f); }

    /// <summary>
    /// Builds the host's own HostInfo from freshly read values for every fog id below FogIdCount
    /// and every rising kind. Reading them here also logs any out-of-range entry.
    /// </summary>
    internal static HostInfo LocalHostInfo(int actor) {
      float[] wait = new float[HostInfo.FogIdCount];
      for (int i = 0; i < wait.Length; i++) wait[i] = FogWait(i);
      float[] risingWait = new float[HostInfo.RisingKindCount], risingSpeed = new float[HostInfo.RisingKindCount];
      for (int i = 0; i < risingWait.Length; i++) { risingWait[i] = RisingWait(i); risingSpeed[i] = RisingSpeed(i); }
      return new HostInfo(actor, FogSpeed(), FogStopMarginMeters(),
        wait, risingWait, risingSpeed);
    }

    /// <summary>
    /// The default of -1 means no time start. The key is the segment's name, and the description
    /// also carries its number.
    /// </summary>
    private static void BindTimeStart(ConfigFile config, Segment segment) {
      FogTimeStart[(int)segment] = config.Bind("FogTimeStart", segment.ToString(), -1f,
        "Seconds the fog of segment " + (int)segment + " (" + segment +
        ") waits before moving on its own. -1 = never by time; it still moves once everyone has moved on.");
    }

    private static void BindRising(ConfigFile config, LavaRising.RisingFieldType kind) {
      string section = kind.ToString();
      int i = (int)kind;
      RisingWaitEntries[i] = config.Bind(section, "WaitSeconds", -1f,
        "Seconds before it starts rising. -1 = it never rises.");
      RisingSpeedEntries[i] = config.Bind(section, "SpeedMultiplier", 1f,
        "Rising speed multiplier (0.1-5).");
      RisingSyncEntries[i] = config.Bind(section, "SyncSeconds", 5f,
        "Seconds between the updates the host sends (1-15). The game uses 15.");
    }

    /// <summary>
    /// Shared by the bounded getters. The entry keeps its written value and only the returned
    /// number is adjusted, which is why the warning must be throttled.
    /// </summary>
    private static float Range(ConfigEntry<float> entry, float min, float max) {
      bool adjusted;
      float used = ConfigRange.Clamp(entry.Value, min, max, out adjusted);
      if (adjusted) WarnOnce(entry, used);
      return used;
    }

    /// <summary>
    /// Waits go through ConfigRange.Wait rather than a fixed min and max. An adjusted value is
    /// logged the same way as in Range.
    /// </summary>
    private static float Wait(ConfigEntry<float> entry) {
      bool adjusted;
      float used = ConfigRange.Wait(entry.Value, out adjusted);
      if (adjusted) WarnOnce(entry, used);
      return used;
    }

    private static void WarnOnce(ConfigEntry<float> entry, float used) {
      // The key includes the value written with the invariant culture, so it is the same under any
      // locale. Changing to a different bad value logs once more.
      string key = entry.Definition.Section + "." + entry.Definition.Key + "=" +
        entry.Value.ToString(CultureInfo.InvariantCulture);
      if (Warned.Add(key))
        Plugin.Log.LogWarning(entry.Definition.Section + "." + entry.Definition.Key + " = " +
          entry.Value + " is out of range; using " + used + ".");
    }
  }
}
