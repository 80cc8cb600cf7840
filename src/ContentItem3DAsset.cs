/*
 * Base for a granted item's 3D model. Load asks the asset bundle loader for the item's graphic and
 * reports success or failure through the callback. The animate-in and remove calls spawn and
 * return up to three optional effects from the "FX" pool. InitializeHolders must run before
 * OnAnimateIn, because the stationary effect is parented to the holder it supplies rather than to
 * this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CardDatabase.DataAccess;
using RainierClientSDK;
using LANNOLIX.Coroutines;
using UnityEngine;

public class ContentItem3DAsset : MonoBehaviour
{
    [SerializeField] protected AssetBundleGraphicLoader graphicsLoader;
    protected GrantedItem itemData;
    public GameObject introEffectTemplate;
    [SerializeField] private GameObject stationaryVFX;
    [SerializeField] private GameObject parentedVFX;
    private Transform _stationaryVFXTransform;
    protected Action<bool> _OnLoadComplete;
    private Transform _stationaryVFXObject;
    private Transform _parentedVFXObject;
    private Transform _introEffectObject;

    public virtual void InitializeHolders(Transform stationaryParent)
    {
        _stationaryVFXTransform = stationaryParent;
    }

    /// <summary>
    /// Success arrives through OnLoadSuccess using the stored callback, and failure through the
    /// lambda; when no loader is assigned neither runs, so the caller gets no reply.
    /// </summary>
    public virtual void Load(GrantedItem itemData, Action<bool> OnLoadComplete)
    {
        this.itemData = itemData;
        this._OnLoadComplete = OnLoadComplete;

        if (this.graphicsLoader != null)
        {            
            graphicsLoader.StartLoad(itemData.clientId, OnLoadSuccess, (id) =>
            {
                OnLoadComplete?.Invoke(false);
            }, true);            
        }
    }

    private IEnumerator OnLoadSuccess(string bundle)
    {
        _OnLoadComplete?.Invoke(true);
        yield break;
    }

    public virtual void OnAnimateIn()
    {
        if (introEffectTemplate != null)
        {
            _introEffectObject = PathologicalGames.PoolManager.Pools["FX"].Spawn(introEffectTemplate, transform);
            _CoreUtils.ParentAndClear(transform, _introEffectObject);
            // Spawned effects take this object's layer, so anything filtering by layer treats them
            // the same as the model.
            _introEffectObject.gameObject.SetLayerOnAll(this.gameObject.layer);
        }

        if(stationaryVFX)
        {
            // This effect stays in place while the model moves, because its parent is the holder
            // and not this transform.
            _stationaryVFXObject = PathologicalGames.PoolManager.Pools["FX"].Spawn(stationaryVFX, _stationaryVFXTransform);
            _CoreUtils.ParentAndClear(_stationaryVFXTransform, _stationaryVFXObject);
            _stationaryVFXObject.gameObject.SetLayerOnAll(this.gameObject.layer);
        }

        if(parentedVFX)
        {
            _parentedVFXObject = PathologicalGames.PoolManager.Pools["FX"].Spawn(parentedVFX, transform);
            _CoreUtils.ParentAndClear(transform, _parentedVFXObject);
            _parentedVFXObject.gameObject.SetLayerOnAll(this.gameObject.layer);
        }
    }

    public virtual void OnRemove()
    {
        if (_introEffectObject)
        {
            // Despawned effects are parented back under the FX manager's pool object.
            PathologicalGames.PoolManager.Pools["FX"].Despawn(_introEffectObject, ManagerSingleton<FXManager>.instance._FXPool.transform);
        }

        if(_stationaryVFXObject)
        {
            PathologicalGames.PoolManager.Pools["FX"].Despawn(_stationaryVFXObject, ManagerSingleton<FXManager>.instance._FXPool.transform);
        }

        if(_parentedVFXObject)
        {
            PathologicalGames.PoolManager.Pools["FX"].Despawn(_parentedVFXObject, ManagerSingleton<FXManager>.instance._FXPool.transform);
        }
    }
}
