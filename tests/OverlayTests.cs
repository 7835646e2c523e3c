/*
 * Drives a scene, captures as text what the plugin's OnGUI draws, and matches colours, rectangles
 * and wording. The last tests call the formatting helpers HudMath and HudText directly with worked
 * inputs. Each capture covers one OnGUI call, so a test runs the scene forward before drawing
 * again.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using FairHazards.Example;
using FairHazards.Logic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

namespace FairHazards.Tests
{
    public class OverlayTests : SceneTest
    {
        /// <summary>
        /// Start of the backing box at the default 12-pixel offset; finding it means the overlay is
        /// showing.
        /// </summary>
        private const string Backing = "GUI.DrawTexture (12, 12, ";
        private const string White = "RGBA(1, 1, 1, 1) ";
        private const string Orange = "RGBA(1, 0.65, 0.2, 1) ";

        private static string Draw(Scene scene)
        {
            // Sends OnGUI once and returns what the host logged during that call, so an empty
            // string means nothing was drawn.
            return Host.Capture(() => scene.Plugin.SendMessage("OnGUI"));
        }

        [Fact]
        public void OverlayDrawsTheFogRisingAndCampfireLines()
        {
            Set("FogTimeStart", "Caldera", 20f);
            Set("Lava", "WaitSeconds", 5f);
            var scene = NewScene();
            // At 2.5 s the 20 s fog start has 17.5 s left, shown rounded up as 00:18, and the 5 s
            // lava wait has 2.5 s left, shown as 00:03.
            scene.RunUntil(2.5f);
            var screen = Draw(scene);
            // A translucent black backing, and each line appears both in opaque black and in
            // white.
            Assert.Contains("RGBA(0, 0, 0, 0.45)", screen);
            Assert.Contains("RGBA(0, 0, 0, 1) Fog edge 304 m", screen);
            Assert.Contains(White + "Fog edge 304 m", screen);
            Assert.Contains(White + "Fog: starts in 00:18", screen);
            Assert.Contains(White + "Lava 160 m below, starts in 00:03", screen);
            Assert.Contains(White + "Campfire: 00:58 left", screen);

            scene.RunUntil(42f);
            screen = Draw(scene);
            Assert.Matches("Fog: moving, stops in 2\\d m", screen);
            Assert.Matches("Lava \\d+ m below, reaches you in 00:", screen);
            // By 42 s the campfire line has turned orange and shows under twenty seconds.
            Assert.Contains(Orange + "Campfire: 00:1", screen);

            // The local player comes back inside the fog, which holds for them; the fire is out.
            scene.RunUntil(61f);
            Character.localCharacter = scene.Returning;
            scene.RunUntil(61.5f);
            screen = Draw(scene);
            Assert.Contains("RGBA(1, 0.3, 0.25, 1) In the fog, safety in 118 m", screen);
            Assert.Contains(White + "Fog: holding for the last climber", screen);
            Assert.Contains(Orange + "Campfire: burned out", screen);

            // A client without the host's values sees the game's own fog and when it reaches them.
            scene = NewScene();
            // Making player 2 the master turns the local player into a client.
            PhotonNetwork.MasterClient = new Player(2);
            scene.RunUntil(40f);
            Assert.Matches("Fog: reaches you in \\d\\d:\\d\\d", Draw(scene));
        }

        [Fact]
        public void ToggleKeyHidesAndShowsTheOverlay()
        {
            var scene = NewScene();
            scene.RunUntil(1f);
            Input.Press(KeyCode.F8);
            scene.RunUntil(1.2f);
            // One press of F8 leaves the draw empty; the second press brings the backing box back.
            Assert.Equal("", Draw(scene));
            Input.Press(KeyCode.F8);
            scene.RunUntil(1.4f);
            Assert.Contains(Backing, Draw(scene));
        }

        [Fact]
        public void OverlayFollowsItsCornerScaleAndLanguage()
        {
            Set("Hud", "HudAnchor", HudCorner.BottomRight);
            Set("Hud", "HudScale", 2f);
            var scene = NewScene();
            LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.Japanese;
            scene.RunUntil(1f);
            var screen = Draw(scene);
            // Twice the size, 24 pixels from the bottom right corner.
            var box = Regex.Match(screen, @"GUI.DrawTexture \(([\d.]+), ([\d.]+), ([\d.]+), ([\d.]+)\)").Groups;
            // The right edge, x plus width, lands at 1896: 24 pixels in from a 1920-wide screen,
            // the default 12-pixel offset doubled by HudScale 2.
            Assert.Equal(1896f, float.Parse(box[1].Value, CultureInfo.InvariantCulture) + float.Parse(box[3].Value, CultureInfo.InvariantCulture), 2);
            // The bottom edge lands at 1056, likewise 24 pixels above a 1080-high screen.
            Assert.Equal(1056f, float.Parse(box[2].Value, CultureInfo.InvariantCulture) + float.Parse(box[4].Value, CultureInfo.InvariantCulture), 2);
            // The line's text comes from the Japanese table, which LocalizedText.CURRENT_LANGUAGE
            // selects.
            Assert.Contains(", 40) RGBA(1, 1, 1, 1) 霧の縁まで 304 m", screen);
        }

        [Fact]
        public void NothingIsDrawnWithoutALocalCharacterBehindAWindowPausedOrSwitchedOff()
        {
            var scene = NewScene();
            Character.localCharacter = null;
            scene.RunUntil(0.5f);
            Assert.Equal("", Draw(scene));

            scene = NewScene();
            GUIManager.instance.windowBlockingInput = true;
            scene.RunUntil(0.5f);
            Assert.Equal("", Draw(scene));

            scene = NewScene();
            GUIManager.InPauseMenu = true;
            scene.RunUntil(0.5f);
            Assert.Equal("", Draw(scene));

            scene = NewScene();
            Set("General", "Enabled", false);
            scene.RunUntil(0.5f);
            Assert.Equal("", Draw(scene));
        }

        [Fact]
        public void ClockRoundsUpAndStaysWithinRange()
        {
            // Seconds round up, so 0.1 shows 00:01 and 61.2 shows 01:02; negative values and NaN
            // show 00:00, and infinity is capped at 99:59.
            Assert.Equal("00:01", HudMath.Clock(0.1f));
            Assert.Equal("01:02", HudMath.Clock(61.2f));
            Assert.Equal("00:00", HudMath.Clock(-3f));
            Assert.Equal("00:00", HudMath.Clock(float.NaN));
            Assert.Equal("99:59", HudMath.Clock(float.PositiveInfinity));
        }

        [Fact]
        public void LevelIsDangerInsideAndWarnWhenCloseOrSoon()
        {
            // A negative first value is Danger. A first value at or below the third, or a second
            // at or below the fourth, is Warn. Nulls count toward neither.
            Assert.Equal(HudLevel.Danger, HudMath.Level(-1f, 1f, 10f, 20f));
            Assert.Equal(HudLevel.Warn, HudMath.Level(10f, null, 10f, 20f));
            Assert.Equal(HudLevel.Warn, HudMath.Level(50f, 20f, 10f, 20f));
            Assert.Equal(HudLevel.Normal, HudMath.Level(50f, 30f, 10f, 20f));
            Assert.Equal(HudLevel.Normal, HudMath.Level(null, null, 10f, 20f));
        }

        [Fact]
        public void EdgeAndReachFollowSizeDistanceAndSpeed()
        {
            // A 5-unit gap gives 8 m, the same 1.6 m per unit as 10 m for 6.25 units; the sign
            // tells which side the player is on.
            Assert.Equal(8f, HudMath.EdgeMeters(40f, 35f), 4);
            Assert.Equal(-8f, HudMath.EdgeMeters(35f, 40f), 4);
            // Distance over speed, so 20 / 5 = 4; a negative distance or a zero speed gives null.
            Assert.Equal(0f, HudMath.SecondsToReach(0f, 5f));
            Assert.Equal(4f, HudMath.SecondsToReach(20f, 5f));
            Assert.Null(HudMath.SecondsToReach(-1f, 5f));
            Assert.Null(HudMath.SecondsToReach(20f, 0f));
        }

        [Fact]
        public void RisingLineNamesTheKindRoundsAndTellsInside()
        {
            var text = HudText.English;
            // Metres round half up, 2.5 to 3 and 2.4 to 2; a negative distance reads as being
            // inside; an unknown kind index falls back to "Rising".
            Assert.Equal("Lava 3 m below, off", text.Rising(0, 2.5f, text.RisingNever));
            Assert.Equal("Gloom 2 m below", text.Rising(1, 2.4f, null));
            Assert.Equal("In the spirits", text.Rising(2, -1f, null));
            Assert.Equal("Rising 0 m below, starts in 00:05", text.Rising(7, 0f, text.RisingStartsIn("00:05")));
            // Pick(true) returns the Japanese table.
            Assert.Equal("溶岩まで 3 m・起きない", HudText.Pick(true).Rising(0, 2.5f, HudText.Japanese.RisingNever));
        }
    }
}
