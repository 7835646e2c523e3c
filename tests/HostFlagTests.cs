/*
 * Tests how the host publishes its hazard settings as a room custom property under
 * HostFlag.RoomKey and how clients use them. The host writes when it becomes master, writes an
 * empty string when disabled, and otherwise rewrites at most every two seconds. Clients apply a
 * stored value only when its actor matches the current master, and use their own settings offline.
 * HostInfo's pipe-separated text round-trips, and malformed or mismatched text is rejected.
 */
using FairHazards.Logic;
using Photon.Pun;
using Photon.Realtime;
using Xunit;

namespace FairHazards.Tests
{
    public class HostFlagTests : SceneTest
    {
        /// <summary>
        /// Yields null when the key was never written, because TryGetValue leaves the out value at
        /// its default.
        /// </summary>
        private static object RoomValue()
        {
            PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(HostFlag.RoomKey, out var value);
            return value;
        }

        /// <summary>
        /// Only the actor, the margin and the first entry of the last array vary; every other array
        /// entry is fixed.
        /// </summary>
        private static HostInfo Info(int actor, float marginMeters, float lavaSpeed)
        {
            return new HostInfo(actor, 1f, marginMeters, new[] { -1f, -1f, -1f, -1f, -1f, -1f },
                new[] { -1f, -1f, -1f }, new[] { lavaSpeed, 1f, 1f });
        }

        [Fact]
        public void HostWritesItsSettingsWhenItBecomesHostOnTheSwitchAndAtMostEveryTwoSeconds()
        {
            var scene = NewScene();
            PhotonNetwork.MasterClient = new Player(2);
            // While another player is master, nothing is written even after three seconds.
            scene.RunUntil(3f);
            Assert.Null(RoomValue());

            PhotonNetwork.MasterClient = PhotonNetwork.LocalPlayer;
            scene.Step();
            // The write happens on the first step after this client becomes master.
            Assert.Equal(HazardConfig.LocalHostInfo(1).Encode(), RoomValue());

            Set("General", "Enabled", false);
            scene.Step();
            // Disabling writes an empty string rather than removing the key.
            Assert.Equal("", RoomValue());

            Set("General", "Enabled", true);
            Set("Fog", "FogSpeedMultiplier", 2f);
            scene.Step();
            var twice = RoomValue();
            Assert.Equal(HazardConfig.LocalHostInfo(1).Encode(), twice);

            Set("Fog", "FogSpeedMultiplier", 3f);
            // The previous write was 1.5 s ago, so the 3× speed is not yet published; 0.6 s more
            // (2.1 s in all) lets it through.
            scene.RunUntil(scene.Seconds + 1.5f);
            Assert.Equal(twice, RoomValue());
            scene.RunUntil(scene.Seconds + 0.6f);
            Assert.Equal(HazardConfig.LocalHostInfo(1).Encode(), RoomValue());
        }

        [Fact]
        public void ClientUsesTheCurrentHostsValuesOnlyAndItsOwnOffline()
        {
            // The host holds the fog 50 m short of the farthest climber and runs lava twice as fast.
            var scene = NewScene();
            PhotonNetwork.MasterClient = new Player(2);
            PhotonNetwork.CurrentRoom.CustomProperties[HostFlag.RoomKey] = Info(2, 50f, 2f).Encode();
            scene.Lava.started = true;
            scene.RunUntil(50f);
            // 120 + 50 / 1.6 = 151.25; lava covers 100 in 50 s at twice the speed.
            Assert.Equal(120f + 50f / 1.6f, scene.Fog.currentSize, 0.01f);
            Assert.Equal(100f, scene.Lava.timeTraveled, 0.1f);

            // A value a former host left: the game's own fog and speed.
            scene = NewScene();
            PhotonNetwork.MasterClient = new Player(2);
            // Actor 3 is not the master (2), so the value is ignored.
            PhotonNetwork.CurrentRoom.CustomProperties[HostFlag.RoomKey] = Info(3, 50f, 2f).Encode();
            scene.Lava.started = true;
            scene.RunUntil(50f);
            Assert.Equal(150f, scene.Fog.currentSize, 0.1f);
            Assert.Equal(50f, scene.Lava.timeTraveled, 0.1f);

            // Offline, the player's own 10 m.
            scene = NewScene();
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.MasterClient = new Player(2);
            PhotonNetwork.CurrentRoom.CustomProperties[HostFlag.RoomKey] = Info(2, 50f, 2f).Encode();
            scene.RunUntil(55f);
            // 126.25 = 120 + 10 / 1.6, the same formula as above with the local 10 m margin.
            Assert.Equal(126.25f, scene.Fog.currentSize, 0.01f);
        }

        [Fact]
        public void EncodedSettingsDecodeToTheSameForTheirActor()
        {
            var info = new HostInfo(12, 1.5f, 5f, new[] { -1f, 0f, 30f, 30f, 30f, 30f }, new[] { 60f, -1f, 0f }, new[] { 1f, 1f, 2f });
            // Fields are joined by '|' and array entries by ','.
            Assert.Equal("1|12|1.5|5|-1,0,30,30,30,30|60,-1,0|1,1,2", info.Encode());
            Assert.True(HostInfo.TryDecode(info.Encode(), 12, out var back));
            Assert.Equal(info.Encode(), back.Encode());
            // Indexes are zero-based; past an array's end, FogWait gives -1 and RisingSpeed gives
            // 1.
            Assert.Equal(30f, back.FogWait(2));
            Assert.Equal(2f, back.RisingSpeed(2));
            Assert.Equal(-1f, back.FogWait(6));
            Assert.Equal(1f, back.RisingSpeed(3));
        }

        /// <summary>
        /// Each row breaks one part: empty text, a missing field, a leading 2, actor 13, 6 or 51 in
        /// the third or fourth field, five fog values, -2, or NaN.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("1|12|1.5|5|-1,0,30,30,30,30|60,-1,0")]
        [InlineData("2|12|1.5|5|-1,0,30,30,30,30|60,-1,0|1,1,2")]
        [InlineData("1|13|1.5|5|-1,0,30,30,30,30|60,-1,0|1,1,2")]
        [InlineData("1|12|6|5|-1,0,30,30,30,30|60,-1,0|1,1,2")]
        [InlineData("1|12|1.5|51|-1,0,30,30,30,30|60,-1,0|1,1,2")]
        [InlineData("1|12|1.5|5|-1,0,30,30,30|60,-1,0|1,1,2")]
        [InlineData("1|12|1.5|5|-1,0,30,30,30,30|60,-2,0|1,1,2")]
        [InlineData("1|12|1.5|5|-1,0,30,30,30,30|60,-1,0|1,NaN,2")]
        public void DecodeRejectsWhatIsNotACurrentHostsValue(string raw)
        {
            Assert.False(HostInfo.TryDecode(raw, 12, out var info));
            // On failure the out value is null.
            Assert.Null(info);
        }
    }
}
