/*
 * Checks that loading the plugin logs its version with no failed parts, binds the config with the
 * mod switched on, and installs its patches.
 */
using System.Linq;
using HarmonyLib;
using Xunit;

namespace FairHazards.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadBindsConfigAndAppliesEveryPart()
        {
            Assert.Contains("[Info   :FairHazards] FairHazards 1.1.0 loaded. Parts off: none", Host.LoadOutput);
            Assert.True(HazardConfig.Enabled.Value);
            // Counts the distinct patch classes that this plugin's Harmony id owns among prefixes,
            // postfixes and finalizers; transpilers are not counted.
            var patches = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
                .SelectMany(info => info.Prefixes.Concat(info.Postfixes).Concat(info.Finalizers))
                .Where(patch => patch.owner == Plugin.Guid)
                .Select(patch => patch.PatchMethod.DeclaringType).Distinct();
            Assert.Equal(7, patches.Count());
        }
    }
}
