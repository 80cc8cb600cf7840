/*
 * A serializable entry groups prefabs under one key and builds a PoolManager spawn pool named by
 * that key. Init must run first, because every spawn, despawn and custom pool call uses the
 * spawnPool field it sets. Init marks the pool to survive scene loads and creates a prefab pool
 * for each prefab with a nonzero initial amount. Spawning and template lookups index straight into
 * the prefabs array.
 */
using PathologicalGames;
using System;
using UnityEngine;

[Serializable]
public class ResourceItem
{
    public string key = "asset key";
    public ResourcePrefab[] prefabs;

    [HideInInspector]
    public SpawnPool spawnPool;

    public void Init()
    {
        // When pool creation returns null, Init stops here and spawnPool stays null.
        spawnPool = PoolManager.Pools.Create(key);
        if (spawnPool == null)
        {
            return;
        }

        spawnPool.dontDestroyOnLoad = true;

        // Pre-instantiate and initialize all the prefabs
        foreach (ResourcePrefab pr in prefabs)
        {
            // Only zero is skipped, so negative amounts still get a prefab pool.
            if (pr.initialAmount == 0)
            {
                continue; // Initial instances equals zero
            }

            // Preloading is on only for positive amounts, and preloadFrames is never below 1. An
            // amount of 5 preloads 5 instances with preloadFrames 5, while -3 turns preloading off
            // with preloadFrames 1.
            PrefabPool prefabPool = new PrefabPool(pr.prefabTemplate) {preloadAmount = pr.initialAmount, spawnPool = spawnPool, preloadTime = pr.initialAmount > 0, preloadFrames = Mathf.Max(pr.initialAmount, 1)};

            spawnPool.CreatePrefabPool(prefabPool);
        }
    }

    /// <summary>
    /// Overwrites the settings' prefab with the template at the index, then attaches the settings
    /// to this item's pool.
    /// </summary>
    public void CreateAdvancedPrefabPool(int index, PrefabPool poolSettings)
    {
        poolSettings.prefab = GetPrefabTemplate(index);
        CreateAdvancedPrefabPool(poolSettings);
    }

    public void CreateAdvancedPrefabPool(PrefabPool poolSettings)
    {
        poolSettings.spawnPool = spawnPool;
        spawnPool.CreatePrefabPool(poolSettings);
    }

    /// <summary>
    /// Returns null when the template has no component of type T.
    /// </summary>
    public T GetPrefabTemplate<T>(int index) where T : MonoBehaviour
    {
        return GetPrefabTemplate(index).GetComponent<T>();
    }

    public Transform GetPrefabTemplate(int index)
    {
        return prefabs[index].prefabTemplate;
    }

    public T SpawnPrefab<T>(int index, Transform parent = null) where T : MonoBehaviour
    {
        return SpawnPrefab(index, parent).GetComponent<T>();
    }

    /// <summary>
    /// An index outside the prefabs array throws before anything is spawned.
    /// </summary>
    public Transform SpawnPrefab(int index, Transform parent = null)
    {
        return spawnPool.Spawn(GetPrefabTemplate(index), parent);
    }

    /// <summary>
    /// The despawned instance is parented back under the pool's own transform.
    /// </summary>
    public void DespawnPrefabAndReturnToPool(Transform instance)
    {
        spawnPool.Despawn(instance, spawnPool.transform);
    }
}

/// <summary>
/// One pooled prefab: a display name, how many instances to preload, and the template transform to
/// copy.
/// </summary>
[Serializable]
public class ResourcePrefab
{
    public string friendlyName = "PrefabResource";
    public int initialAmount;
    public Transform prefabTemplate;
}
