/*
 * Checks how ItemResolver turns a hit object into the item root that ink belongs to, together with
 * its kind. It also checks which hits are refused, and how Describe derives a barcode and title
 * from the crate or else from the object's name.
 */
using BoneLib;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Interaction;
using Il2CppSLZ.Marrow.Pool;
using Il2CppSLZ.Marrow.PuppetMasta;
using Il2CppSLZ.Marrow.Warehouse;
using UnityEngine;
using Xunit;

namespace WritingSystem.Tests
{
    public class ItemResolverTests
    {
        [Fact]
        public void HitOnPooledChildResolvesToPooleeRootWithMostSpecificKind()
        {
            GameObject gunAndMag = Scene.SpawnChild<Magazine>("r.gun");
            // The child has both Magazine and Gun, and Gun wins over Mag.
            gunAndMag.AddComponent<Gun>();
            Assert.True(ItemResolver.TryResolve(gunAndMag, out Transform root, out ItemKind kind));
            // The root is the spawned child's parent, not the hit object itself.
            Assert.Same(gunAndMag.transform.parent, root);
            Assert.Equal(ItemKind.Gun, kind);

            Assert.True(ItemResolver.TryResolve(Scene.SpawnChild<Magazine>("r.mag"), out _, out kind));
            Assert.Equal(ItemKind.Mag, kind);
            Assert.True(ItemResolver.TryResolve(Scene.SpawnChild<InteractableHost>("r.melee"), out _, out kind));
            Assert.Equal(ItemKind.Melee, kind);
        }

        [Fact]
        public void WorldItemWithoutPooleeResolvesToItsMarrowEntity()
        {
            GameObject world = new GameObject("Crowbar");
            world.AddComponent<MarrowEntity>();
            world.AddComponent<InteractableHost>();
            Assert.True(ItemResolver.TryResolve(world, out Transform root, out _));
            // With no Poolee above it, the object carrying MarrowEntity is its own root.
            Assert.Same(world.transform, root);
        }

        [Fact]
        public void RagdollsLevelGeometryThePlayerAndNullAreRefused()
        {
            GameObject ragdoll = Scene.SpawnChild<InteractableHost>("r.ragdoll");
            ragdoll.AddComponent<PuppetMaster>();
            GameObject wall = new GameObject("Wall");
            GameObject rig = new GameObject("Rig");
            Player.RigManager = rig.AddComponent<RigManager>();
            GameObject held = Scene.SpawnChild<InteractableHost>("r.body");
            // This item is moved under the player's rig, which is why it is refused below.
            held.transform.parent.SetParent(rig.transform, false);
            try
            {
                Assert.False(ItemResolver.TryResolve(ragdoll, out _, out _));
                Assert.False(ItemResolver.TryResolve(wall, out _, out _));
                Assert.False(ItemResolver.TryResolve(held, out _, out _));
                // An object with a PuppetMaster, a bare object with no item components, anything
                // under the player rig, and null all give false.
                Assert.False(ItemResolver.TryResolve(null, out _, out _));
            }
            finally
            {
                // Player.RigManager is static, so it is reset even when an assertion throws,
                // keeping the rig out of other tests.
                Player.RigManager = null;
            }
        }

        [Fact]
        public void DescribeGivesTheCratesBarcodeAndTitleElseTheCleanedName()
        {
            Transform crated = Scene.SpawnChild<Gun>("r.pistol", "Pistol").transform.parent;
            ItemResolver.Describe(crated, out string barcode, out string title);
            Assert.Equal(("r.pistol", "Pistol"), (barcode, title));

            GameObject bare = new GameObject("Pistol (Clone) [3]");
            ItemResolver.Describe(bare.transform, out barcode, out title);
            // With no crate the barcode is null, and " (Clone)" and " [3]" are stripped from the
            // name to give the title.
            Assert.Equal((null, "Pistol"), (barcode, title));
        }
    }
}
