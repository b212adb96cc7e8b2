using System.Collections.Generic;
using System.IO;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppSLZ.Marrow.Pool;
using Il2CppSLZ.Marrow.Warehouse;
using MelonLoader;
using MelonLoader.Utils;
using UnityEngine;
using WritingSystem;
using Xunit;

// The stand-ins hold static state, as the engine does, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WritingSystem.Tests
{
    /// <summary>What the tests set up the way the game would: pooled items and a UserData folder.</summary>
    internal static class Scene
    {
        /// <summary>A pooled item named like a spawn, with a child that holds T; returns the child.</summary>
        public static GameObject SpawnChild<T>(string barcode, string title = null) where T : Component, new()
        {
            GameObject root = new GameObject(barcode + " (Clone) [1]");
            root.AddComponent<Poolee>().SpawnableCrate = new SpawnableCrate { Barcode = new Barcode { ID = barcode }, Title = title };
            GameObject child = new GameObject("Grip");
            child.transform.SetParent(root.transform, false);
            child.AddComponent<T>();
            return child;
        }

        /// <summary>Points UserData at a new folder, optionally with saved writing.</summary>
        public static void NewUserData(string savedText = null)
        {
            MelonEnvironment.UserDataDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string path = Path.Combine(MelonEnvironment.UserDataDirectory, "WritingSystem", "saved_writing.txt");
            if (savedText != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, savedText);
            }
        }

        public static InkStore LoadStore(string savedText = null)
        {
            NewUserData(savedText);
            return Reload();
        }

        /// <summary>A new store that loads the saved writing in the current UserData folder.</summary>
        public static InkStore Reload()
        {
            InkStore store = new InkStore(new MelonLogger.Instance("test"));
            store.Load();
            return store;
        }

        /// <summary>The stroke ribbons built under root, in the order they were built.</summary>
        public static List<MeshFilter> Ribbons(Transform root)
        {
            Il2CppArrayBase<MeshFilter> all = Object.FindObjectsOfType<MeshFilter>();
            List<MeshFilter> found = new List<MeshFilter>();
            for (int i = 0; i < all.Length; i++)
                if (all[i].transform.IsChildOf(root))
                    found.Add(all[i]);
            return found;
        }
    }
}
