// Replacement for the PoolManager plug-in: the spawned and despawned instances of one prefab.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public class PrefabPool
    {
        public Transform prefab;
        public SpawnPool spawnPool;
        public int preloadAmount = 1;
        public bool preloadTime;
        public int preloadFrames = 2;
        public bool limitInstances;
        public int limitAmount = 100;
        public bool limitFIFO;
        /// <summary>
        /// Nothing in this stub culls despawned instances, so it keeps them all; with cullDespawned
        /// set, the plug-in destroys the extra ones.
        /// </summary>
        public bool cullDespawned;

        internal readonly List<Transform> spawned = new List<Transform>();
        internal readonly List<Transform> despawned = new List<Transform>();
        int created;

        public PrefabPool(Transform prefab)
        {
            this.prefab = prefab;
        }

        internal int TotalCount => spawned.Count + despawned.Count;

        internal void AddDespawned()
        {
            Transform inst = Create();
            inst.gameObject.SetActive(false);
            despawned.Add(inst);
        }

        internal Transform SpawnInstance()
        {
            spawned.RemoveAll(t => t == null);
            despawned.RemoveAll(t => t == null);
            Transform inst;
            if (despawned.Count > 0)
            {
                inst = despawned[0];
                despawned.RemoveAt(0);
            }
            else if (limitInstances && spawned.Count >= limitAmount)
            {
                if (!limitFIFO) return null;
                inst = spawned[0];
                spawned.RemoveAt(0);
                inst.gameObject.SetActive(false);
            }
            else inst = Create();
            spawned.Add(inst);
            return inst;
        }

        internal void DespawnInstance(Transform inst)
        {
            spawned.Remove(inst);
            if (inst != null) despawned.Add(inst);
        }

        Transform Create()
        {
            Transform inst = Object.Instantiate(prefab, spawnPool.group);
            inst.name = prefab.name + (++created).ToString("000");
            return inst;
        }
    }
}
