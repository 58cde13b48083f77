/*
 * Wraps Spawner.TrySpawnItems, GetSpawnSpots and SpawnItems. Each prefix saves Unity's global
 * random state and Plugin.Current. When Enabled is on, it then reseeds both from
 * Plugin.ComputeSeed for that spawner. The matching finalizer puts back what was saved. Harmony
 * carries the saved pair from prefix to finalizer through __state.
 */
using HarmonyLib;
using UnityEngine;

namespace PeakSeededLoot
{
    // Encadre les fonctions de spawn du jeu. On sauvegarde l'etat du RNG global, on le
    // re-seede sur une valeur deterministe derivee du spawner, puis on restaure.
    // Ainsi tous les joueurs obtiennent les memes objets aux memes endroits.
    //
    // Sont patches : TrySpawnItems, GetSpawnSpots et SpawnItems.
    [HarmonyPatch]
    internal static class SpawnerPatches
    {
        private static void Begin(Spawner s, out SavedRandom saved)
        {
            saved = default(SavedRandom);
            // The state is saved even when the mod is disabled, so End always has a valid value to
            // restore.
            saved.Unity = UnityEngine.Random.state;
            saved.Sys = Plugin.Current;
            if (Plugin.Enabled.Value)
            {
                int seed = Plugin.ComputeSeed(s);
                // Double RNG : Unity + System.
                UnityEngine.Random.InitState(seed);
                // Both generators get the same seed: game code draws from Unity's Random, while
                // the amulet patch reads Plugin.Current.
                Plugin.Current = new System.Random(seed);
            }
        }

        private static void End(SavedRandom saved)
        {
            UnityEngine.Random.state = saved.Unity;
            Plugin.Current = saved.Sys;
        }

        [HarmonyPatch(typeof(Spawner), "TrySpawnItems")]
        [HarmonyPrefix]
        private static void TryPre(Spawner __instance, out SavedRandom __state) { Begin(__instance, out __state); }
        /// <summary>
        /// A finalizer runs even when the original throws, so the global random state is restored
        /// after failures too. Each call restores only what its own prefix saved.
        /// </summary>
        [HarmonyPatch(typeof(Spawner), "TrySpawnItems")]
        [HarmonyFinalizer]
        private static void TryFin(SavedRandom __state) { End(__state); }

        [HarmonyPatch(typeof(Spawner), "GetSpawnSpots")]
        [HarmonyPrefix]
        private static void SpotsPre(Spawner __instance, out SavedRandom __state) { Begin(__instance, out __state); }
        [HarmonyPatch(typeof(Spawner), "GetSpawnSpots")]
        [HarmonyFinalizer]
        private static void SpotsFin(SavedRandom __state) { End(__state); }

        [HarmonyPatch(typeof(Spawner), "SpawnItems")]
        [HarmonyPrefix]
        private static void ItemsPre(Spawner __instance, out SavedRandom __state) { Begin(__instance, out __state); }
        [HarmonyPatch(typeof(Spawner), "SpawnItems")]
        [HarmonyFinalizer]
        private static void ItemsFin(SavedRandom __state) { End(__state); }
    }

    internal struct SavedRandom
    {
        public UnityEngine.Random.State Unity;
        public System.Random Sys;
    }
}
