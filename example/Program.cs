/*
 * The host's part, and no more: the game's assembly is loaded, the plugin is created on a
 * GameObject as the mod loader does (its Awake runs), then the game is played one command a line
 * from standard input, with a frame after each (OnGUI, then LateUpdate).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using HarmonyLib;
using Peak;
using PeakSeededLoot;
using Photon.Pun;
using UnityEngine;

internal static class Program
{
    private static void Main()
    {
        // Prints, with the [JEU] prefix the game's output uses, the name of the assembly that
        // holds Spawner.
        Console.WriteLine("[JEU] " + typeof(Spawner).Assembly.GetName().Name + " charge");
        var manager = new GameObject("BepInEx_Manager");
        // AddComponent runs the plugin's Awake at once. Before that, the BaseUnityPlugin
        // constructor reads the class's BepInPlugin attribute to make Logger and Config.
        manager.AddComponent<Plugin>();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            // rest is the line after its first word, trimmed: "key  F1 " gives words[0] "key" and
            // rest "F1".
            string rest = line.Trim().Substring(words[0].Length).Trim();
            // Stays null for every command but key and click, so Frame then prints neither the
            // window nor the cursor.
            Event input = null;

            switch (words[0])
            {
                case "init":
                    RunSettings.initialized = true;
                    break;
                case "room":
                    // "room host" makes this the master client in a room, "room off" leaves the
                    // room, and any other text, such as "room guest", joins without being master.
                    PhotonNetwork.InRoom = rest != "off";
                    PhotonNetwork.IsMasterClient = rest == "host";
                    break;
                case "mapseed":
                    TerrainRandomiser.Plugin.masterSeed = int.Parse(rest);
                    break;
                case "spawn":
                    // The format is spawn name x y z id:weight and so on. "spawn Crate 0 0 0 12:3
                    // 40:1" gives three items, each item 12 with chance 3/4 or item 40 with chance
                    // 1/4.
                    Spawner spawner = MakeSpawner<Spawner>(words);
                    spawner.spawnCount = 3;
                    spawner.lootTable = words.Skip(5).Select(w => w.Split(':'))
                        .Select(p => new KeyValuePair<ushort, int>(ushort.Parse(p[0]), int.Parse(p[1]))).ToList();
                    PrintSpawned(spawner.TrySpawnItems());
                    break;
                case "statue":
                    // Words from the sixth on name the statue's props, each becoming a GameObject
                    // that the statue picks its item from.
                    PropSpawner_AmuletStatues statue = MakeSpawner<PropSpawner_AmuletStatues>(words);
                    // The game's scene gives the statue its props, as Unity fills a serialized field.
                    Traverse.Create(statue).Field("props").SetValue(words.Skip(5).Select(p => new GameObject(p)).ToArray());
                    PrintSpawned(statue.TrySpawnItems());
                    break;
                case "backpack":
                    var backpack = new GameObject(rest).AddComponent<SingleItemSpawner>();
                    Console.WriteLine(rest + " : " + backpack.TrySpawnItems().Count + " objet(s)");
                    break;
                case "campfire":
                    // The format is campfire name, then luggage names. Each later word becomes a
                    // Luggage child, and a Statue child with a RespawnChest is always added.
                    var campfire = new GameObject(words[1]);
                    foreach (string name in words.Skip(2))
                        Under(campfire, new GameObject(name)).AddComponent<Luggage>();
                    Under(campfire, new GameObject("Statue")).AddComponent<RespawnChest>();
                    MapHandler.SpawnCampfireItems(campfire);
                    // includeInactive is true, so children that are switched off are listed too,
                    // marked desactive. The list also holds the Loot item's PhotonView.
                    foreach (MonoBehaviour part in campfire.GetComponentsInChildren<MonoBehaviour>(true))
                        Console.WriteLine(part.gameObject.name + " (" + part.GetType().Name + ") : " + (part.gameObject.activeSelf ? "actif" : "desactive"));
                    break;
                case "revive":
                    var chest = new GameObject("Statue").AddComponent<RespawnChest>();
                    chest.RespawnAllPlayersHere();
                    Console.WriteLine(chest.playersRevived ? "joueurs ressuscites" : "aucun joueur ressuscite");
                    break;
                case "key":
                    // Enum.Parse is case-sensitive here: "F1" or "Escape" works, while an unknown
                    // name throws and, uncaught, ends the run.
                    input = new Event { type = EventType.KeyDown, keyCode = Enum.Parse<KeyCode>(rest) };
                    break;
                case "click":
                    // GUILayout.Button reports a click only when this text equals its own label
                    // exactly.
                    input = new Event { type = EventType.MouseDown, clicked = rest };
                    break;
                default:
                    Console.WriteLine("commande inconnue : " + words[0]);
                    break;
            }

            Frame(manager, input);
        }
    }

    /// <summary>
    /// A spawner named words[1] at (words[2], words[3], words[4]) with four weighted spawn points
    /// around it.
    /// </summary>
    private static T MakeSpawner<T>(string[] words) where T : Spawner, new()
    {
        var owner = new GameObject(words[1]);
        owner.transform.position = new Vector3(Number(words[2]), Number(words[3]), Number(words[4]));
        T spawner = owner.AddComponent<T>();
        // Point i sits i to the right and i back of the owner with weight i+1, so the weights
        // total 10. With the owner at (10, 0, 5), Point 2 is at (12, 0, 3) and is picked with
        // chance 3/10.
        for (int i = 0; i < 4; i++)
        {
            GameObject point = Under(owner, new GameObject("Point " + i));
            point.transform.position = new Vector3(owner.transform.position.x + i, owner.transform.position.y, owner.transform.position.z - i);
            spawner.spawnPoints.Add(new Spawner.WeightedSpawnPointEntry { point = point.transform, weight = i + 1 });
        }
        return spawner;
    }

    private static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    private static GameObject Under(GameObject parent, GameObject child)
    {
        // Setting parent adds the child to the parent's list, which GetComponentsInChildren walks.
        child.transform.parent = parent.transform;
        return child;
    }

    private static void PrintSpawned(List<PhotonView> views)
    {
        foreach (PhotonView view in views)
            Console.WriteLine(view.gameObject.name + " a " + view.transform.position);
    }

    /// <summary>
    /// Runs a frame; after a key or a click, prints the window, when shown, and the cursor.
    /// </summary>
    private static void Frame(GameObject manager, Event input)
    {
        PlayerLoop.Frame(manager, input);
        // After a key or click, GUILayout.Lines holds the repaint pass drawn once the input was
        // handled. The cursor line shows what the plugin's LateUpdate left after the frame locked
        // and hid it.
        if (input == null)
            return;
        foreach (string drawn in GUILayout.Lines)
            Console.WriteLine("| " + drawn);
        Console.WriteLine("curseur : " + Cursor.lockState + (Cursor.visible ? ", visible" : ", cache"));
    }
}
