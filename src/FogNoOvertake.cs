using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using FairHazards.Logic;

namespace FairHazards {
  // Scales the fog's shrink and holds it short of the living climber farthest from its center,
  // only while the host runs the edited fog.
  [HarmonyPatch(typeof(OrbFogHandler), "Move")]
  internal static class FogNoOvertake {
    // The latest floor while the host runs the edited fog; null otherwise.
    internal static float? LastFloor { get; private set; }

    /// <summary>
    /// Within this much of the floor counts as holding. For example, with a floor of 40, a size of
    /// 40.04 is holding.
    /// </summary>
    private const float HoldTolerance = 0.05f;

    // The size the fog stops at: the most recent floor, or 30.
    internal static float StopSize() { return LastFloor.HasValue && LastFloor.Value > FogMath.ArriveSize ? LastFloor.Value : FogMath.ArriveSize; }

    /// <summary>
    /// A floor at or below 30 never counts, matching StopSize.
    /// </summary>
    internal static bool IsHolding(float size) {
      return LastFloor.HasValue && LastFloor.Value > FogMath.ArriveSize && size <= LastFloor.Value + HoldTolerance;
    }

    [HarmonyPrefix]
    private static void Prefix(OrbFogHandler __instance, out float? __state) {
      // Stays null if reading fails, and the postfix then treats the fog as not edited.
      __state = null;
      try {
        __state = __instance.currentSize;
      } catch (Exception e) {
        Plugin.ReportOnce("fog hold", e);
      }
    }

    [HarmonyPostfix]
    private static void Postfix(OrbFogHandler __instance, FogSphere ___sphere, float? __state) {
      try {
        HostInfo host;
        // When not edited, the original's result is left untouched and no floor is reported.
        if (__state == null || !HostFlag.TryGetActive(out host)) { LastFloor = null; return; }

        // This static list is reused on every Move to avoid allocating.
        Distances.Clear();
        if (___sphere != null)
          foreach (Character character in Character.AllCharacters)
            if (character != null && character.data != null && character.IsPlayerControlled && !character.data.dead)
              Distances.Add(Vector3.Distance(___sphere.fogPoint, character.Center));

        float? floor = FogMath.Floor(Distances, FogMath.MetersToUnits(host.MarginMeters));
        // The shrink the original made on this call is scaled from the size before it, and only
        // then held against the floor.
        float scaled = FogMath.ScaleShrink(__state.Value, __instance.currentSize, host.FogSpeed);
        float size = FogMath.Hold(__state.Value, scaled, floor);
        bool arrived = FogMath.Arrived(size);

        LastFloor = floor;
        __instance.currentSize = size;
        __instance.hasArrived = arrived;
        // Arriving also stops the motion.
        __instance.isMoving = !arrived;
      } catch (Exception e) {
        Plugin.ReportOnce("fog hold", e);
      }
    }

    private static readonly List<float> Distances = new List<float>();
  }

  [HarmonyPatch(typeof(OrbFogHandler), "TimeToMove")]
  internal static class FogStartRule {
    [HarmonyPostfix]
    private static void Postfix(OrbFogHandler __instance, ref bool __result) {
      try {
        if (!Plugin.Active) return;
        float wait = HazardConfig.FogWait(__instance.currentID);
        // Replaces the original's answer entirely while the plugin is active.
        __result = FogMath.TimeStart(Ascents.currentAscent, __instance.currentID, __instance.currentWaitTime, wait);
      } catch (Exception e) {
        Plugin.ReportOnce("fog time start", e);
      }
    }
  }

  [HarmonyPatch(typeof(OrbFogHandler), "Sync")]
  internal static class FogSync {
    /// <summary>
    /// The original sends when its counter reaches this. The config text gives 5 as the game's
    /// interval.
    /// </summary>
    private const float GameInterval = 5f;

    // Once the configured interval has passed, the counter is set to the game's own
    // interval before the original runs, so the original sends its update on this call.
    [HarmonyPrefix]
    private static void Prefix(ref float ___syncCounter) {
      try {
        if (!Plugin.Active) return;
        if (FogMath.IntervalPassed(___syncCounter, Time.deltaTime, HazardConfig.FogSync()))
          ___syncCounter = GameInterval;
      } catch (Exception e) {
        Plugin.ReportOnce("fog sync interval", e);
      }
    }
  }
}
