using System;
using System.Globalization;

namespace FairHazards.Logic
{
    // The HUD's own arithmetic, kept outside Unity.
    public static class HudMath
    {
        private const int MaxClockSeconds = 5999;

        // Whole seconds rounded up, as mm:ss, capped at 99:59.
        public static string Clock(float seconds)
        {
            // NaN and negative times read as 00:00.
            if (float.IsNaN(seconds) || seconds < 0f) seconds = 0f;
            // Rounded up, so 0.1 s shows 00:01 and 61.2 s shows 01:02. Infinity and anything past
            // 5999 s show 99:59.
            var total = (int)Math.Min(MaxClockSeconds, Math.Ceiling(seconds));
            return (total / 60).ToString("00", CultureInfo.InvariantCulture) + ":" + (total % 60).ToString("00", CultureInfo.InvariantCulture);
        }

        public static float EdgeMeters(float fogSize, float distance)
        {
            // Example: size 40, distance 35 gives 8 m; the result is negative when distance
            // exceeds size.
            return FogMath.UnitsToMeters(fogSize - distance);
        }

        public static float? SecondsToReach(float gapUnits, float speedUnitsPerSecond)
        {
            // A zero gap gives 0 seconds; a negative gap or a speed of zero or less gives null.
            return gapUnits < 0f || speedUnitsPerSecond <= 0f ? null : gapUnits / speedUnitsPerSecond;
        }

        // Danger inside the hazard; a warning when it is close in meters or in seconds.
        public static HudLevel Level(float? marginMeters, float? seconds, float warnMeters, float warnSeconds)
        {
            // Being inside wins over any time estimate.
            if (marginMeters != null && marginMeters.Value < 0f) return HudLevel.Danger;
            var close = marginMeters != null && marginMeters.Value <= warnMeters;
            var soon = seconds != null && seconds.Value <= warnSeconds;
            return close || soon ? HudLevel.Warn : HudLevel.Normal;
        }
    }

    public enum HudLevel { Normal, Warn, Danger }
}
