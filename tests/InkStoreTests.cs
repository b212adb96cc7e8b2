/*
 * Exercises InkStore, which tracks items carrying ink strokes and keeps them in a tab-separated
 * text file. It covers the save and reload round trip, dropping empty strokes, refreshing other
 * live copies of the same barcode, deletion, tolerant loading, upkeep of dead roots and the level
 * scan. Every item is first resolved to its root through ItemResolver and then registered with
 * GetOrCreate.
 */
using System.Linq;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Interaction;
using Il2CppSLZ.Marrow.Pool;
using UnityEngine;
using Xunit;

namespace WritingSystem.Tests
{
    public class InkStoreTests
    {
        /// <summary>
        /// An item line (I, barcode from {0}, title, kind) followed by a stroke line. The stroke
        /// line holds S, colour, width, points each ended by ';', a style flag and one normal per
        /// point. The loading test reads N in the flag field as neon.
        /// </summary>
        private const string Saved = "I\t{0}\tSaved\tGun\nS\t1,0,0\t0.01\t0,0,0;0.1,0,0;\tM\t0,1,0;0,1,0;\n";

        private static Stroke NewStroke(params Vector3[] points)
        {
            Stroke stroke = new Stroke { Color = new Color(0.5f, 0.25f, 1f, 1f), Width = 0.02f, Neon = true };
            stroke.Points.AddRange(points);
            // One normal per point, so the stroke has the matching normals a current entry
            // carries.
            stroke.Normals.AddRange(points.Select(_ => new Vector3(0f, 0f, 1f)));
            return stroke;
        }

        private static LiveItem Track(InkStore store, GameObject child)
        {
            // Resolving is asserted, so a hit that fails to resolve fails the test instead of
            // registering nothing.
            Assert.True(ItemResolver.TryResolve(child, out Transform root, out ItemKind kind));
            return store.GetOrCreate(root, kind);
        }

        [Fact]
        public void SaveWritesTheFileThatANewStoreLoadsBackAndPassesOverItemsWithoutABarcode()
        {
            InkStore store = Scene.LoadStore();
            // The title holds a tab and reloads as "Big Mag", so a tab cannot break the
            // tab-separated fields.
            LiveItem item = Track(store, Scene.SpawnChild<Magazine>("s.mag", "Big\tMag"));
            // 0.125, -0.5 and 2 are exact binary fractions, so the exact comparison after the text
            // round trip does not depend on rounding.
            item.Strokes.Add(NewStroke(new Vector3(0f, 0f, 0f), new Vector3(0.125f, -0.5f, 2f)));
            store.Save(item);

            SavedItem saved = Assert.Single(Scene.Reload().SavedItems);
            Assert.Equal(("s.mag", "Big Mag", ItemKind.Mag), (saved.Barcode, saved.Title, saved.Kind));
            Stroke stroke = Assert.Single(saved.Strokes);
            Assert.Equal((new Color(0.5f, 0.25f, 1f, 1f), 0.02f, true), (stroke.Color, stroke.Width, stroke.Neon));
            Assert.Equal(item.Strokes[0].Points, stroke.Points);
            Assert.Equal(item.Strokes[0].Normals, stroke.Normals);

            GameObject noCrate = Scene.SpawnChild<Gun>("s.none");
            // Without a crate the item has no barcode, so Save writes nothing for it and the
            // reloaded count stays at 1.
            noCrate.transform.parent.GetComponent<Poolee>().SpawnableCrate = null;
            LiveItem unnamed = Track(store, noCrate);
            unnamed.Strokes.Add(NewStroke(new Vector3(0f, 0f, 0f)));
            store.Save(unnamed);
            Assert.Equal(1, Scene.Reload().SavedCount);
        }

        [Fact]
        public void SaveLeavesOutEmptyStrokesAndRefreshesOtherLiveCopies()
        {
            InkStore store = Scene.LoadStore();
            LiveItem written = Track(store, Scene.SpawnChild<Gun>("s.copies"));
            LiveItem other = Track(store, Scene.SpawnChild<Gun>("s.copies"));
            // A stroke with no points is left out of the saved entry, so only the second stroke
            // remains.
            written.Strokes.Add(NewStroke());
            written.Strokes.Add(NewStroke(new Vector3(0f, 0f, 0f)));
            store.Save(written);

            Assert.Single(store.SavedItems.Single().Strokes);
            Assert.Single(other.Strokes);
            // The other copy received the saved neon stroke and drew it as two ribbons.
            Assert.Equal(2, Scene.Ribbons(other.Root).Count);
        }

        [Fact]
        public void DeleteSavedClearsLiveCopiesOnlyWhenAskedAndReportsWhetherAnythingWasSaved()
        {
            InkStore store = Scene.LoadStore(string.Format(Saved, "s.del") + string.Format(Saved, "s.keep"));
            LiveItem deleted = Track(store, Scene.SpawnChild<Gun>("s.del"));
            LiveItem kept = Track(store, Scene.SpawnChild<Gun>("s.keep"));

            // true means an entry existed; clearLive decides whether live copies lose their
            // strokes as well.
            Assert.True(store.DeleteSaved("s.del", clearLive: true));
            Assert.Empty(deleted.Strokes);
            Assert.True(store.DeleteSaved("s.keep", clearLive: false));
            Assert.Single(kept.Strokes);
            // A second deletion, or an empty barcode, finds no entry and returns false.
            Assert.False(store.DeleteSaved("s.del", clearLive: true));
            Assert.False(store.DeleteSaved("", clearLive: true));
            Assert.Equal(0, Scene.Reload().SavedCount);
        }

        [Fact]
        public void LoadAcceptsOlderEntriesAndSkipsWhatIsMalformed()
        {
            // The first S line comes before any item line and is dropped. The unknown kind Spoon
            // loads as Melee. The N stroke has no normals field. The next stroke has one normal
            // for two points, and its normals are discarded. The last stroke's colour "red" falls
            // back to white, and its two-component point "0,0" is skipped. That leaves one point
            // and one normal, which are kept.
            InkStore store = Scene.LoadStore(
                "S\t1,0,0\t0.1\t0,0,0;\tM\n" +
                "I\ts.old\tOld\tSpoon\n" +
                "S\t1,0,0\t0.1\t0,0,0;1,0,0;\tN\n" +
                "S\t1,0,0\t0.1\t0,0,0;1,0,0;\tM\t0,1,0;\n" +
                "S\tred\t0.1\t0,0;1,0,0;\tM\t0,1,0;\n");
            SavedItem item = Assert.Single(store.SavedItems);
            Assert.Equal(ItemKind.Melee, item.Kind);
            Assert.Equal(3, item.Strokes.Count);
            Assert.True(item.Strokes[0].Neon);
            Assert.Empty(item.Strokes[0].Normals);
            Assert.Empty(item.Strokes[1].Normals);
            Assert.Equal(Color.white, item.Strokes[2].Color);
            Assert.Equal(new[] { new Vector3(1f, 0f, 0f) }, item.Strokes[2].Points);
            Assert.Single(item.Strokes[2].Normals);
        }

        [Fact]
        public void MaintainDropsDeactivatedAndDestroyedRoots()
        {
            InkStore store = Scene.LoadStore(string.Format(Saved, "s.gone"));
            GameObject deactivated = Scene.SpawnChild<Gun>("s.gone");
            GameObject destroyed = Scene.SpawnChild<Gun>("s.gone");
            LiveItem item = Track(store, deactivated);
            Track(store, destroyed);
            MeshFilter ribbon = Scene.Ribbons(item.Root).Single();

            // One root is deactivated and the other destroyed; a single Maintain pass must drop
            // both.
            deactivated.transform.parent.gameObject.SetActive(false);
            Object.Destroy(destroyed.transform.parent.gameObject);
            store.Maintain();

            Assert.Null(store.GetLiveItem(deactivated));
            // The ribbon was destroyed, so it compares equal to null, and the item's strokes are
            // cleared.
            Assert.True(ribbon == null);
            Assert.Empty(item.Strokes);
        }

        [Fact]
        public void ScanTracksExactlyThePooledItemsWithSavedInkAndApplySavedToTakesAGrabbedChild()
        {
            InkStore store = Scene.LoadStore(string.Format(Saved, "s.scan"));
            GameObject saved = Scene.SpawnChild<Gun>("s.scan");
            GameObject unsaved = Scene.SpawnChild<Gun>("s.plain");
            // Only the pooled item whose barcode has a saved entry is tracked, and it gets the
            // saved stroke.
            store.ScanLevelForSavedItems();
            Assert.Single(store.GetLiveItem(saved).Strokes);
            Assert.Null(store.GetLiveItem(unsaved));

            GameObject grabbed = Scene.SpawnChild<InteractableHost>("s.scan");
            store.ApplySavedTo(grabbed);
            // The kind comes from resolving the grabbed object (InteractableHost gives Melee), not
            // from the Gun in the file. The single M stroke gives one ribbon on the root.
            Assert.Equal(ItemKind.Melee, store.GetLiveItem(grabbed).Kind);
            Assert.Single(Scene.Ribbons(grabbed.transform.parent));
        }
    }
}
