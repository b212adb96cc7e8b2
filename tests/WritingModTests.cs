/*
 * Runs the mod through its BoneLib hooks. Saved ink from user data reaches only matching items on
 * level load and is put onto a newly grabbed copy. It leaves the store once its item is
 * deactivated and an update runs.
 */
using BoneLib;
using Il2CppSLZ.Marrow;
using UnityEngine;
using Xunit;

namespace WritingSystem.Tests
{
    public class WritingModTests
    {
        [Fact]
        public void SavedInkReachesLevelItemsAndGrabbedCopiesAndLeavesWithDeactivatedOnes()
        {
            Scene.NewUserData("I\tm.rifle\tRifle\tGun\nS\t1,0,0\t0.01\t0,0,0;0.1,0,0;\tN\t0,1,0;0,1,0;\n");
            WritingMod mod = new WritingMod();
            mod.OnInitializeMelon();
            GameObject level = Scene.SpawnChild<Gun>("m.rifle");
            GameObject other = Scene.SpawnChild<Gun>("m.other");

            Hooking.LevelLoaded(new LevelInfo());
            Assert.Equal(2, Scene.Ribbons(level.transform.parent).Count);
            Assert.Null(mod.Store.GetLiveItem(other));

            GameObject grabbed = Scene.SpawnChild<Gun>("m.rifle");
            Hooking.GrabObject(grabbed, null);
            Assert.Equal(2, Scene.Ribbons(grabbed.transform.parent).Count);

            level.transform.parent.gameObject.SetActive(false);
            // The clock moves a full second before OnUpdate, so any interval the update waits
            // between upkeep passes has passed.
            Time.time += 1f;
            mod.OnUpdate();
            Assert.Null(mod.Store.GetLiveItem(level));
            Assert.NotNull(mod.Store.GetLiveItem(grabbed));
        }
    }
}
