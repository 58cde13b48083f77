/*
 * Starts the plugin once per run, as the example does (the game's assembly loaded, then Plugin
 * created on a GameObject), keeps what is printed, and plays frames and spawners as the game does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeakSeededLoot.Tests
{
    internal static class Host
    {
        internal static readonly string ConfigPath = Path.Combine("BepInEx", "config", "Lanmenia.peakseededloot.cfg");
        private static readonly StringWriter Output = new StringWriter();
        internal static readonly GameObject Manager = Start();
        internal static readonly string StartLog = Output.ToString();

        private static GameObject Start()
        {
            if (File.Exists(ConfigPath))
                File.Delete(ConfigPath);
            Console.SetOut(Output);
            typeof(Spawner).Assembly.GetName();
            var manager = new GameObject("BepInEx_Manager");
            manager.AddComponent<Plugin>();
            return manager;
        }

        /// <summary>
        /// Runs the action and returns what it printed.
        /// </summary>
        internal static string Run(Action action)
        {
            int mark = Output.GetStringBuilder().Length;
            action();
            return Output.ToString().Substring(mark);
        }

        /// <summary>
        /// Runs a frame as the example does and returns what the window showed.
        /// </summary>
        internal static List<string> Frame(Event input)
        {
            PlayerLoop.Frame(Manager, input);
            return GUILayout.Lines.ToList();
        }

        internal static List<string> Key(KeyCode key)
        {
            return Frame(new Event { type = EventType.KeyDown, keyCode = key });
        }

        internal static List<string> Click(string text)
        {
            return Frame(new Event { type = EventType.MouseDown, clicked = text });
        }

        /// <summary>
        /// A spawner named name at (x, 0, 0) with four weighted spawn points beside it.
        /// </summary>
        internal static T Spawner<T>(string name, float x) where T : Spawner, new()
        {
            var owner = new GameObject(name);
            owner.transform.position = new Vector3(x, 0, 0);
            T spawner = owner.AddComponent<T>();
            for (int i = 0; i < 4; i++)
            {
                var point = new GameObject("Point");
                point.transform.position = new Vector3(x + i, 0, 0);
                spawner.spawnPoints.Add(new Spawner.WeightedSpawnPointEntry { point = point.transform, weight = i + 1 });
            }
            return spawner;
        }

        internal static string Items(List<PhotonView> views)
        {
            return string.Join("; ", views.Select(v => v.gameObject.name + " " + v.transform.position));
        }
    }
}
