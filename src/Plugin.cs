/*
 * Loads as a BepInEx plugin: Awake binds the settings, then applies each Harmony patch class on
 * its own and records the ones that fail. Each frame Update refreshes the host's room value, runs
 * the fog clearing step and ticks the HUD; OnGUI draws the HUD. Exceptions are logged only the
 * first time per part, and FailedParts collects the parts that are off.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace FairHazards
{
    [BepInPlugin(Guid, "FairHazards", "1.1.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "quadero.peak.fairhazards";
        internal static ManualLogSource Log;

        // One switch for every patch here.
        internal static bool Active
        {
            get
            {
                // Before Bind has set Enabled, this reads false.
                return HazardConfig.Enabled != null && HazardConfig.Enabled.Value;
            }
        }

        private void Awake()
        {
            Log = Logger;
            // Settings are bound before patching, so Active already reads the config when any
            // patch first runs.
            HazardConfig.Bind(Config);

            var harmony = new Harmony(Guid);
            // Each class is applied in its own try, so one failing patch does not stop the others.
            foreach (var part in Parts) Apply(harmony, part.Type, part.Name);

            Logger.LogInfo("FairHazards 1.1.0 loaded. Parts off: " + (FailedParts.Count == 0 ? "none" : string.Join(", ", FailedParts)));
        }

        private readonly HazardHud hud = new HazardHud();

        private void Update()
        {
            // This runs every frame even after it has thrown; ReportOnce only limits the logging.
            try { HostFlag.Tick(); }
            catch (Exception e) { ReportOnce("host flag", e); }

            // Once this step has thrown, ReportOnce lists it in FailedParts and it is not called
            // again.
            if (!FailedParts.Contains(FogClearForReturning.Part))
            {
                try { FogClearForReturning.Tick(); }
                catch (Exception e) { ReportOnce(FogClearForReturning.Part, e); }
            }

            hud.Tick();
        }

        private void OnGUI()
        {
            hud.Draw();
        }

        // Logged once per failing part, so a part that throws every frame cannot flood the log.
        internal static readonly List<string> FailedParts = new List<string>();
        private static readonly HashSet<string> Reported = new HashSet<string>();

        internal static void ReportOnce(string part, Exception e)
        {
            // HashSet.Add returns false for a part already seen, which ends the call before
            // anything is logged.
            if (!Reported.Add(part)) return;
            if (!FailedParts.Contains(part)) FailedParts.Add(part);
            Log.LogError(part + " threw; the game's own values were kept (logged once): " + e?.ToString());
        }

        private static void Apply(Harmony harmony, Type patch, string part)
        {
            // The patch targets come from the HarmonyPatch attributes on the given class.
            try { harmony.CreateClassProcessor(patch).Patch(); }
            catch (Exception e)
            {
                FailedParts.Add(part);
                Log.LogError(part + " was not applied; the game's own behavior stays. " + e.Message);
            }
        }

        /// <summary>
        /// Three of these classes patch the same Update method but are separate entries, so each
        /// can fail and be reported alone.
        /// </summary>
        private static readonly (Type Type, string Name)[] Parts =
        {
            (typeof(FogNoOvertake), "fog hold"),
            (typeof(FogStartRule), "fog time start"),
            (typeof(FogSync), "fog sync interval"),
            (typeof(RisingControl.StartWait), "rising start"),
            (typeof(RisingControl.Wait), "rising wait"),
            (typeof(RisingControl.SyncInterval), "rising sync interval"),
            (typeof(RisingControl.Speed), "rising speed"),
        };
    }
}
