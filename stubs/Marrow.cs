// Stand-in for the game's Marrow assemblies: the components and crate data that tell which objects
// are items, of which kind, and which belong to the player. They carry no game logic.
using UnityEngine;

namespace Il2CppSLZ.Marrow
{
    public class Gun : MonoBehaviour
    {
    }

    public class Magazine : MonoBehaviour
    {
    }

    public class RigManager : MonoBehaviour
    {
    }

    public class Hand : MonoBehaviour
    {
    }
}

namespace Il2CppSLZ.Marrow.Interaction
{
    public class MarrowEntity : MonoBehaviour
    {
    }

    public class InteractableHost : MonoBehaviour
    {
    }
}

namespace Il2CppSLZ.Marrow.PuppetMasta
{
    public class PuppetMaster : MonoBehaviour
    {
    }
}

namespace Il2CppSLZ.Marrow.Warehouse
{
    public class Barcode
    {
        public string ID;
    }

    public class SpawnableCrate
    {
        public Barcode Barcode;
        public string Title;
    }
}

namespace Il2CppSLZ.Marrow.Pool
{
    using Il2CppSLZ.Marrow.Warehouse;

    /// <summary>Marks the root of a pooled spawn and the crate it came from.</summary>
    public class Poolee : MonoBehaviour
    {
        public SpawnableCrate SpawnableCrate;
    }
}
