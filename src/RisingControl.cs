using FairHazards.Logic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace FairHazards
{
    // The rising hazards: whether they start, how long they wait, how often they sync and how fast
    // they travel.
    internal static class RisingControl
    {
        [HarmonyPatch(typeof(LavaRising), "StartWaiting")]
        internal static class StartWait
        {
            // A wait set to off keeps the hazard from starting its wait at all.
            [HarmonyPrefix]
            private static bool Prefix(LavaRising __instance)
            {
                try
                {
                    if (!Plugin.Active) return true;
                    // Returning false skips the game's StartWaiting, so an off hazard never begins
                    // its wait.
                    return HazardConfig.RisingWait((int)__instance.risingFieldType) >= 0f;
                }
                catch (System.Exception e) { Plugin.ReportOnce("rising start", e); }
                // After an exception the game's own method runs.
                return true;
            }
        }

        [HarmonyPatch(typeof(LavaRising), nameof(LavaRising.Update))]
        internal static class Wait
        {
            // On the host the configured wait stands in for the game's initial wait during the
            // update; off waits forever. The game's own value is put back afterwards.
            [HarmonyPrefix]
            private static void Prefix(LavaRising __instance, out float? __state)
            {
                __state = null;
                try
                {
                    // Only the master client changes the wait; other clients keep the game's
                    // value.
                    if (!Plugin.Active || !PhotonNetwork.IsMasterClient) return;
                    var seconds = HazardConfig.RisingWait((int)__instance.risingFieldType);
                    // The game's value is saved before it is overwritten. If this step is never
                    // reached, __state stays null and nothing is restored.
                    __state = __instance.initialWaitTime;
                    // An infinite wait never runs out.
                    __instance.initialWaitTime = seconds < 0f ? float.PositiveInfinity : seconds;
                }
                catch (System.Exception e) { Plugin.ReportOnce("rising wait", e); }
            }

            /// <summary>
            /// A finalizer runs even when Update throws, so the game's value is put back either
            /// way.
            /// </summary>
            [HarmonyFinalizer]
            private static void Finalizer(LavaRising __instance, float? __state)
            {
                try
                {
                    if (__state.HasValue) __instance.initialWaitTime = __state.Value;
                }
                catch (System.Exception e) { Plugin.ReportOnce("rising wait", e); }
            }
        }

        // On the host, once the configured interval has passed, the counter is set to the game's own
        // interval so the game syncs now.
        [HarmonyPatch(typeof(LavaRising), nameof(LavaRising.Update))]
        internal static class SyncInterval
        {
            /// <summary>
            /// Setting the counter to 15 only ever raises it, so this can bring a sync forward but
            /// never hold one back.
            /// </summary>
            private const float GameInterval = 15f;

            [HarmonyPrefix]
            private static void Prefix(LavaRising __instance, ref float ___syncTime)
            {
                try
                {
                    if (!Plugin.Active || !PhotonNetwork.IsMasterClient) return;
                    var target = HazardConfig.RisingSync((int)__instance.risingFieldType);
                    if (FogMath.IntervalPassed(___syncTime, Time.deltaTime, target)) ___syncTime = GameInterval;
                }
                catch (System.Exception e) { Plugin.ReportOnce("rising sync interval", e); }
            }
        }

        // Applies the host's rising speed while the hazard travels.
        [HarmonyPatch(typeof(LavaRising), nameof(LavaRising.Update))]
        internal static class Speed
        {
            [HarmonyPostfix]
            private static void Postfix(LavaRising __instance)
            {
                try
                {
                    // This runs on every client with the host's speeds, not only on the master
                    // client. It does nothing before the start, after the end, or without valid
                    // host settings.
                    if (!__instance.started || __instance.ended || !HostFlag.TryGetActive(out var info)) return;

                    var speed = info.RisingSpeed((int)__instance.risingFieldType);
                    __instance.timeTraveled = RisingMath.ExtraTravel(__instance.timeTraveled, Time.deltaTime, speed);
                }
                catch (System.Exception e) { Plugin.ReportOnce("rising speed", e); }
            }
        }
    }
}
