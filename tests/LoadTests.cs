/*
 * Job J1: the plugin loads, binds its ten config entries and installs every patch.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Xunit;

namespace PeakSeededLoot.Tests
{
    public class LoadTests
    {
        [Fact]
        public void StartWritesTheConfigAndPatchesEveryTarget()
        {
            // Only lines holding " = " are counted, so the config file's comment and section lines
            // are skipped. Host deleted the file before starting the plugin, so these ten entries
            // are the freshly written defaults.
            string[] entries = File.ReadAllLines(Host.ConfigPath).Where(l => l.Contains(" = ")).ToArray();
            Assert.Equal(10, entries.Length);
            Assert.Contains("MenuKey = F9", entries);

            // StartLog holds only what was printed while Host started the plugin, so later tests
            // cannot add to it.
            Assert.Contains("RandomSelection patchee (2 variantes)", Host.StartLog);
            Assert.DoesNotContain("Warning", Host.StartLog);

            // RandomSelection is generic, so each closed form that the game calls is built with
            // MakeGenericMethod below and checked as its own target.
            MethodInfo randomSelection = typeof(CollectionExtensions).GetMethod("RandomSelection");
            MethodBase[] targets =
            {
                AccessTools.Method(typeof(Spawner), "TrySpawnItems"),
                AccessTools.Method(typeof(Spawner), "GetSpawnSpots"),
                AccessTools.Method(typeof(Spawner), "SpawnItems"),
                AccessTools.Method(typeof(Peak.PropSpawner_AmuletStatues), "GetPropToSpawn"),
                AccessTools.Method(typeof(SingleItemSpawner), "TrySpawnItems"),
                AccessTools.Method(typeof(MapHandler), "SpawnCampfireItems"),
                AccessTools.Method(typeof(RespawnChest), "RespawnAllPlayersHere"),
                randomSelection.MakeGenericMethod(typeof(System.Collections.Generic.KeyValuePair<ushort, int>)),
                randomSelection.MakeGenericMethod(typeof(Spawner.WeightedSpawnPointEntry))
            };
            // Each target must list the plugin's Harmony id among its patch owners.
            foreach (MethodBase target in targets)
                Assert.Contains("Lanmenia.peakseededloot", Harmony.GetPatchInfo(target).Owners);
        }
    }
}
