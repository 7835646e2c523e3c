/*
 * Builds each line the HUD shows, in one of two languages chosen by a flag fixed at construction.
 * Only two instances exist, and Pick returns one of them. Every method branches on the flag, takes
 * clocks already formatted, and turns meter values into whole numbers through WholeMeters.
 */
using System;
using System.Globalization;

namespace FairHazards.Logic
{
    // Every line the HUD shows, in Japanese or English.
    public sealed class HudText
    {
        /// <summary>
        /// The constructor is private, so these two instances are the only ones.
        /// </summary>
        public static readonly HudText Japanese = new HudText(true);
        public static readonly HudText English = new HudText(false);

        /// <summary>
        /// Both arrays are indexed by rising kind, in the same order.
        /// </summary>
        private static readonly string[] JapaneseRising = { "溶岩", "かげり", "霊" };
        private static readonly string[] EnglishRising = { "Lava", "Gloom", "Spirits" };

        private readonly bool japanese;

        private HudText(bool japanese) { this.japanese = japanese; }

        public static HudText Pick(bool japanese) { return japanese ? Japanese : English; }

        public string FogEdge(float meters) { return japanese ? "霧の縁まで " + WholeMeters(meters) + " m" : "Fog edge " + WholeMeters(meters) + " m"; }
        public string FogInside(float metersToSafety) { return japanese ? "霧の中・安全まで " + WholeMeters(metersToSafety) + " m" : "In the fog, safety in " + WholeMeters(metersToSafety) + " m"; }
        public string FogMovingStopsIn(float meters) { return japanese ? "霧: 動いている・あと " + WholeMeters(meters) + " m で止まる" : "Fog: moving, stops in " + WholeMeters(meters) + " m"; }
        public string FogHolding { get { return japanese ? "霧: 止まっている（いちばん後ろの人を待っている）" : "Fog: holding for the last climber"; } }
        /// <summary>
        /// Resting adds a suffix to the same countdown rather than a separate line.
        /// </summary>
        public string FogStartsIn(string clock, bool resting) { return japanese ? "霧: 動き出すまで " + clock + (resting ? "（休憩中）" : string.Empty) : "Fog: starts in " + clock + (resting ? " (resting)" : string.Empty); }
        public string FogStartsWhenAllMoveOn { get { return japanese ? "霧: 全員が先へ進むと動き出す" : "Fog: starts when everyone moves on"; } }
        public string FogReachesIn(string clock) { return japanese ? "霧: 届くまで " + clock : "Fog: reaches you in " + clock; }
        /// <summary>
        /// With English, kind 0, gap 12.4 and status "reaches you in 00:30", this returns "Lava 12
        /// m below, reaches you in 00:30".
        /// </summary>
        public string Rising(int kind, float gapMeters, string status)
        {
            var name = RisingName(kind);
            // A negative gap means the player is already inside it.
            if (gapMeters < 0f) return japanese ? name + "の中" : "In the " + name.ToLowerInvariant();
            var headline = japanese ? name + "まで " + WholeMeters(gapMeters) + " m" : name + " " + WholeMeters(gapMeters) + " m below";
            // A null status leaves only the headline, with no separator.
            return status == null ? headline : headline + (japanese ? "・" : ", ") + status;
        }
        public string RisingReachesIn(string clock) { return japanese ? "届くまで " + clock : "reaches you in " + clock; }
        public string RisingStartsIn(string clock) { return japanese ? "始まるまで " + clock : "starts in " + clock; }
        public string RisingNotCounting(string clock) { return japanese ? "始まるまで " + clock + "（まだ数えていない）" : "starts in " + clock + " (not counting yet)"; }
        public string RisingNever { get { return japanese ? "起きない" : "off"; } }
        public string CampfireLeft(string clock) { return japanese ? "焚き火: 残り " + clock : "Campfire: " + clock + " left"; }
        public string CampfireHeld { get { return japanese ? "焚き火: 全員そろっていて減らない" : "Campfire: everyone is here, not burning down"; } }
        public string CampfireOut { get { return japanese ? "焚き火: 消えた" : "Campfire: burned out"; } }
        public string PartlyStopped { get { return japanese ? "FairHazards: 一部が止まっています" : "FairHazards: some parts are off"; } }

        private string RisingName(int kind)
        {
            var names = japanese ? JapaneseRising : EnglishRising;
            // Any kind outside the array falls back to a generic name instead of throwing.
            return kind < 0 || kind >= names.Length ? (japanese ? "せり上がり" : "Rising") : names[kind];
        }

        // Rounded half away from zero, so 2.5 reads as 3.
        private static string WholeMeters(float meters) { return ((int)Math.Round(Math.Max(0f, meters), MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture); }
    }
}
