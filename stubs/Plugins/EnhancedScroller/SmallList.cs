// Replacement for the EnhancedScroller plug-in: its small growable list.
namespace EnhancedUI
{
    /// <summary>
    /// Array-backed list, doubling when full; Clear resets used slots.
    /// </summary>
    public class SmallList<T>
    {
        public T[] data = new T[4];
        public int Count;

        public T this[int i]
        {
            get => data[i];
            set => data[i] = value;
        }

        public void Add(T item)
        {
            if (Count == data.Length) System.Array.Resize(ref data, data.Length * 2);
            data[Count++] = item;
        }

        public void Clear()
        {
            System.Array.Clear(data, 0, Count);
            Count = 0;
        }
    }
}
