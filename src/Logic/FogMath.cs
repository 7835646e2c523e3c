using System;
using System.Collections.Generic;

namespace FairHazards.Logic
{
    // Fog arithmetic, kept outside Unity. The fog's size is in game units; one unit is 1.6 meters.
    public static class FogMath
    {
        // At or below this size the fog has arrived.
        public const float ArriveSize = 30f;
        /// <summary>
        /// Example: an 8 m margin is 5 units, and 30 units is 48 m.
        /// </summary>
        private const float MetersPerUnit = 1.6f;

        public static float MetersToUnits(float meters) { return meters / MetersPerUnit; }
        public static float UnitsToMeters(float units) { return units * MetersPerUnit; }

        // The farthest valid living distance plus the margin; null when there is none.
        public static float? Floor(IReadOnlyList<float> livingDistances, float marginUnits)
        {
            // The floor follows the farthest living player.
            var max = float.NegativeInfinity;
            for (var i = 0; i < livingDistances.Count; i++)
            {
                var d = livingDistances[i];
                if (float.IsNaN(d) || float.IsInfinity(d)) continue;
                if (d > max) max = d;
            }

            // An empty list, or one holding only NaN and infinities, has no floor.
            if (float.IsNegativeInfinity(max)) return null;
            return max + marginUnits;
        }

        // Scales the step from before to after by the multiplier.
        public static float ScaleShrink(float before, float after, float multiplier)
        {
            // Example: before 100, after 90: multiplier 0.5 gives 95, multiplier 2 gives 80.
            return before - (before - after) * multiplier;
        }

        // Never let a step cross the floor, unless the floor is already at or below the arrival size.
        public static float Hold(float before, float after, float? floor)
        {
            // The step stands when there is no floor, the floor is at or under 30, or the step
            // does not go below the floor.
            if (floor == null || floor.Value <= ArriveSize || after >= floor.Value) return after;

            // Example: before 60, after 50, floor 55 gives 55. A size already below the floor
            // stays, since before 52 gives 52.
            return Math.Min(before, floor.Value);
        }

        public static bool Arrived(float size) { return size <= ArriveSize; }

        // A time start needs a wait that is not off, a known ascent and a fog id past the first.
        public static bool TimeStartPossible(int ascent, int fogId, float waitSetting)
        {
            // Fog id 0 never starts by time.
            return waitSetting >= 0f && ascent >= 0 && fogId > 0;
        }

        // Strictly later than the wait.
        public static bool TimeStart(int ascent, int fogId, float waited, float waitSetting)
        {
            return TimeStartPossible(ascent, fogId, waitSetting) && waited > waitSetting;
        }

        // True once the counter would pass the interval this frame.
        public static bool IntervalPassed(float counter, float deltaTime, float interval)
        {
            // Example: counter 14.9, delta 0.2, interval 15 gives true.
            return counter + deltaTime > interval;
        }

        // The size that clears a player at this distance plus the margin, capped at the start size;
        // null when no growth is needed.
        public static float? ClearSize(float current, float distance, float marginUnits, float startSize)
        {
            // Ignore a distance that is not a number, or one not beyond the current size.
            if (float.IsNaN(distance) || float.IsInfinity(distance) || distance <= current) return null;

            // Example: current 40, distance 50, margin 5, start 200 gives 55. With start 52 it
            // gives 52; with start 40 or less, null.
            var target = Math.Min(distance + marginUnits, startSize);
            return target > current ? target : null;
        }
    }
}
