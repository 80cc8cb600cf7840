// Replacement for the PoolManager plug-in: a pool that spawns real GameObjects and keeps despawned ones for reuse.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public class SpawnPool : MonoBehaviour, IEnumerable<Transform>
    {
        public string poolName = "";
        public bool matchPoolLayer;
        [System.NonSerialized] bool keepOnLoad;
        [System.NonSerialized] List<PrefabPool> prefabPools;

        public bool dontDestroyOnLoad
        {
            get => keepOnLoad;
            set
            {
                keepOnLoad = value;
                if (value) DontDestroyOnLoad(gameObject);
            }
        }

        public Transform group => transform;
        public List<PrefabPool> PrefabPools => prefabPools ??= new List<PrefabPool>();

        void Awake()
        {
            if (string.IsNullOrEmpty(poolName))
                poolName = name.EndsWith("Pool") ? name.Substring(0, name.Length - 4) : name;
            PoolManager.Pools.Add(this);
        }

        void OnDestroy() => PoolManager.Pools.Remove(this);

        public void CreatePrefabPool(PrefabPool prefabPool)
        {
            if (prefabPool == null || prefabPool.prefab == null || GetPrefabPool(prefabPool.prefab) != null) return;
            prefabPool.spawnPool = this;
            PrefabPools.Add(prefabPool);
            if (prefabPool.preloadTime && prefabPool.preloadFrames > 1 && isActiveAndEnabled) StartCoroutine(Preload(prefabPool));
            else for (int i = prefabPool.TotalCount; i < prefabPool.preloadAmount; i++) prefabPool.AddDespawned();
        }

        IEnumerator Preload(PrefabPool prefabPool)
        {
            int perFrame = Mathf.Max(1, Mathf.CeilToInt(prefabPool.preloadAmount / (float)prefabPool.preloadFrames));
            while (prefabPool.TotalCount < prefabPool.preloadAmount)
            {
                for (int i = 0; i < perFrame && prefabPool.TotalCount < prefabPool.preloadAmount; i++) prefabPool.AddDespawned();
                yield return null;
            }
        }

        public PrefabPool GetPrefabPool(Transform prefab) => PrefabPools.Find(p => p.prefab == prefab);
        public PrefabPool GetPrefabPool(GameObject prefab) => prefab == null ? null : GetPrefabPool(prefab.transform);

        public Transform Spawn(Transform prefab) => Spawn(prefab, prefab.position, prefab.rotation, null);
        public Transform Spawn(Transform prefab, Transform parent) => Spawn(prefab, parent, true);
        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot) => Spawn(prefab, pos, rot, null);
        public Transform Spawn(GameObject prefab, Transform parent) => Spawn(prefab.transform, parent);

        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent)
        {
            Transform inst = Spawn(prefab, parent, false);
            if (inst != null)
            {
                inst.position = pos;
                inst.rotation = rot;
            }
            return inst;
        }

        /// <summary>
        /// No OnSpawned message is broadcast to the instance, unlike the plug-in, which sends one
        /// on each spawn.
        /// </summary>
        Transform Spawn(Transform prefab, Transform parent, bool keepPrefabLocal)
        {
            PrefabPool prefabPool = GetPrefabPool(prefab);
            if (prefabPool == null)
            {
                prefabPool = new PrefabPool(prefab);
                CreatePrefabPool(prefabPool);
            }
            Transform inst = prefabPool.SpawnInstance();
            if (inst == null) return null;
            inst.SetParent(parent != null ? parent : group, false);
            if (keepPrefabLocal)
            {
                inst.localPosition = prefab.localPosition;
                inst.localRotation = prefab.localRotation;
            }
            inst.localScale = prefab.localScale;
            if (matchPoolLayer)
                foreach (Transform t in inst.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = gameObject.layer;
            inst.gameObject.SetActive(true);
            return inst;
        }

        public void Despawn(Transform instance) => Despawn(instance, group);

        /// <summary>
        /// No OnDespawned message is broadcast here, unlike the plug-in.
        /// </summary>
        public void Despawn(Transform instance, Transform parent)
        {
            PrefabPool prefabPool = PrefabPools.Find(p => p.spawned.Contains(instance));
            if (prefabPool == null)
            {
                Debug.LogWarning("SpawnPool " + poolName + ": " + (instance != null ? instance.name : "null") + " was not spawned by this pool.");
                return;
            }
            prefabPool.DespawnInstance(instance);
            if (instance == null) return;
            instance.gameObject.SetActive(false);
            instance.SetParent(parent != null ? parent : group, false);
        }

        public void Despawn(Transform instance, float seconds)
        {
            if (seconds <= 0f || !isActiveAndEnabled) Despawn(instance);
            else StartCoroutine(DespawnLater(instance, seconds));
        }

        IEnumerator DespawnLater(Transform instance, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (IsSpawned(instance)) Despawn(instance);
        }

        public bool IsSpawned(Transform instance) => instance != null && PrefabPools.Exists(p => p.spawned.Contains(instance));

        public IEnumerator<Transform> GetEnumerator()
        {
            foreach (PrefabPool p in PrefabPools.ToArray())
                foreach (Transform inst in p.spawned.ToArray())
                    if (inst != null) yield return inst;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void DespawnAll()
        {
            foreach (PrefabPool p in PrefabPools)
                foreach (Transform inst in p.spawned.ToArray()) Despawn(inst);
        }
    }
}
