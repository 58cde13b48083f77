/*
 * Jobs J2 to J7: seeded loot, the map seed, the Generosity amulet, backpacks, statue revives and
 * campfires, through the game's own methods; then the rules they rest on.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Peak;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace PeakSeededLoot.Tests
{
    public class SpawnTests
    {
        /// <summary>
        /// Reading Host.Manager runs Host's static initialiser, so the plugin has started before
        /// any game method is called.
        /// </summary>
        public SpawnTests()
        {
            Assert.NotNull(Host.Manager);
        }

        /// <summary>
        /// Each call builds a new spawner with the same name and position, with three picks from
        /// ids 1 to 9 weighted by their id. Equal results across calls therefore come from the
        /// seed, not from the object.
        /// </summary>
        private static string Spawn(string name = "Crate", float x = 1.5f)
        {
            Spawner spawner = Host.Spawner<Spawner>(name, x);
            spawner.spawnCount = 3;
            spawner.lootTable = Enumerable.Range(1, 9).Select(i => new KeyValuePair<ushort, int>((ushort)i, i)).ToList();
            return Host.Items(spawner.TrySpawnItems());
        }

        /// <summary>
        /// Sets the four inputs of the loot seed. Tests where Seed alone should decide pass -1 as
        /// the map seed.
        /// </summary>
        private static void Seeding(bool enabled, bool useMapSeed, int seed, int mapSeed)
        {
            Plugin.Enabled.Value = enabled;
            Plugin.UseMapSeed.Value = useMapSeed;
            Plugin.Seed.Value = seed;
            TerrainRandomiser.Plugin.masterSeed = mapSeed;
        }

        /// <summary>
        /// Builds 30 statues at x 0 to 29, writes the given props into their private props field,
        /// and returns the name of the one prop each statue spawns.
        /// </summary>
        private static string[] Statues(params string[] props)
        {
            return Enumerable.Range(0, 30).Select(i =>
            {
                PropSpawner_AmuletStatues statue = Host.Spawner<PropSpawner_AmuletStatues>("Statue" + i, i);
                Traverse.Create(statue).Field("props").SetValue(props.Select(p => new GameObject(p)).ToArray());
                return statue.TrySpawnItems().Single().gameObject.name;
            }).ToArray();
        }

        [Fact]
        public void SpawnGivesTheSameItemsForTheSameSeedAndOthersForAnother()
        {
            Seeding(true, true, 12345, -1);
            // Unity's generator is put in different states before the two spawns, so equal loot
            // shows that it plays no part while seeding is on.
            UnityEngine.Random.InitState(1);
            string first = Spawn();
            UnityEngine.Random.InitState(2);
            Assert.Equal(first, Spawn());
            Plugin.Seed.Value = 999;
            Assert.NotEqual(first, Spawn());
        }

        [Fact]
        public void MapSeedReplacesSeed()
        {
            Seeding(true, true, 12345, -1);
            string bySeed = Spawn();
            // Seed 999 with map seed 12345 gives the loot of seed 12345, so with UseMapSeed on,
            // the map seed takes Seed's place.
            Seeding(true, true, 999, 12345);
            Assert.Equal(bySeed, Spawn());
            Plugin.UseMapSeed.Value = false;
            Assert.NotEqual(bySeed, Spawn());
        }

        [Fact]
        public void StatueNeverYieldsGenerosityWhileDisabled()
        {
            Seeding(true, true, 12345, -1);
            Plugin.DisableGenerosity.Value = true;
            string log = Host.Run(() => Assert.DoesNotContain("Generosity", Statues("A", "B", "C", "Generosity")));
            Assert.Contains("[AMULETS] Generosity bloquée ! Remplacée par : ", log);
        }

        [Fact]
        public void BackpackSpawnsNothing()
        {
            Plugin.NoBackpacks.Value = true;
            // The mixed-case name is still recognised as a backpack. A spawner named Chest below
            // still yields its one item.
            string log = Host.Run(() => Assert.Empty(new GameObject("Big_backPACK").AddComponent<SingleItemSpawner>().TrySpawnItems()));
            Assert.Contains("[BACKPACK] bloque : Big_backPACK", log);
            Assert.Single(new GameObject("Chest").AddComponent<SingleItemSpawner>().TrySpawnItems());
        }

        [Fact]
        public void StatueReviveIsSkipped()
        {
            Plugin.NoStatueRevive.Value = true;
            var chest = new GameObject("Statue").AddComponent<RespawnChest>();
            Assert.Contains("[STATUE] resurrection bloquee", Host.Run(chest.RespawnAllPlayersHere));
            // playersRevived stays false, which shows that the game's revive body did not run.
            Assert.False(chest.playersRevived);
        }

        /// <summary>
        /// Makes the component a child, so a search under the parent finds it.
        /// </summary>
        private static T Under<T>(GameObject parent, string name) where T : Component, new()
        {
            var child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child.AddComponent<T>();
        }

        [Fact]
        public void CampfireHidesItsLuggageButNotTheStatueAndSpawnsNoLoot()
        {
            Plugin.NoCampfireLuggage.Value = true;
            Plugin.NoCampfireLoot.Value = true;
            var campfire = new GameObject("Campfire");
            Luggage suitcase = Under<Luggage>(campfire, "Suitcase");
            RespawnChest statue = Under<RespawnChest>(campfire, "Statue");
            Assert.Contains("[CAMPFIRE] valise desactivee : Suitcase", Host.Run(() => MapHandler.SpawnCampfireItems(campfire)));
            Assert.False(suitcase.gameObject.activeSelf);
            // Only the Luggage child is hidden; the statue under the same campfire stays active.
            Assert.True(statue.gameObject.activeSelf);
            // Passing true also counts inactive children, so no item can hide under the disabled
            // suitcase.
            Assert.Empty(campfire.GetComponentsInChildren<PhotonView>(true));
        }

        [Fact]
        public void EachFlagOffLetsTheGameRun()
        {
            Seeding(true, true, 12345, -1);
            Plugin.DisableGenerosity.Value = false;
            Assert.Contains("Generosity", Statues("A", "B", "C", "Generosity"));

            // With Enabled off, Unity's state decides the picks, so two different states give
            // different loot.
            Seeding(false, true, 12345, -1);
            UnityEngine.Random.InitState(1);
            string first = Spawn();
            UnityEngine.Random.InitState(2);
            Assert.NotEqual(first, Spawn());

            Plugin.NoBackpacks.Value = false;
            Assert.Single(new GameObject("Backpack").AddComponent<SingleItemSpawner>().TrySpawnItems());

            Plugin.NoStatueRevive.Value = false;
            var chest = new GameObject("Statue").AddComponent<RespawnChest>();
            chest.RespawnAllPlayersHere();
            Assert.True(chest.playersRevived);

            Plugin.NoCampfireLuggage.Value = false;
            Plugin.NoCampfireLoot.Value = false;
            var campfire = new GameObject("Campfire");
            Luggage suitcase = Under<Luggage>(campfire, "Suitcase");
            MapHandler.SpawnCampfireItems(campfire);
            Assert.True(suitcase.gameObject.activeSelf);
            // With campfire loot allowed, exactly one PhotonView item appears under the campfire.
            Assert.Single(campfire.GetComponentsInChildren<PhotonView>(true));
        }

        [Fact]
        public void SeedComesFromSeedPositionAndNameOrAMapSeedOfZeroOrMore()
        {
            var spawner = new GameObject("").AddComponent<Spawner>();
            spawner.transform.position = new Vector3(1.234f, 0, 0);
            Seeding(true, true, 12345, -1);
            Assert.Equal(383587955, Plugin.ComputeSeed(spawner));
            spawner.gameObject.name = "A";
            // A one-letter name folds in as previous × 31 + char code, wrapping on overflow:
            // 383587955 × 31 + 65 = -993675218.
            Assert.Equal(unchecked(383587955 * 31 + 'A'), Plugin.ComputeSeed(spawner));

            Seeding(true, true, 0, -1);
            int byZero = Plugin.ComputeSeed(spawner);
            Seeding(true, true, 12345, 0);
            // A map seed of 0 already replaces Seed, so it gives the same result as Seed 0 with no
            // map seed.
            Assert.Equal(byZero, Plugin.ComputeSeed(spawner));
        }

        [Fact]
        public void SpawnerCallsLeaveTheGameRandomStateAsItWas()
        {
            // The check runs with seeding both on and off.
            foreach (bool enabled in new[] { true, false })
            {
                Seeding(enabled, true, 12345, -1);
                UnityEngine.Random.State before = UnityEngine.Random.state;
                Spawn();
                // Unity's random state is restored after the spawn, and the plugin's Current
                // generator is cleared again.
                Assert.Equal(before, UnityEngine.Random.state);
                Assert.Null(Plugin.Current);
            }
        }

        [Fact]
        public void WeightedPicksUseTheSeededGeneratorAndSkipZeroWeights()
        {
            // Weights 1, 0, 1 for keys 0, 1, 2; key 1 must never be chosen.
            var entries = new[] { 1, 0, 1 }.Select((w, i) => new KeyValuePair<ushort, int>((ushort)i, w)).ToList();
            for (int seed = 0; seed < 20; seed++)
            {
                // Current is set directly, and the same System.Random seed is paired with two
                // different Unity states. Equal picks show that only Current decides.
                Plugin.Current = new System.Random(seed);
                UnityEngine.Random.InitState(seed);
                ushort first = entries.RandomSelection(e => e.Value).Key;
                Plugin.Current = new System.Random(seed);
                UnityEngine.Random.InitState(seed + 100);
                Assert.Equal(first, entries.RandomSelection(e => e.Value).Key);
                Assert.NotEqual(1, first);
            }
            Plugin.Current = null;
        }

        [Fact]
        public void StatueWithFewerThanFourPropsIsLeftAlone()
        {
            Seeding(true, true, 12345, -1);
            Plugin.DisableGenerosity.Value = true;
            // With only three props, Generosity is kept even though DisableGenerosity is on.
            Assert.Contains("Generosity", Statues("A", "B", "Generosity"));
        }
    }
}
