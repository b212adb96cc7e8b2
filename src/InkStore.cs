/*
 * Tracks drawn-on items in the world and keeps their ink on disk, keyed by spawn barcode. Live
 * items are keyed by their root transform's instance ID, while saved ink is keyed by barcode. Load
 * fills the saved map from the text file. GetOrCreate and the level scan register roots and copy
 * any saved strokes onto them once. Save snapshots a live item's strokes, rebuilds other live
 * copies with the same barcode and rewrites the whole file. Maintain prunes destroyed or inactive
 * roots.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppSLZ.Marrow.Pool;
using Il2CppSLZ.Marrow.Warehouse;
using MelonLoader;
using MelonLoader.Utils;
using UnityEngine;

namespace WritingSystem
{
    /// <summary>
    /// In-memory and on-disk form of one barcode's ink; its strokes are copies that are never built
    /// onto a root here.
    /// </summary>
    public class SavedItem
    {
        public string Barcode;
        public string Title;
        public ItemKind Kind;
        public readonly List<Stroke> Strokes = new List<Stroke>();
    }

    /// <summary>Text persistence in one file, tab-separated: item lines 'I  barcode  title  kind' and
    /// stroke lines 'S  r,g,b  width  x,y,z;x,y,z...  N/M  normals'.</summary>
    public class InkStore
    {
        /// <summary>
        /// Key is the root transform's instance ID, the same ID ScanLevelForSavedItems reads from a
        /// Poolee transform, since a pooled item's root is its Poolee transform.
        /// </summary>
        private readonly Dictionary<int, LiveItem> _live = new Dictionary<int, LiveItem>();
        private readonly Dictionary<string, SavedItem> _saved = new Dictionary<string, SavedItem>();
        /// <summary>
        /// Scratch list reused by Maintain, so entries are removed after the dictionary enumeration
        /// rather than during it.
        /// </summary>
        private readonly List<int> _deadIds = new List<int>();
        /// <summary>
        /// Poolee transforms already checked by the level scan, so each is looked at once until
        /// Save clears the set or Maintain drops the ID.
        /// </summary>
        private readonly HashSet<int> _scannedIds = new HashSet<int>();
        private readonly MelonLogger.Instance _log;
        private readonly string _path;

        public InkStore(MelonLogger.Instance log)
        {
            _log = log;
            string dir = Path.Combine(MelonEnvironment.UserDataDirectory, "WritingSystem");
            Directory.CreateDirectory(dir);
            _path = Path.Combine(dir, "saved_writing.txt");
        }

        public int SavedCount => _saved.Count;
        public IEnumerable<SavedItem> SavedItems => _saved.Values;

        /// <summary>
        /// Resolving first maps any child collider to its root entry. It returns null for non-items
        /// and for untracked items, and it never creates an entry.
        /// </summary>
        public LiveItem GetLiveItem(GameObject go)
        {
            if (!ItemResolver.TryResolve(go, out Transform root, out _))
                return null;
            return _live.TryGetValue(root.GetInstanceID(), out LiveItem item) ? item : null;
        }

        /// <summary>
        /// An existing entry is returned as is, with the kind argument ignored; saved ink is
        /// applied only when the entry is first made.
        /// </summary>
        public LiveItem GetOrCreate(Transform root, ItemKind kind)
        {
            int id = root.GetInstanceID();
            if (_live.TryGetValue(id, out LiveItem existing))
                return existing;
            LiveItem item = new LiveItem { Root = root, RootId = id, Kind = kind };
            ItemResolver.Describe(root, out item.Barcode, out item.Title);
            _live[id] = item;
            ApplySaved(item);
            return item;
        }

        /// <summary>Drop tracking for roots the game destroyed/despawned. Call a few times a second.</summary>
        public void Maintain()
        {
            if (_live.Count == 0)
                return;
            _deadIds.Clear();
            foreach (KeyValuePair<int, LiveItem> pair in _live)
            {
                LiveItem item = pair.Value;
                // A root that still exists but is inactive in the hierarchy also counts as dead.
                if (item.Root == null || !item.Root.gameObject.activeInHierarchy)
                    _deadIds.Add(pair.Key);
            }
            for (int i = 0; i < _deadIds.Count; i++)
            {
                LiveItem dead = _live[_deadIds[i]];
                // Strokes are cleared only when the root object still exists.
                if (dead.Root != null)
                    dead.ClearStrokes();
                _live.Remove(_deadIds[i]);
                // Dropping the scan mark lets the same transform be scanned again if the game
                // activates it later.
                _scannedIds.Remove(_deadIds[i]);
            }
        }

        /// <summary>
        /// Drops all tracking without destroying any stroke objects.
        /// </summary>
        public void ForgetLiveItems()
        {
            _live.Clear();
            _scannedIds.Clear();
        }

        /// <summary>Apply saved ink to a freshly picked-up item (level spawns / restarts re-instantiate items).</summary>
        public void ApplySavedTo(GameObject heldObject)
        {
            // With no saved ink at all, the item is not even registered.
            if (heldObject == null || _saved.Count == 0)
                return;
            if (ItemResolver.TryResolve(heldObject, out Transform root, out ItemKind kind))
                GetOrCreate(root, kind);
        }

        /// <summary>Level entry: pick up any pooled item whose barcode we have saved ink for.</summary>
        public void ScanLevelForSavedItems()
        {
            if (_saved.Count == 0)
                return;
            // Unity's FindObjectsOfType returns active objects only.
            Il2CppArrayBase<Poolee> all = UnityEngine.Object.FindObjectsOfType<Poolee>();
            for (int i = 0; i < all.Length; i++)
            {
                Poolee poolee = all[i];
                if (poolee == null)
                    continue;
                int id = poolee.transform.GetInstanceID();
                // HashSet.Add returns false when the ID is present, so the same call both tests
                // and records the ID. A Poolee without a matching barcode is marked here and
                // skipped on later scans.
                if (_live.ContainsKey(id) || !_scannedIds.Add(id))
                    continue;
                SpawnableCrate crate = poolee.SpawnableCrate;
                if (crate == null || crate.Barcode == null || !_saved.ContainsKey(crate.Barcode.ID))
                    continue;
                if (ItemResolver.TryResolve(poolee.gameObject, out Transform root, out ItemKind kind))
                    GetOrCreate(root, kind);
            }
        }

        private void ApplySaved(LiveItem item)
        {
            // The flag makes this a one-time step per entry; Save resets it when it needs to
            // reapply.
            if (item.SavedChecked)
                return;
            item.SavedChecked = true;
            // An item that already has strokes keeps them and gets no saved copy added.
            if (item.Barcode == null || !_saved.TryGetValue(item.Barcode, out SavedItem saved) || item.Strokes.Count > 0)
                return;
            foreach (Stroke src in saved.Strokes)
            {
                Stroke stroke = new Stroke { Color = src.Color, Width = src.Width, Neon = src.Neon };
                // The lists are copied, so later edits to the live stroke never change the saved
                // one.
                stroke.Points.AddRange(src.Points);
                stroke.Normals.AddRange(src.Normals);
                stroke.Build(item.Root);
                item.Strokes.Add(stroke);
            }
        }

        public void Save(LiveItem item)
        {
            // Saved ink is keyed by barcode, so an item without one keeps its strokes unsaved.
            if (item.Barcode == null)
                return;
            // A fresh snapshot is taken, so strokes drawn after this call are not saved until Save
            // runs again.
            SavedItem copy = new SavedItem { Barcode = item.Barcode, Title = item.Title, Kind = item.Kind };
            foreach (Stroke src in item.Strokes)
            {
                // Strokes with no points are left out of the snapshot and the file.
                if (src.Points.Count < 1)
                    continue;
                Stroke stroke = new Stroke { Color = src.Color, Width = src.Width, Neon = src.Neon };
                stroke.Points.AddRange(src.Points);
                stroke.Normals.AddRange(src.Normals);
                copy.Strokes.Add(stroke);
            }
            _saved[item.Barcode] = copy;
            _scannedIds.Clear(); // spawns that arrived before this save can now match
            // live copies of this item elsewhere in the world pick up the fresh ink
            foreach (LiveItem other in _live.Values)
            {
                // Both steps are needed before ApplySaved: it returns early when SavedChecked is
                // set, and it skips items that still have strokes.
                if (other != item && other.Barcode == item.Barcode && other.IsAlive)
                {
                    other.ClearStrokes();
                    other.SavedChecked = false;
                    ApplySaved(other);
                }
            }
            // The whole file is rewritten from every saved entry on each save.
            WriteFile();
        }

        /// <summary>Returns false when the item had nothing saved.</summary>
        public bool DeleteSaved(string barcode, bool clearLive)
        {
            if (string.IsNullOrEmpty(barcode))
                return false;
            bool had = _saved.Remove(barcode);
            if (clearLive)
            {
                foreach (LiveItem item in _live.Values)
                    if (item.Barcode == barcode && item.IsAlive)
                        item.ClearStrokes();
            }
            if (had)
                WriteFile();
            return had;
        }

        public void Load()
        {
            // Cleared first, so a missing file leaves no saved ink.
            _saved.Clear();
            if (!File.Exists(_path))
                return;
            try
            {
                SavedItem currentItem = null;
                string[] lines = File.ReadAllLines(_path);
                for (int i = 0; i < lines.Length; i++)
                {
                    string[] f = lines[i].Split('\t');
                    // Split always returns at least one element, so f[0] exists. Lines with
                    // another tag or too few fields are ignored.
                    if (f[0] == "I" && f.Length >= 4)
                    {
                        // A kind that fails to parse leaves the enum's default value.
                        Enum.TryParse(f[3], out ItemKind kind);
                        currentItem = new SavedItem { Barcode = f[1], Title = f[2], Kind = kind };
                        // A repeated barcode replaces the earlier entry, and the S lines after it
                        // attach to the new one.
                        _saved[currentItem.Barcode] = currentItem;
                    }
                    else if (f[0] == "S" && f.Length >= 4 && currentItem != null)
                    {
                        // Field 5 is the style flag, with 'N' meaning neon. Alpha is always 1, and
                        // an unparsable width becomes 0.
                        Stroke stroke = new Stroke { Color = ParseColor(f[1]), Width = ParseFloat(f[2]), Neon = f.Length >= 5 && f[4] == "N" };
                        // RemoveEmptyEntries drops the empty piece after the trailing ';' that
                        // WriteFile writes.
                        string[] pts = f[3].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int p = 0; p < pts.Length; p++)
                        {
                            string[] xyz = pts[p].Split(',');
                            // Malformed points are skipped, and that can leave the normals
                            // unmatched so they get cleared below.
                            if (xyz.Length == 3)
                                stroke.Points.Add(new Vector3(ParseFloat(xyz[0]), ParseFloat(xyz[1]), ParseFloat(xyz[2])));
                        }
                        if (f.Length >= 6) // field 6: surface normals; absent on older entries
                        {
                            string[] ns = f[5].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            for (int n = 0; n < ns.Length; n++)
                            {
                                string[] xyz = ns[n].Split(',');
                                if (xyz.Length == 3)
                                    stroke.Normals.Add(new Vector3(ParseFloat(xyz[0]), ParseFloat(xyz[1]), ParseFloat(xyz[2])));
                            }
                            // normals that don't pair up with the points are dropped
                            if (stroke.Normals.Count != stroke.Points.Count)
                                stroke.Normals.Clear();
                        }
                        // The stroke is kept even when it has no valid points.
                        currentItem.Strokes.Add(stroke);
                    }
                }
            }
            catch (Exception e)
            {
                // Entries parsed before the exception stay in the saved map.
                _log.Error("WritingSystem: could not read saved writing: " + e.Message);
            }
        }

        /// <summary>
        /// Example stroke line: "S\t1,0.5,0\t0.01\t0,0,0;1,0,0;\tN\t0,1,0;0,1,0;" with a ';' after
        /// every point or normal.
        /// </summary>
        private void WriteFile()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (SavedItem item in _saved.Values)
                {
                    // Tabs in the title become spaces so they cannot split fields; a null title is
                    // written as "Item".
                    sb.Append("I\t").Append(item.Barcode).Append('\t').Append((item.Title ?? "Item").Replace('\t', ' ')).Append('\t').Append(item.Kind).Append('\n');
                    foreach (Stroke stroke in item.Strokes)
                    {
                        sb.Append("S\t").Append(FormatFloat(stroke.Color.r)).Append(',').Append(FormatFloat(stroke.Color.g)).Append(',').Append(FormatFloat(stroke.Color.b)).Append('\t').Append(FormatFloat(stroke.Width)).Append('\t');
                        for (int p = 0; p < stroke.Points.Count; p++)
                        {
                            Vector3 v = stroke.Points[p];
                            sb.Append(FormatFloat(v.x)).Append(',').Append(FormatFloat(v.y)).Append(',').Append(FormatFloat(v.z)).Append(';');
                        }
                        sb.Append('\t').Append(stroke.Neon ? 'N' : 'M');
                        // field 6: surface normal per point
                        sb.Append('\t');
                        for (int n = 0; n < stroke.Normals.Count; n++)
                        {
                            Vector3 v = stroke.Normals[n];
                            sb.Append(FormatFloat(v.x)).Append(',').Append(FormatFloat(v.y)).Append(',').Append(FormatFloat(v.z)).Append(';');
                        }
                        sb.Append('\n');
                    }
                }
                // The file is overwritten in full with the current saved map.
                File.WriteAllText(_path, sb.ToString());
            }
            catch (Exception e)
            {
                _log.Error("WritingSystem: could not save writing: " + e.Message);
            }
        }

        /// <summary>
        /// Invariant culture keeps '.' as the separator on any locale. The pattern keeps at most
        /// five decimals: 0.123456 is written as "0.12346" and 2 as "2".
        /// </summary>
        private static string FormatFloat(float v) => v.ToString("0.#####", CultureInfo.InvariantCulture);

        private static float ParseFloat(string s)
        {
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0f;
        }

        private static Color ParseColor(string s)
        {
            string[] rgb = s.Split(',');
            // A field without exactly three parts gives opaque white.
            if (rgb.Length != 3)
                return Color.white;
            return new Color(ParseFloat(rgb[0]), ParseFloat(rgb[1]), ParseFloat(rgb[2]), 1f);
        }
    }
}
