/*
 * Optionally stops SingleItemSpawner objects whose GameObject name contains "Backpack" (any case)
 * from spawning. Apply finds the spawner type and its TrySpawnItems by name at runtime and
 * attaches Prefix to them. If either cannot be found, or patching throws, Apply only logs a
 * warning and spawning is left untouched.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace PeakSeededLoot
{
    // On saute l'instanciation des SingleItemSpawner dont le nom contient "Backpack".
    // Les autres SingleItemSpawner traversent normalement.
    internal static class BackpackPatch
    {
        internal static void Apply(Harmony harmony)
        {
            try
            {
                Type t = AccessTools.TypeByName("SingleItemSpawner");
                MethodInfo m = t == null ? null : AccessTools.Method(t, "TrySpawnItems");
                if (m == null)
                {
                    Plugin.Log.LogWarning("SingleItemSpawner.TrySpawnItems introuvable");
                    return;
                }
                harmony.Patch(m, prefix: new HarmonyMethod(typeof(BackpackPatch).GetMethod(
                    nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static)));
                Plugin.Log.LogInfo("SingleItemSpawner patche");
            }
            catch (Exception e) { Plugin.Log.LogWarning("Patch sacs a dos echoue : " + e.Message); }
        }

        /// <summary>
        /// Returning false skips the original method. __result is set to an empty list so that
        /// callers get no spawned views rather than null. When NoBackpacks is off, when the
        /// instance is not a Component, or when the name does not match, the original runs.
        /// </summary>
        private static bool Prefix(object __instance, ref List<PhotonView> __result)
        {
            if (!Plugin.NoBackpacks.Value) return true;
            Component c = __instance as Component;
            if (c == null || c.gameObject.name.IndexOf("Backpack", StringComparison.OrdinalIgnoreCase) < 0)
                return true;
            __result = new List<PhotonView>();
            Plugin.Log.LogInfo("[BACKPACK] bloque : " + c.gameObject.name);
            return false;
        }
    }
}
