using BoneLib;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Interaction;
using Il2CppSLZ.Marrow.Pool;
using Il2CppSLZ.Marrow.PuppetMasta;
using Il2CppSLZ.Marrow.Warehouse;
using UnityEngine;

namespace WritingSystem
{
    internal static class ItemResolver
    {
        /// <summary>Find the item root + kind for a GameObject the bolt hit. False = not a writable item.</summary>
        public static bool TryResolve(GameObject go, out Transform root, out ItemKind kind)
        {
            root = null;
            kind = ItemKind.Melee;
            if (go == null)
                return false;
            Transform t = go.transform;
            // Rejects hits on the player's own rig before any parent search, so the body and hands
            // are never treated as items.
            if (IsPlayer(t))
                return false;

            // Pooled spawns: the Poolee root is stable for the spawn's lifetime and is exactly
            // what Despawn/Attach(tracker.Root) keys on.
            Poolee poolee = t.GetComponentInParent<Poolee>();
            if (poolee != null)
                root = poolee.transform;
            else
            {
                // World objects have no Poolee; a MarrowEntity marks the movable item root.
                MarrowEntity entity = t.GetComponentInParent<MarrowEntity>();
                if (entity == null)
                    return false;
                root = entity.transform;
            }
            if (IsPlayer(root))
                return false;

            // Checks run from most to least specific, so a root holding both a Gun and a Magazine
            // counts as a Gun.
            if (root.GetComponentInChildren<Gun>() != null)
                kind = ItemKind.Gun;
            else if (root.GetComponentInChildren<Magazine>() != null)
                kind = ItemKind.Mag;
            else if (root.GetComponentInChildren<PuppetMaster>() != null)
                return false; // never write on ragdolls / living NPCs
            else if (root.GetComponentInChildren<InteractableHost>() != null)
                kind = ItemKind.Melee;
            else
                return false; // no marrow interaction at all — level geometry, doors, switches...
            return true;
        }

        /// <summary>Barcode + display name, when the spawn comes from a spawnable crate.</summary>
        public static void Describe(Transform root, out string barcode, out string title)
        {
            barcode = null;
            // Title falls back to the cleaned object name; barcode stays null for spawns without a
            // crate, and saved ink is then never matched to them.
            title = root != null ? CleanName(root.name) : "Item";
            if (root == null)
                return;
            // The root is either the Poolee itself or an entity that may sit below one.
            Poolee poolee = root.GetComponent<Poolee>();
            if (poolee == null)
                poolee = root.GetComponentInParent<Poolee>();
            if (poolee == null || poolee.SpawnableCrate == null)
                return;
            SpawnableCrate crate = poolee.SpawnableCrate;
            if (crate.Barcode != null)
                barcode = crate.Barcode.ID;
            if (!string.IsNullOrEmpty(crate.Title))
                title = crate.Title;
        }

        /// <summary>
        /// Example: "Pistol (Clone) [3]" becomes "Pistol". A " [" at index 0 is left in place.
        /// </summary>
        private static string CleanName(string name)
        {
            int bracket = name.IndexOf(" [");
            if (bracket > 0)
                name = name.Substring(0, bracket);
            return name.Replace("(Clone)", "").Trim();
        }

        private static bool IsPlayer(Transform t)
        {
            // With no rig loaded, nothing counts as the player.
            RigManager rig = Player.RigManager;
            return rig != null && t.IsChildOf(rig.transform);
        }
    }
}
