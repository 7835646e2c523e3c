/*
 * Builds the overlay lines for the fog, the rising hazards of the current segment and the nearest
 * campfire. It uses the observed character if there is one, else the local one. Private game
 * members are looked up once by reflection; a lookup that fails stays null, and only the readout
 * needing it is skipped or simplified. When HostFlag reports an active host, waits and speeds come
 * from that HostInfo and the fog status comes from FogNoOvertake; otherwise the game's own values
 * are shown. Each readout runs in its own try, so one failing does not remove the others.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Zorro.Core;
using FairHazards.Logic;

namespace FairHazards {
  // Reads the game's own values, or the host's edited numbers when the host runs them.
  internal static class HazardReadout {
    // How often the campfires are looked up again.
    private const float CampfireScanSeconds = 2f;

    // How long a just-extinguished campfire keeps being reported as out.
    private const float CampfireOutSeconds = 10f;

    private static AccessTools.FieldRef<OrbFogHandler, FogSphere> sphereOf;
    private static AccessTools.FieldRef<LavaRising, float> startHeightOf;
    private static Func<LavaRising, bool> readyToStartOf;
    private static bool fieldsResolved;

    /// <summary>
    /// Cached campfires, plus the one shown last, used to notice when a fire goes out.
    /// </summary>
    private static readonly List<Campfire> Campfires = new List<Campfire>();
    private static float nextCampfireScan;
    private static Campfire shownCampfire;
    private static float campfireOutUntil;

    internal static void Build(List<HudLine> lines, HudText text) {
      ResolveFields();

      Character me = Character.observedCharacter != null ? Character.observedCharacter : Character.localCharacter;
      if (me == null) return;

      HostInfo host;
      bool hostRuns = HostFlag.TryGetActive(out host);
      float warnMeters = HazardConfig.WarnMeters();
      float warnSeconds = HazardConfig.WarnSeconds();

      try {
        if (sphereOf != null) AddFog(lines, text, me, hostRuns, host, warnMeters, warnSeconds);
      } catch (Exception e) { Plugin.ReportOnce("overlay fog", e); }

      try {
        AddRising(lines, text, me, hostRuns, host, warnMeters, warnSeconds);
      } catch (Exception e) { Plugin.ReportOnce("overlay rising", e); }

      try {
        AddCampfire(lines, text, me, warnSeconds);
      } catch (Exception e) { Plugin.ReportOnce("overlay campfire", e); }

      // Some part of the mod failed this session.
      if (Plugin.FailedParts.Count > 0)
        lines.Add(new HudLine(text.PartlyStopped, HudLevel.Warn));
    }

    // Resolved once.
    private static void ResolveFields() {
      if (fieldsResolved) return;
      // Set before the attempts, so a lookup that throws is reported and never retried.
      fieldsResolved = true;
      try { sphereOf = AccessTools.FieldRefAccess<OrbFogHandler, FogSphere>("sphere"); }
      catch (Exception e) { Plugin.ReportOnce("overlay fog", e); }
      try { startHeightOf = AccessTools.FieldRefAccess<LavaRising, float>("startHeight"); }
      catch (Exception e) { Plugin.ReportOnce("overlay rising", e); }
      try {
        readyToStartOf = AccessTools.MethodDelegate<Func<LavaRising, bool>>(
          AccessTools.Method(typeof(LavaRising), "ReadyToStart"));
      } catch (Exception e) { Plugin.ReportOnce("overlay rising", e); }
    }

    private static void AddFog(List<HudLine> lines, HudText text, Character me,
      bool hostRuns, HostInfo host, float warnMeters, float warnSeconds) {
      OrbFogHandler fog = Singleton<OrbFogHandler>.Instance;
      if (fog == null || !Ascents.fogEnabled) return;

      FogSphere sphere = sphereOf(fog);
      if (sphere == null || !sphere.gameObject.activeInHierarchy) return;

      float distance = Vector3.Distance(sphere.fogPoint, me.Center);
      float edge = HudMath.EdgeMeters(fog.currentSize, distance);

      // A reach time is estimated from fog.speed only under the game's own rules. Under the host's
      // rules FogNoOvertake scales and holds the shrink, so that estimate would not match.
      float? reach = !hostRuns && fog.isMoving && !fog.hasArrived
        ? HudMath.SecondsToReach(fog.currentSize - distance, fog.speed) : null;

      // A negative edge distance means the character is past the fog's edge. It is shown as a
      // positive depth, and as Danger only when sphere.ENABLE is 1.
      if (edge < 0f) {
        bool inside = Mathf.Approximately(sphere.ENABLE, 1f);
        lines.Add(new HudLine(text.FogInside(-edge), inside ? HudLevel.Danger : HudLevel.Warn));
      } else {
        lines.Add(new HudLine(text.FogEdge(edge), HudMath.Level(edge, reach, warnMeters, warnSeconds)));
      }

      if (fog.hasArrived) return;

      if (fog.isMoving) {
        if (hostRuns) {
          // Example: size 80 with a stop size of 30 shows the 50 units left, converted to meters.
          // Within tolerance of the floor, the line shows holding instead.
          string status = FogNoOvertake.IsHolding(fog.currentSize)
            ? text.FogHolding
            : text.FogMovingStopsIn(FogMath.UnitsToMeters(fog.currentSize - FogNoOvertake.StopSize()));
          lines.Add(new HudLine(status, HudLevel.Normal));
        } else if (reach != null) {
          lines.Add(new HudLine(text.FogReachesIn(HudMath.Clock(reach.Value)),
            HudMath.Level(null, reach, warnMeters, warnSeconds)));
        }
        return;
      }

      // Not moving: either counting down to the wait or waiting for the climbers to move on.
      float wait = hostRuns ? host.FogWait(fog.currentID) : fog.maxWaitTime;
      // Example: a wait of 300 with 120 already counted shows 180 seconds as a clock.
      if (FogMath.TimeStartPossible(Ascents.currentAscent, fog.currentID, wait))
        lines.Add(new HudLine(text.FogStartsIn(HudMath.Clock(wait - fog.currentWaitTime), fog.PlayersAreResting),
          HudLevel.Normal));
      else
        lines.Add(new HudLine(text.FogStartsWhenAllMoveOn, HudLevel.Normal));
    }

    private static void AddRising(List<HudLine> lines, HudText text, Character me,
      bool hostRuns, HostInfo host, float warnMeters, float warnSeconds) {
      MapHandler map = Singleton<MapHandler>.Instance;
      if (map == null) return;

      Segment segment = map.GetCurrentSegment();
      foreach (LavaRising rising in LavaRising.ALL_LAVA) {
        if (rising == null || !rising.isActiveAndEnabled || rising.requiredSegment != segment) continue;

        int kind = (int)rising.risingFieldType;
        // The surface height comes from the lava transform if one is set, else from the hazard's
        // own transform. up is negative when the character is below the surface.
        float level = rising.lava != null ? rising.lava.position.y : rising.transform.position.y;
        float up = FogMath.UnitsToMeters(me.Center.y - level);

        string detail = null;
        float? seconds = null;

        // Ended hazards fall through both branches and get no detail and no time.
        if (rising.started && !rising.ended) {
          float speed = hostRuns ? host.RisingSpeed(kind) : 1f;
          float top = rising.topTransform != null ? rising.topTransform.position.y : level;
          // seconds stays null when startHeight was not found or no reach time results. In that
          // case no time detail or time warning is given.
          if (startHeightOf != null)
            seconds = RisingMath.SecondsToReach(me.Center.y, level, startHeightOf(rising), top,
              rising.travelTime, speed);
          if (seconds != null) detail = text.RisingReachesIn(HudMath.Clock(seconds.Value));
        } else if (!rising.started) {
          // With Ascents.fogEnabled false the wait is treated as -1, so the hazard reads as never
          // rising.
          float wait = !Ascents.fogEnabled ? -1f : hostRuns ? host.RisingWait(kind) : rising.initialWaitTime;
          // A stopped counter shows the remaining wait with a negative counter treated as zero, so
          // the figure never exceeds the full wait.
          if (wait < 0f) detail = text.RisingNever;
          else if (!Counting(rising))
            detail = text.RisingNotCounting(HudMath.Clock(wait - Mathf.Max(0f, rising.secondsWaitedToStart)));
          else detail = text.RisingStartsIn(HudMath.Clock(wait - rising.secondsWaitedToStart));
        }

        lines.Add(new HudLine(text.Rising(kind, up, detail), HudMath.Level(up, seconds, warnMeters, warnSeconds)));
      }
    }

    // Whether the wait counter is running: it has started, and water also needs ReadyToStart.
    private static bool Counting(LavaRising rising) {
      // A counter at or below zero has not started. If ReadyToStart could not be resolved, water
      // counts as running.
      if (rising.secondsWaitedToStart <= 0f) return false;
      return rising.risingFieldType != LavaRising.RisingFieldType.Water || readyToStartOf == null
        || readyToStartOf(rising);
    }

    private static void AddCampfire(List<HudLine> lines, HudText text, Character me, float warnSeconds) {
      // The scene search runs at most every 2 s. Between scans, destroyed campfires in the cached
      // list compare equal to null and are skipped.
      if (Time.unscaledTime >= nextCampfireScan) {
        nextCampfireScan = Time.unscaledTime + CampfireScanSeconds;
        Campfires.Clear();
        Campfires.AddRange(UnityEngine.Object.FindObjectsByType<Campfire>(
          FindObjectsSortMode.None));
      }

      // Nearest still-burning one.
      Campfire nearest = null;
      float least = float.MaxValue;
      foreach (Campfire campfire in Campfires) {
        if (campfire == null || campfire.state != Campfire.FireState.Burning) continue;
        // Squared distances keep the same order as distances, without a square root.
        float square = (campfire.transform.position - me.Center).sqrMagnitude;
        if (square < least) { least = square; nearest = campfire; }
      }

      // When the previous pick has gone Spent and is no longer nearest, a 10 s window starts.
      // During it, if no burning fire is nearest, the out line is shown.
      if (shownCampfire != null && nearest != shownCampfire && shownCampfire.state == Campfire.FireState.Spent)
        campfireOutUntil = Time.unscaledTime + CampfireOutSeconds;
      shownCampfire = nearest;

      if (nearest != null) {
        // A fire that cannot burn out is shown as held, with no countdown.
        if (!nearest.CanBurnOut) {
          lines.Add(new HudLine(text.CampfireHeld, HudLevel.Normal));
        } else {
          float left = nearest.burnsFor - nearest.beenBurningFor;
          // Only the time left decides the level; no distance is given, and the warn distance is
          // 0.
          lines.Add(new HudLine(text.CampfireLeft(HudMath.Clock(left)), HudMath.Level(null, left, 0f, warnSeconds)));
        }
      } else if (Time.unscaledTime < campfireOutUntil) {
        lines.Add(new HudLine(text.CampfireOut, HudLevel.Warn));
      }
    }
  }
}
