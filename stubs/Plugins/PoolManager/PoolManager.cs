// Replacement for the PoolManager plug-in: the named pools, each a SpawnPool component on its own GameObject.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    public class SpawnPoolsDict
    {
        readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

        public SpawnPool this[string key] => Live(key, out SpawnPool pool) ? pool : throw new KeyNotFoundException("No SpawnPool named " + key);

        public bool ContainsKey(string poolName) => Live(poolName, out _);

        public bool TryGetValue(string poolName, out SpawnPool spawnPool) => Live(poolName, out spawnPool);

        public SpawnPool Create(string poolName)
        {
            if (Live(poolName, out SpawnPool existing))
            {
                Debug.LogError("A SpawnPool named " + poolName + " already exists.");
                return null;
            }
            var go = new GameObject(poolName + "Pool");
            SpawnPool pool = go.AddComponent<SpawnPool>();
            pool.poolName = poolName;
            pools[poolName] = pool;
            return pool;
        }

        internal void Add(SpawnPool pool)
        {
            if (!string.IsNullOrEmpty(pool.poolName) && !Live(pool.poolName, out _)) pools[pool.poolName] = pool;
        }

        internal void Remove(SpawnPool pool)
        {
            if (pool.poolName != null && pools.TryGetValue(pool.poolName, out SpawnPool p) && ReferenceEquals(p, pool)) pools.Remove(pool.poolName);
        }

        bool Live(string poolName, out SpawnPool pool)
        {
            if (poolName != null && pools.TryGetValue(poolName, out pool))
            {
                if (pool != null) return true;
                pools.Remove(poolName);
            }
            pool = null;
            return false;
        }
    }
}
