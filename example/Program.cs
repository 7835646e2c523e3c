// The start: loads the plug-in as BepInEx does and plays a short scene of the game.
// Arguments: the climbers' distances from the fog's centre in game units (60 and 120 by default).
using System.Globalization;
using System.Linq;
using FairHazards.Example;

var distances = args.Length > 0
    ? args.Select(a => float.Parse(a, CultureInfo.InvariantCulture)).ToArray()
    : new[] { 60f, 120f };
new Scene(Scene.Load(), distances).RunUntil(Scene.EndSeconds);
