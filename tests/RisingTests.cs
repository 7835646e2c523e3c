/*
 * Runs the lava in a scene under the mod to check its wait, sync interval, speed and end. It then
 * checks RisingMath and ConfigRange.Wait directly with worked inputs. A negative wait means the
 * hazard is off.
 */
using System.Text.RegularExpressions;
using FairHazards.Logic;
using Photon.Pun;
using Photon.Realtime;
using Xunit;

namespace FairHazards.Tests
{
    public class RisingTests : SceneTest
    {
        [Fact]
        public void HazardThatIsOffNeverBeginsItsWait()
        {
            var scene = NewScene();
            scene.RunUntil(20f);
            // With no WaitSeconds set the hazard is off, so even its wait counter stays at zero.
            Assert.Equal(0f, scene.Lava.secondsWaitedToStart);
            Assert.False(scene.Lava.started);
        }

        [Fact]
        public void HostWaitsItsOwnSecondsAndKeepsTheGamesValueAClientKeepsTheGamesWait()
        {
            Set("Lava", "WaitSeconds", 3f);
            var scene = NewScene();
            scene.RunUntil(2.9f);
            Assert.False(scene.Lava.started);
            scene.RunUntil(3.1f);
            Assert.True(scene.Lava.started);
            // The host starts the lava at its own 3 s but leaves the game's initialWaitTime of 10
            // unchanged.
            Assert.Equal(10f, scene.Lava.initialWaitTime);

            scene = NewScene();
            // As a client, the game's 10 s wait applies.
            PhotonNetwork.MasterClient = new Player(2);
            scene.RunUntil(9.9f);
            Assert.False(scene.Lava.started);
            scene.RunUntil(10.1f);
            Assert.True(scene.Lava.started);
        }

        [Fact]
        public void HostSyncsEverySyncSeconds()
        {
            Set("Lava", "SyncSeconds", 2f);
            var scene = NewScene();
            var output = Host.Capture(() => scene.RunUntil(21f));
            // A sync every 2 s over 21 s gives ten of them.
            Assert.Equal(10, Regex.Matches(output, "RPC RPCA_SyncRising").Count);
        }

        [Fact]
        public void StartedHazardTravelsAtTheSpeedMultiplierUntilItsEnd()
        {
            Set("Lava", "WaitSeconds", 10f);
            Set("Lava", "SpeedMultiplier", 2f);
            var scene = NewScene();
            scene.RunUntil(9.9f);
            Assert.Equal(0f, scene.Lava.timeTraveled);
            scene.RunUntil(20f);
            // Ten seconds after the 10 s start, at double speed, gives 20 s of travel.
            Assert.Equal(20f, scene.Lava.timeTraveled, 0.1f);
            scene.RunUntil(80f);
            Assert.True(scene.Lava.ended);
            // Travel stops at 120, which it reaches 60 s after the start, so the lava has ended by
            // 80 s.
            Assert.Equal(120f, scene.Lava.timeTraveled, 0.1f);
        }

        [Fact]
        public void ExtraTravelScalesTheFrameAndNeverGoesBelowZero()
        {
            // The frame delta times the multiplier minus one is added: 10 + 0.02 × 1 = 10.02 and
            // 10 − 0.01 = 9.99; 0.005 − 0.01 is below zero and held at 0.
            Assert.Equal(10.02f, RisingMath.ExtraTravel(10f, 0.02f, 2f), 4);
            Assert.Equal(9.99f, RisingMath.ExtraTravel(10f, 0.02f, 0.5f), 4);
            Assert.Equal(0f, RisingMath.ExtraTravel(0.005f, 0.02f, 0.5f));
        }

        [Fact]
        public void SecondsToReachFollowsTheSpeedAndNeedsThePlayerAboveTheSurfaceBelowTheTop()
        {
            // Null when the first value is at the surface or above the top of 300, when the fifth
            // value is zero, or when the third has reached the top.
            Assert.Equal(30f, RisingMath.SecondsToReach(30f, 0f, 0f, 300f, 600f, 2f));
            Assert.Null(RisingMath.SecondsToReach(0f, 0f, 0f, 300f, 600f, 2f));
            Assert.Null(RisingMath.SecondsToReach(301f, 0f, 0f, 300f, 600f, 2f));
            Assert.Null(RisingMath.SecondsToReach(30f, 0f, 0f, 300f, 0f, 2f));
            Assert.Null(RisingMath.SecondsToReach(30f, 0f, 300f, 300f, 600f, 2f));
        }

        [Fact]
        public void WaitIsOffWhenNegativeAndCappedAtAnHour()
        {
            // Negative values and NaN become −1, meaning off, and report a change; −1 and 0 stay
            // as they are; 4000 is capped at 3600.
            Assert.Equal(-1f, ConfigRange.Wait(-5f, out var changed));
            Assert.True(changed);
            Assert.Equal(-1f, ConfigRange.Wait(float.NaN, out changed));
            Assert.True(changed);
            Assert.Equal(-1f, ConfigRange.Wait(-1f, out changed));
            Assert.False(changed);
            Assert.Equal(3600f, ConfigRange.Wait(4000f, out changed));
            Assert.True(changed);
            Assert.Equal(0f, ConfigRange.Wait(0f, out changed));
            Assert.False(changed);
        }
    }
}
