// Plays the host, MelonLoader and the game, for the mod: it starts the mod, spawns pooled items,
// loads a level, grabs an item and runs a frame, printing what the mod drew after each step.
using System;
using System.Collections.Generic;
using System.Linq;
using BoneLib;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Interaction;
using Il2CppSLZ.Marrow.Pool;
using Il2CppSLZ.Marrow.Warehouse;
using MelonLoader.Utils;
using UnityEngine;
using WritingSystem;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <UserData folder> <barcode>[=Gun|Mag|Melee] ...");
    return 1;
}
MelonEnvironment.UserDataDirectory = args[0];
Player.RigManager = new GameObject("Rig").AddComponent<RigManager>();

WritingMod mod = new WritingMod();
mod.OnInitializeMelon();
Console.WriteLine("Items with saved ink: " + mod.Store.SavedCount);

List<GameObject> items = new List<GameObject>();
foreach (string arg in args.Skip(1))
    Spawn(arg);
Hooking.LevelLoaded(new LevelInfo());
Report("Level loaded");

if (items.Count > 0)
{
    // The hand holds the copy's grip, a child of the item's root.
    Hooking.GrabObject(Spawn(args[1]), null);
    Report("Copy of the first item grabbed");

    items[0].SetActive(false);
    Time.time += 1f;
    mod.OnUpdate();
    Report("First item deactivated, one frame later");
}
return 0;

// A pooled item of the barcode in "<barcode>[=Gun|Mag|Melee]", with a child grip; returns the grip.
GameObject Spawn(string arg)
{
    string[] parts = arg.Split('=');
    string barcode = parts[0];
    ItemKind kind = parts.Length > 1 ? Enum.Parse<ItemKind>(parts[1], true) : ItemKind.Melee;
    GameObject root = new GameObject(barcode + " (Clone) [" + (items.Count + 1) + "]");
    root.AddComponent<Poolee>().SpawnableCrate = new SpawnableCrate { Barcode = new Barcode { ID = barcode } };
    GameObject grip = new GameObject("Grip");
    grip.transform.SetParent(root.transform, false);
    if (kind == ItemKind.Gun)
        grip.AddComponent<Gun>();
    else if (kind == ItemKind.Mag)
        grip.AddComponent<Magazine>();
    else
        grip.AddComponent<InteractableHost>();
    items.Add(root);
    return grip;
}

void Report(string step)
{
    Console.WriteLine(step + ":");
    Il2CppArrayBase<MeshFilter> ribbons = UnityEngine.Object.FindObjectsOfType<MeshFilter>();
    foreach (GameObject item in items)
    {
        LiveItem live = mod.Store.GetLiveItem(item);
        Console.WriteLine("  " + item.name + ": " + (live == null ? "not tracked" : "tracked, " + live.Kind + " \"" + live.Title + "\", " + live.Strokes.Count + " strokes"));
        for (int i = 0; i < ribbons.Length; i++)
            if (ribbons[i].transform.IsChildOf(item.transform))
                Console.WriteLine("    ribbon " + ribbons[i].GetComponent<MeshRenderer>().sharedMaterial.name + ", " + ribbons[i].sharedMesh.vertices.Length + " vertices");
    }
}
