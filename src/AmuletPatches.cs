/*
 * When DisableGenerosity is on, this changes the result of the amulet statue spawner's
 * GetPropToSpawn so that the prop in slot 3 of its props array is never returned. Prepare skips
 * the whole patch when the target method is missing.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace PeakSeededLoot
{
    // PropSpawner_AmuletStatues.GetPropToSpawn : si l'amulette tiree est Generosity,
    // on lui substitue une autre amulette du meme pool, tiree depuis notre rng seede.
    [HarmonyPatch]
    internal static class AmuletPatches
    {
        private static MethodBase TargetMethod()
        {
            Type t = AccessTools.TypeByName("Peak.PropSpawner_AmuletStatues");
            return t == null ? null : AccessTools.Method(t, "GetPropToSpawn");
        }

        private static bool Prepare() { return TargetMethod() != null; }

        private static void Postfix(object __instance, ref GameObject __result)
        {
            if (!Plugin.DisableGenerosity.Value || __result == null) return;

            GameObject[] props = Traverse.Create(__instance).Field("props").GetValue<GameObject[]>();
            // Slot 3 is the amulet that gets blocked. With fewer than four props or an empty slot,
            // the result is left alone. Matching is done by name, not by reference.
            if (props == null || props.Length < 4 || props[3] == null) return;

            GameObject generosity = props[3];
            if (__result.name != generosity.name) return;

            var others = props.Where(p => p != null && p.name != generosity.name).ToList();
            if (others.Count == 0)
            {
                Plugin.Log.LogWarning("[AMULETS] Aucune amulette alternative disponible !");
                return;
            }

            // The seeded Plugin.Current is set while a spawner call is wrapped, so all players
            // pick the same index; with three alternatives, Next(3) gives 0 to 2. Otherwise
            // Unity's global generator is used.
            int idx = Plugin.Current != null ? Plugin.Current.Next(others.Count) : UnityEngine.Random.Range(0, others.Count);
            __result = others[idx];
            Plugin.Log.LogInfo("[AMULETS] Generosity bloquée ! Remplacée par : " + __result.name);
        }
    }
}
