/*
 * Holds one tracked item root in the world, with its spawn details and the strokes drawn on it.
 * ClearStrokes destroys each stroke and then empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WritingSystem
{
    public class LiveItem
    {
        public Transform Root;
        public int RootId;
        public string Barcode;
        public string Title;
        public ItemKind Kind;
        public readonly List<Stroke> Strokes = new List<Stroke>();
        /// <summary>
        /// Set once saved ink has been considered for this item, so it is not applied twice.
        /// </summary>
        public bool SavedChecked;
        /// <summary>False once the Root was destroyed (pool despawn, level change).</summary>
        public bool IsAlive => Root != null;

        public void ClearStrokes()
        {
            for (int i = 0; i < Strokes.Count; i++)
                Strokes[i].Destroy();
            Strokes.Clear();
        }
    }
}
