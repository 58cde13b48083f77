/*
 * Stand-in for the game's own code (Assembly-CSharp), which cannot run here: the spawners,
 * statues, campfires and run settings that the plugin patches or drives, each doing the plainest
 * work that lets a patch's effect be seen. The game prints what it does with a [JEU] prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public static class CollectionExtensions
{
    /// <summary>
    /// A weighted pick drawn from the engine's global generator; default(T) when every weight is 0.
    /// </summary>
    public static T RandomSelection<T>(this IEnumerable<T> items, Func<T, int> weight)
    {
        List<T> list = items.ToList();
        int roll = UnityEngine.Random.Range(0, list.Sum(weight));
        foreach (T item in list)
        {
            roll -= weight(item);
            if (roll < 0)
                return item;
        }
        return default(T);
    }

    /// <summary>
    /// Creates a networked item under the given object, at its position.
    /// </summary>
    internal static PhotonView SpawnItem(string name, Transform under)
    {
        var item = new GameObject(name);
        item.transform.position = under.position;
        item.transform.parent = under;
        return item.AddComponent<PhotonView>();
    }
}

/// <summary>
/// Spawns spawnCount items, each at a spot picked from the weighted spawn points, and each picked
/// from the loot table of item ids and weights.
/// </summary>
public class Spawner : MonoBehaviour
{
    public class WeightedSpawnPointEntry
    {
        public Transform point;
        public int weight;
    }

    public List<WeightedSpawnPointEntry> spawnPoints = new List<WeightedSpawnPointEntry>();
    public List<KeyValuePair<ushort, int>> lootTable = new List<KeyValuePair<ushort, int>>();
    public int spawnCount = 1;

    public List<PhotonView> TrySpawnItems()
    {
        return SpawnItems(GetSpawnSpots());
    }

    public List<Transform> GetSpawnSpots()
    {
        var spots = new List<Transform>();
        for (int i = 0; i < spawnCount; i++)
            spots.Add(spawnPoints.RandomSelection(e => e.weight).point);
        return spots;
    }

    public List<PhotonView> SpawnItems(List<Transform> spots)
    {
        return spots.Select(spot => CollectionExtensions.SpawnItem(ItemToSpawn(), spot)).ToList();
    }

    protected virtual string ItemToSpawn()
    {
        return "Item " + lootTable.RandomSelection(kv => kv.Value).Key;
    }
}

namespace Peak
{
    /// <summary>
    /// An amulet statue: its item is one of its props, picked with the engine's generator.
    /// </summary>
    public class PropSpawner_AmuletStatues : Spawner
    {
        private GameObject[] props = new GameObject[0];

        public GameObject GetPropToSpawn()
        {
            return props[UnityEngine.Random.Range(0, props.Length)];
        }

        protected override string ItemToSpawn()
        {
            return GetPropToSpawn().name;
        }
    }
}

/// <summary>
/// Spawns its one item.
/// </summary>
public class SingleItemSpawner : MonoBehaviour
{
    public List<PhotonView> TrySpawnItems()
    {
        return new List<PhotonView> { CollectionExtensions.SpawnItem(gameObject.name + " item", transform) };
    }
}

public class Luggage : MonoBehaviour
{
}

/// <summary>
/// The respawn statue; playersRevived shows that it revived the players.
/// </summary>
public class RespawnChest : Luggage
{
    public bool playersRevived;

    public void RespawnAllPlayersHere()
    {
        playersRevived = true;
    }
}

public class MapHandler
{
    /// <summary>
    /// Spawns the campfire's loot under it.
    /// </summary>
    public static void SpawnCampfireItems(GameObject campfireRoot)
    {
        CollectionExtensions.SpawnItem("Loot", campfireRoot.transform);
    }
}

/// <summary>
/// The game's run settings: every setting at its default of 1 until set, item values, and the
/// banned list made from the items set to 0. Saving and pushing print what they carry.
/// </summary>
public static class RunSettings
{
    public enum SETTINGTYPE
    {
        Fog,
        HungerRate,
        FallDamage,
        EtcDamage,
        ClimbingStaminaUsage,
        Hazard_Scoutmaster,
        MiniRun,
        MiniRunBiome,
        HelpingHand
    }

    private static readonly Dictionary<SETTINGTYPE, int> _values = new Dictionary<SETTINGTYPE, int>();
    private static readonly Dictionary<string, int> _itemValues = new Dictionary<string, int>();
    private static List<string> _banned = new List<string>();

    public static bool initialized;
    public static bool IsCustomRun;

    public static void ResetAll()
    {
        foreach (SETTINGTYPE type in Enum.GetValues(typeof(SETTINGTYPE)))
            _values[type] = 1;
        _itemValues.Clear();
    }

    public static void SetValue(SETTINGTYPE type, int value)
    {
        _values[type] = value;
    }

    public static void SetItemValue(string item, int value)
    {
        _itemValues[item] = value;
    }

    public static void UpdateBannedItems()
    {
        _banned = _itemValues.Where(kv => kv.Value == 0).Select(kv => kv.Key).ToList();
    }

    public static void SaveToDisk()
    {
        Console.WriteLine("[JEU] Parametres sauvegardes : " + Describe());
    }

    public static void PushRunSettings(Player player)
    {
        Console.WriteLine("[JEU] Parametres envoyes a la salle : " + Describe());
    }

    private static string Describe()
    {
        return string.Join(", ", _values.Select(kv => kv.Key + "=" + kv.Value))
            + " ; objets bannis : " + string.Join(", ", _banned)
            + " ; IsCustomRun=" + IsCustomRun;
    }
}
