/*
 * Checks the master switch and how failures are kept apart. With the mod off, the game keeps its
 * own timing and nothing is drawn. A part that throws is logged once while the other parts keep
 * working. The file ends with ConfigRange.Clamp.
 */
using System.Text.RegularExpressions;
using FairHazards.Logic;
using Photon.Pun;
using Xunit;

namespace FairHazards.Tests
{
    public class SwitchTests : SceneTest
    {
        [Fact]
        public void SwitchedOffTheGameRunsItsOwnHazardsWithNoOverlayAndAnEmptyRoomValue()
        {
            Set("General", "Enabled", false);
            Set("Lava", "SpeedMultiplier", 2f);
            var scene = NewScene();
            var output = Host.Capture(() => scene.RunUntil(55f));
            // The game's own 20 s wait, 5 s sync and no hold; its lava waits 10 s at its own speed.
            Assert.Equal(75f, scene.Fog.currentSize, 0.2f);
            Assert.Equal(10, Regex.Matches(output, "RPC RPCA_SyncFog").Count);
            // The lava travels for 45 s after its 10 s wait at speed one, so the 2× multiplier is
            // ignored.
            Assert.Equal(45f, scene.Lava.timeTraveled, 0.1f);
            Assert.Equal(3, Regex.Matches(output, "RPC RPCA_SyncRising").Count);
            Assert.DoesNotContain("GUI.", output);
            // The room flag is still written, as an empty string.
            Assert.Equal("", PhotonNetwork.CurrentRoom.CustomProperties[HostFlag.RoomKey]);
        }

        [Fact]
        public void FailingPartIsLoggedOnceAndTheOthersGoOn()
        {
            var scene = NewScene();
            // A room and no local player.
            PhotonNetwork.OfflineMode = true;
            // Going offline with no local player makes the host flag throw.
            PhotonNetwork.LocalPlayer = null;
            var output = Host.Capture(() => scene.RunUntil(55f));
            // The failure is logged once over 55 s, not every frame, and the part is listed as
            // failed.
            Assert.Single(Regex.Matches(output, "host flag threw; the game's own values were kept"));
            Assert.Contains("host flag", Plugin.FailedParts);
            Assert.False(PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(HostFlag.RoomKey));
            // The fog still holds at 126.25, the farthest climber plus the margin.
            Assert.Equal(126.25f, scene.Fog.currentSize, 0.01f);
            Assert.Contains("RGBA(1, 0.65, 0.2, 1) FairHazards: some parts are off", output);
        }

        [Fact]
        public void ClampKeepsValuesInRangeAndNotANumberTakesTheMinimum()
        {
            // A value in range is kept; one above takes the maximum, and one below or NaN takes
            // the minimum, each reporting a change.
            Assert.Equal(2f, ConfigRange.Clamp(2f, 0.1f, 5f, out var changed));
            Assert.False(changed);
            Assert.Equal(5f, ConfigRange.Clamp(7f, 0.1f, 5f, out changed));
            Assert.True(changed);
            Assert.Equal(0.1f, ConfigRange.Clamp(0f, 0.1f, 5f, out changed));
            Assert.True(changed);
            Assert.Equal(0.1f, ConfigRange.Clamp(float.NaN, 0.1f, 5f, out changed));
            Assert.True(changed);
        }
    }
}
