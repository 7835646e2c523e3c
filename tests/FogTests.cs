using System;
using System.Text.RegularExpressions;
using FairHazards.Logic;
using Xunit;

namespace FairHazards.Tests
{
    public class FogTests : SceneTest
    {
        [Fact]
        public void FogShrinksAtItsSpeedAndHoldsShortOfTheFarthestLivingClimber()
        {
            Set("Fog", "FogSpeedMultiplier", 2f);
            var scene = NewScene(60f, 120f, 150f);
            scene.Climbers[2].data.dead = true;
            scene.RunUntil(35f);
            Assert.Equal(200f, scene.Fog.currentSize, 0.2f);
            scene.RunUntil(45f);
            Assert.Equal(126.25f, scene.Fog.currentSize, 0.01f);
            Assert.True(scene.Fog.isMoving);

            // With no living climber there is no floor: it arrives and stops.
            foreach (var climber in scene.Climbers) climber.data.dead = true;
            scene.RunUntil(58f);
            Assert.True(scene.Fog.hasArrived);
            Assert.False(scene.Fog.isMoving);
        }

        [Fact]
        public void FogSetsOffAfterItsTimeStartAndNotByTimeWhenOff()
        {
            Set("FogTimeStart", "Caldera", 10f);
            var scene = NewScene();
            scene.RunUntil(9.9f);
            Assert.False(scene.Fog.isMoving);
            scene.RunUntil(10.1f);
            Assert.True(scene.Fog.isMoving);

            // -1: not even after the game's own 20 s.
            Set("FogTimeStart", "Caldera", -1f);
            scene = NewScene();
            scene.RunUntil(29f);
            Assert.False(scene.Fog.isMoving);
        }

        [Fact]
        public void FogSyncGoesOutEveryFogSyncSeconds()
        {
            Set("Fog", "FogSyncSeconds", 2f);
            var scene = NewScene();
            var output = Host.Capture(() => scene.RunUntil(21f));
            Assert.Equal(10, Regex.Matches(output, "RPC RPCA_SyncFog").Count);
        }

        [Fact]
        public void ReturningPlayerInsideTheMovingFogIsClearedForOnce()
        {
            var scene = NewScene();
            scene.RunUntil(61.9f);
            Assert.Equal(126.25f, scene.Fog.currentSize, 0.01f);
            var output = Host.Capture(() => scene.RunUntil(70f));
            // 200 plus the 6.25 margin; then held there, for the returning player is the farthest.
            Assert.Equal(206.25f, scene.Fog.currentSize, 0.01f);
            Assert.Contains("RPC RPCA_SyncFog to Others: 206.25, True" + Environment.NewLine +
                "[Info   :FairHazards] FairHazards: the fog was pulled back", output);
            Assert.Single(Regex.Matches(output, "pulled back"));
        }

        [Fact]
        public void NoClearForPlayersAlreadyThereForTheDeadOrWhenSwitchedOff()
        {
            Set("Fog", "ClearForReturningPlayers", false);
            var scene = NewScene();
            scene.RunUntil(64f);
            Assert.Equal(126.25f, scene.Fog.currentSize, 0.01f);

            // Switched on while the returning player is already there.
            scene = NewScene();
            scene.RunUntil(61f);
            Set("Fog", "ClearForReturningPlayers", true);
            scene.RunUntil(64f);
            Assert.Equal(126.25f, scene.Fog.currentSize, 0.01f);

            // Died before the two seconds passed.
            scene = NewScene();
            scene.RunUntil(61f);
            scene.Returning.data.dead = true;
            scene.RunUntil(64f);
            Assert.Equal(126.25f, scene.Fog.currentSize, 0.01f);
        }

        [Fact]
        public void FloorIsTheFarthestValidDistancePlusTheMargin()
        {
            Assert.Null(FogMath.Floor(new float[0], 5f));
            Assert.Null(FogMath.Floor(new[] { float.NaN, float.PositiveInfinity }, 5f));
            Assert.Equal(55f, FogMath.Floor(new[] { 20f, float.NaN, 50f, 30f }, 5f));
        }

        [Fact]
        public void HoldStopsAStepAtTheFloorAboveArrival()
        {
            Assert.Equal(50f, FogMath.Hold(60f, 50f, null));
            Assert.Equal(25f, FogMath.Hold(40f, 25f, 30f));
            Assert.Equal(56f, FogMath.Hold(60f, 56f, 55f));
            Assert.Equal(55f, FogMath.Hold(60f, 50f, 55f));
            Assert.Equal(52f, FogMath.Hold(52f, 50f, 55f));
        }

        [Fact]
        public void ScaleShrinkScalesTheStep()
        {
            Assert.Equal(95f, FogMath.ScaleShrink(100f, 90f, 0.5f));
            Assert.Equal(80f, FogMath.ScaleShrink(100f, 90f, 2f));
        }

        [Fact]
        public void TimeStartNeedsAWaitAKnownAscentAFogPastTheFirstAndMoreWaited()
        {
            Assert.True(FogMath.TimeStart(0, 3, 10.5f, 10f));
            Assert.False(FogMath.TimeStart(0, 3, 10f, 10f));
            Assert.False(FogMath.TimeStart(0, 3, 100f, -1f));
            Assert.False(FogMath.TimeStart(-1, 3, 100f, 10f));
            Assert.False(FogMath.TimeStart(0, 0, 100f, 10f));
        }

        [Fact]
        public void IntervalPassesOnlyPastTheInterval()
        {
            Assert.True(FogMath.IntervalPassed(14.9f, 0.2f, 15f));
            Assert.False(FogMath.IntervalPassed(14.5f, 0.5f, 15f));
        }

        [Fact]
        public void ClearSizeGrowsPastThePlayerUpToTheStartSize()
        {
            Assert.Equal(55f, FogMath.ClearSize(40f, 50f, 5f, 200f));
            Assert.Equal(52f, FogMath.ClearSize(40f, 50f, 5f, 52f));
            Assert.Null(FogMath.ClearSize(40f, 50f, 5f, 40f));
            Assert.Null(FogMath.ClearSize(40f, 40f, 5f, 200f));
            Assert.Null(FogMath.ClearSize(40f, float.NaN, 5f, 200f));
        }
    }
}
