// Stand-in for Il2CppInterop, which wraps the game's native arrays; here it is a plain managed
// array, so that FindObjectsOfType can hand back the type the mod reads.
namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppArrayBase<T>
    {
        private readonly T[] _items;

        public Il2CppArrayBase(T[] items)
        {
            _items = items;
        }

        public int Length => _items.Length;

        public T this[int index] => _items[index];
    }
}
