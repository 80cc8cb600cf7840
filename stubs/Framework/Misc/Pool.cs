// Replacement for the maker's pooling library: a pool that hands out recycled objects or makes new ones.
using System.Collections.Generic;

namespace LANNOLIX.Pools
{
    public class Pool<T> where T : class, new()
    {
        private readonly Stack<T> free = new Stack<T>();

        public Pool(int initialSize)
        {
            for (int i = 0; i < initialSize; i++)
                free.Push(new T());
        }

        /// <summary>A recycled object (destroyed engine objects are skipped), else a new one.</summary>
        public T Obtain()
        {
            while (free.Count > 0)
            {
                T item = free.Pop();
                if (item is UnityEngine.Object o && !o)
                    continue;
                return item;
            }
            return new T();
        }

        public void Recycle(T item)
        {
            if (item != null && !free.Contains(item))
                free.Push(item);
        }
    }
}
