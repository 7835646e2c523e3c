namespace FairHazards.Logic
{
    // Arithmetic for the rising hazards, kept outside Unity.
    public static class RisingMath
    {
        // Adds the extra travel a speed multiplier gives this frame, never below zero.
        public static float ExtraTravel(float timeTraveled, float deltaTime, float multiplier)
        {
            // Example: ExtraTravel(10, 0.02, 2) gives 10.02, ExtraTravel(10, 0.02, 0.5) gives
            // 9.99, and ExtraTravel(0.005, 0.02, 0.5) stops at 0.
            return System.Math.Max(0f, timeTraveled + deltaTime * (multiplier - 1f));
        }

        // Seconds until the surface, rising at the given speed, reaches the player; null when it
        // cannot be said.
        public static float? SecondsToReach(float playerY, float surfaceY, float startY, float topY, float travelTime, float multiplier)
        {
            // Null when the player is at or below the surface or above the top.
            if (travelTime <= 0f || multiplier <= 0f || playerY <= surfaceY || playerY > topY) return null;
            // Example: start 0, top 300, travel time 600 s, multiplier 2 gives 1 m/s, so a 30 m
            // gap is 30 s.
            var metersPerSecond = (topY - startY) / travelTime * multiplier;
            return metersPerSecond > 0f ? (playerY - surfaceY) / metersPerSecond : null;
        }
    }
}
