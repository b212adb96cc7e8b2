// Stand-in for BoneLib, the game's modding library: the player's rig and the level-loaded and grab
// events, each with a plain call that the host uses to raise it.
using System;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace BoneLib
{
    public struct LevelInfo
    {
    }

    public static class Player
    {
        /// <summary>Set by the host; null while no rig is loaded.</summary>
        public static RigManager RigManager { get; set; }
    }

    public static class Hooking
    {
        public static event Action<LevelInfo> OnLevelLoaded;
        public static event Action<GameObject, Hand> OnGrabObject;

        public static void LevelLoaded(LevelInfo level) => OnLevelLoaded?.Invoke(level);

        public static void GrabObject(GameObject grabbed, Hand hand) => OnGrabObject?.Invoke(grabbed, hand);
    }
}
