/*
 * Keeps configured numbers inside fixed ranges and packs the host's hazard settings into one text
 * value. The clamp helpers return the bounded value and report whether bounding changed it.
 * HostInfo keeps its own copies of the per-hazard arrays and gives a fallback for any id outside
 * them. Encode joins seven fields with "|", with the arrays as comma lists, in invariant culture.
 * TryDecode splits that text back apart and rejects it outright if the version, the actor, any
 * count or any range does not match.
 */
using System.Globalization;

namespace FairHazards.Logic
{
    public static class ConfigRange
    {
        // Long enough to stop a climb for coffee, short enough that a typo cannot stop it for a week.
        public const float MaxWait = 3600f;

        // A value that is not a number does not say anything, so it takes the minimum.
        public static float Clamp(float value, float min, float max, out bool changed)
        {
            // Clamp(7, 0, 5) gives 5 and changed true; Clamp(NaN, 0, 5) gives 0 and changed true;
            // Clamp(3, 0, 5) gives 3 and changed false.
            var result = float.IsNaN(value) ? min : value < min ? min : value > max ? max : value;
            changed = float.IsNaN(value) || result != value;
            return result;
        }

        // A negative or missing wait means off (-1); a longer one is capped at MaxWait.
        public static float Wait(float value, out bool changed)
        {
            // Wait(-5) gives -1 and changed true; Wait(-1) gives -1 and changed false; Wait(5000)
            // gives 3600 and changed true.
            var result = float.IsNaN(value) || value < 0f ? -1f : value > MaxWait ? MaxWait : value;
            changed = float.IsNaN(value) || result != value;
            return result;
        }
    }

    // The host's settings as one room property value: format version, actor, fog speed, margin and
    // the per-hazard waits and speeds.
    public sealed class HostInfo
    {
        /// <summary>
        /// TryDecode compares the first field with this number as text, so a value written with any
        /// other version decodes to nothing.
        /// </summary>
        public const int FormatVersion = 1;
        /// <summary>
        /// These counts fix the array lengths both in the constructor and in TryDecode, so changing
        /// one changes the encoded layout.
        /// </summary>
        public const int FogIdCount = 6;
        public const int RisingKindCount = 3;
        /// <summary>
        /// These bounds are checked only in TryDecode; the constructor stores whatever values it is
        /// given.
        /// </summary>
        private const float MinSpeed = 0.1f;
        private const float MaxSpeed = 5f;
        private const float MaxMargin = 50f;
        private const float MaxWait = ConfigRange.MaxWait;

        private readonly float[] fogWaits;
        private readonly float[] risingWaits;
        private readonly float[] risingSpeeds;

        public HostInfo(int actor, float fogSpeed, float marginMeters, float[] fogWaits, float[] risingWaits, float[] risingSpeeds)
        {
            // A null or wrong-length array throws ArgumentException before any field is set.
            if (fogWaits == null || fogWaits.Length != FogIdCount) throw new System.ArgumentException("fogWaits needs " + FogIdCount + " values");
            if (risingWaits == null || risingWaits.Length != RisingKindCount) throw new System.ArgumentException("risingWaits needs " + RisingKindCount + " values");
            if (risingSpeeds == null || risingSpeeds.Length != RisingKindCount) throw new System.ArgumentException("risingSpeeds needs " + RisingKindCount + " values");
            Actor = actor;
            FogSpeed = fogSpeed;
            MarginMeters = marginMeters;
            // The arrays are cloned and never handed out, so later changes to the caller's arrays
            // do not reach this instance.
            this.fogWaits = (float[])fogWaits.Clone();
            this.risingWaits = (float[])risingWaits.Clone();
            this.risingSpeeds = (float[])risingSpeeds.Clone();
        }

        public int Actor { get; }
        public float FogSpeed { get; }
        public float MarginMeters { get; }

        // -1 = never, 0 = immediately, n = wait n seconds (-1 for an unknown id).
        public float FogWait(int fogId) { return fogId < 0 || fogId >= FogIdCount ? -1f : fogWaits[fogId]; }
        public float RisingWait(int kind) { return kind < 0 || kind >= RisingKindCount ? -1f : risingWaits[kind]; }
        // An unknown kind runs at the game's own speed.
        public float RisingSpeed(int kind) { return kind < 0 || kind >= RisingKindCount ? 1f : risingSpeeds[kind]; }

        /// <summary>
        /// With actor 3, fog speed 1.5, margin 10, fog waits -1,0,30,60,60,60, rising waits 0,0,0
        /// and speeds 1,1,1, this gives "1|3|1.5|10|-1,0,30,60,60,60|0,0,0|1,1,1".
        /// </summary>
        public string Encode()
        {
            // Invariant culture keeps the decimal point a dot, which stays distinct from the comma
            // that separates list items.
            var c = CultureInfo.InvariantCulture;
            return string.Join("|", new[]
            {
                FormatVersion.ToString(c),
                Actor.ToString(c),
                Number(FogSpeed),
                Number(MarginMeters),
                List(fogWaits),
                List(risingWaits),
                List(risingSpeeds),
            });
        }

        public static bool TryDecode(string raw, int expectedActor, out HostInfo info)
        {
            info = null;
            // A null or empty value, which HostFlag writes when the host has the mod off, decodes
            // to false.
            if (string.IsNullOrEmpty(raw)) return false;

            var parts = raw.Split('|');
            // Exactly seven fields are required, so one extra "|" anywhere makes the whole value
            // fail.
            if (parts.Length != 7 || parts[0] != FormatVersion.ToString(CultureInfo.InvariantCulture)) return false;

            // The actor must equal the caller's expected actor; a value carrying any other actor
            // number is rejected.
            if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var actor) || actor != expectedActor) return false;
            if (!TryNumber(parts[2], MinSpeed, MaxSpeed, out var fogSpeed)) return false;
            if (!TryNumber(parts[3], 0f, MaxMargin, out var margin)) return false;
            if (!TryList(parts[4], FogIdCount, -1f, MaxWait, out var fogWaits)) return false;
            if (!TryList(parts[5], RisingKindCount, -1f, MaxWait, out var risingWaits)) return false;
            if (!TryList(parts[6], RisingKindCount, MinSpeed, MaxSpeed, out var risingSpeeds)) return false;

            // TryList has already checked every array length, so this constructor call cannot
            // throw.
            info = new HostInfo(actor, fogSpeed, margin, fogWaits, risingWaits, risingSpeeds);
            return true;
        }

        /// <summary>
        /// The round-trip format specifier is used, not a fixed number of decimals.
        /// </summary>
        private static string Number(float value) { return value.ToString("R", CultureInfo.InvariantCulture); }

        private static string List(float[] values)
        {
            var words = new string[values.Length];
            for (var i = 0; i < values.Length; i++) words[i] = Number(values[i]);
            return string.Join(",", words);
        }

        private static bool TryNumber(string text, float min, float max, out float value)
        {
            // A parsed NaN fails both comparisons and infinity is out of range, so neither is
            // accepted.
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value >= min && value <= max;
        }

        private static bool TryList(string text, int count, float min, float max, out float[] values)
        {
            values = null;
            var words = text.Split(',');
            // An empty text splits into one empty word, which fails the count check or the number
            // parse.
            if (words.Length != count) return false;
            var result = new float[count];
            for (var i = 0; i < count; i++)
            {
                // Parsing writes straight into the new array; on any failure the out value stays
                // null.
                if (!TryNumber(words[i], min, max, out result[i])) return false;
            }
            values = result;
            return true;
        }
    }
}
