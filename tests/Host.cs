using System;
using System.Collections.Generic;
using System.IO;
using FairHazards.Example;
using Xunit;

// Harmony's patches and the plug-in's state are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FairHazards.Tests
{
    // The plug-in, loaded once for the whole run as BepInEx loads it, from a fresh config file.
    internal static class Host
    {
        internal static readonly Plugin Plugin;
        internal static readonly string LoadOutput;

        static Host()
        {
            if (Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true);
            Plugin plugin = null;
            LoadOutput = Capture(() => plugin = Scene.Load());
            Plugin = plugin;
        }

        // What the stand-ins print while the action runs.
        internal static string Capture(Action action)
        {
            var before = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(before); }
            return output.ToString();
        }
    }

    // Each test plays a new scene; the settings it changes are put back after it.
    public abstract class SceneTest : IDisposable
    {
        private readonly List<Action> restore = new List<Action>();

        protected static Scene NewScene(params float[] distances)
        {
            return new Scene(Host.Plugin, distances.Length == 0 ? new[] { 60f, 120f } : distances);
        }

        protected void Set<T>(string section, string key, T value)
        {
            var entry = Host.Plugin.Config.Bind(section, key, value, "");
            var old = entry.Value;
            restore.Add(() => entry.Value = old);
            entry.Value = value;
        }

        public void Dispose()
        {
            for (var i = restore.Count - 1; i >= 0; i--) restore[i]();
        }
    }
}
