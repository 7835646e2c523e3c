/*
 * Runs the example host as a separate dotnet process in a fresh temporary directory. The first
 * start writes the config there, and later starts read it. Between starts, Edit rewrites one key
 * in place, and the tests match the process's standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace FairHazards.Tests
{
    // The start, run as its own process in a working directory of its own.
    public class StartTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own directory and
        /// config.
        /// </summary>
        private readonly string directory = Directory.CreateTempSubdirectory("fairhazards").FullName;

        /// <summary>
        /// Lies under the working directory, so the file exists only after the first Start.
        /// </summary>
        private string ConfigPath { get { return Path.Combine(directory, "BepInEx", "config", "quadero.peak.fairhazards.cfg"); } }

        private string Start()
        {
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "FairHazards.Example.dll"))
            {
                WorkingDirectory = directory,
                RedirectStandardOutput = true,
            };
            using var process = Process.Start(info);
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // A crash or a nonzero exit fails here, before any output is checked.
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        private void Edit(string section, string key, string value)
        {
            var lines = File.ReadAllLines(ConfigPath);
            var current = "";
            for (var i = 0; i < lines.Length; i++)
            {
                // Tracks the current section header so a key is replaced only inside the named
                // section; a key that is never found leaves the file unchanged.
                if (lines[i].StartsWith("[")) current = lines[i];
                else if (current == "[" + section + "]" && lines[i].StartsWith(key + " = ")) lines[i] = key + " = " + value;
            }
            File.WriteAllLines(ConfigPath, lines);
        }

        private static int Count(string output, string text)
        {
            // Escaped so the text matches literally.
            return Regex.Matches(output, Regex.Escape(text)).Count;
        }

        [Fact]
        public void StartHoldsTheFogPullsItBackForTheReturningPlayerAndDrawsTheOverlay()
        {
            var output = Start();
            Assert.Contains("FairHazards 1.1.0 loaded. Parts off: none", output);
            // At 25 s the fog has not started moving.
            Assert.Contains("25.0 s: fog size 250.00, moving False", output);
            // The farthest climber at 120 plus FogStopMargin's 10 m (6.25 units).
            Assert.Contains("55.0 s: fog size 126.25, moving True", output);
            // The returning player pushes the fog out by 80 units in a single sync; the log shows
            // the sizes with one decimal.
            Assert.Contains("RPC RPCA_SyncFog to Others: 206.25, True" + Environment.NewLine +
                "[Info   :FairHazards] FairHazards: the fog was pulled back for a player who appeared inside it (126.3 -> 206.3).", output);
            Assert.Contains("65.0 s: fog size 206.25, moving True", output);
            Assert.True(Count(output, "RPC RPCA_SyncFog") > 50);
            Assert.Equal(18, Count(output, "GUI.DrawTexture"));
            Assert.Contains("RGBA(1, 1, 1, 1) Fog edge 304 m", output);

            // A 10 s start moves everything earlier: the fog is still at 5 s and moving by 15 s.
            Edit("FogTimeStart", "Caldera", "10");
            output = Start();
            Assert.Contains("5.0 s: fog size 250.00, moving False", output);
            Assert.Matches(@"15\.0 s: fog size 2\d\d\.\d\d, moving True", output);
        }

        [Fact]
        public void ConfigIsWrittenOnTheFirstRunReadOnTheNextAndClamped()
        {
            Start();
            var text = File.ReadAllText(ConfigPath);
            // The first start writes all 23 keys with their defaults, using LF line endings.
            Assert.Equal(23, Regex.Matches(text, @"^\w+ = ", RegexOptions.Multiline).Count);
            Assert.Contains("[Fog]", text);
            Assert.Contains("# Fog shrink speed multiplier (0.1-5).\nFogSpeedMultiplier = 1\n", text);

            Edit("Fog", "FogSpeedMultiplier", "9");
            Edit("Fog", "FogStopMargin", "NaN");
            Edit("FogTimeStart", "Caldera", "-5");
            Edit("Lava", "WaitSeconds", "4000");
            var output = Start();
            // Each out-of-range value is reported once and replaced: 9 by the maximum of 5, NaN by
            // the minimum of 0, −5 by −1 (off), and 4000 by the one-hour cap.
            Assert.Equal(1, Count(output, "Fog.FogSpeedMultiplier = 9 is out of range; using 5."));
            Assert.Equal(1, Count(output, "Fog.FogStopMargin = NaN is out of range; using 0."));
            Assert.Equal(1, Count(output, "FogTimeStart.Caldera = -5 is out of range; using -1."));
            Assert.Equal(1, Count(output, "Lava.WaitSeconds = 4000 is out of range; using 3600."));
            // Five times as fast, held at the farthest climber with no margin; not started by time.
            Assert.Contains("25.0 s: fog size 250.00, moving False", output);
            Assert.Contains("40.0 s: fog size 120.00, moving True", output);
            // A 3600 s wait puts the lava clock in its 59th minute.
            Assert.Contains("Lava 160 m below, starts in 59:", output);
        }
    }
}
