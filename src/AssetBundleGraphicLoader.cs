/*
 * Loads one asset bundle by name through the asset bundle manager and hands it to a subclass to
 * display. StartLoad stores the requested name and callbacks, then runs LoadBundle on the shared
 * AnywhereCoroutine runner. LoadBundle either skips straight to completion when that bundle is
 * already in memory, or runs the manager's load as a second coroutine and waits on it. After the
 * wait, the stored loadedBundleName decides the outcome: a mismatch unloads the fetched bundle;
 * otherwise the subclass's OnLoadComplete runs, then the caller's success or failure callback.
 * EndLoaderCoroutines clears both coroutine handles and both callbacks, so one request's callbacks
 * are not carried into the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Coroutines;
using LANNOLIX.AssetBundleSystem;
using UnityEngine;

public abstract class AssetBundleGraphicLoader : MonoBehaviour {
	/// <summary>
	/// Success callback type; it returns an enumerator so LoadBundle can yield on it and wait for
	/// the caller's follow-up work.
	/// </summary>
	public delegate IEnumerator OnLoadCompleteDel( string bundle );

	/// <summary>
	/// Holds the current request's name as soon as StartLoad runs, not only after a finished load;
	/// LoadBundle compares against it after waiting. UnloadBundle resets it to null.
	/// </summary>
	protected string loadedBundleName;
	/// <summary>
	/// Read by LoadBundle after OnLoadComplete to choose the failure callback over the success
	/// callback.
	/// </summary>
	protected bool hasError;
	/// <summary>
	/// Handle of the LoadBundle coroutine started by StartLoad.
	/// </summary>
	private ICoroutineCommand ownLoaderCoroutine;
	/// <summary>
	/// Handle of the manager's load coroutine that LoadBundle waits on.
	/// </summary>
	private ICoroutineCommand managerLoaderCoroutine;
	private OnLoadCompleteDel onLoadComplete;
	private Action<string> onLoadFailure;
	private YieldCommandDelegate<string, bool> loadBundleDelegate;
	private YieldCommandDelegate<AssetBundleManager.LoadParams> loadAssetBundleDelegate;
	private LANNOLIX.Commands.CommandDelegate<AssetBundleManager.LoadParams> loadDependencyDelegate;
	protected string forcedAssetSuffix = "";
    /// <summary>
    /// Sent with every load request and every unload request this class makes to the manager.
    /// </summary>
    public string bundleKey = "";

	protected abstract IEnumerator OnLoadComplete( string loadedAssetName );
	protected abstract void OnLoadFailure( string failedLoadedBundleName );
	protected abstract void CleanUpGraphic( string unloadedBundleName );

	public string LoadedBundleName {
		get {
			return loadedBundleName;
		}
	}

	/// <summary>
	/// Copied into LoadParams.keepAlive on each full load.
	/// </summary>
	public virtual bool KeepAlive {
		get {
			return false;
		}
	}

	/// <summary>
	/// Seconds passed to the manager as timeoutInSeconds.
	/// </summary>
	public virtual int Timeout
	{
		get
		{
			return 30;
		}
	}

	/// <summary>
	/// StartLoad and LoadBundle fill in these delegates themselves if they are still null, so
	/// loading also works if StartLoad runs before Start or the manager appeared later.
	/// </summary>
	private void Start() {
		loadBundleDelegate = LoadBundle;

		if( AssetBundleManager.instance != null ) {
			loadAssetBundleDelegate = AssetBundleManager.instance.LoadAssetBundle;
		}
	}

	/// <summary>
	/// A null or empty name calls onLoadFail at once and leaves all state unchanged. If
	/// AnywhereCoroutine.Instance is null, the handle stays null and nothing loads, but the name
	/// and callbacks are still stored.
	/// </summary>
	public void StartLoad( string bundleName, OnLoadCompleteDel onLoadSuccess = null, Action<string> onLoadFail = null, bool allowSkipLoad = true ) {
		if( string.IsNullOrEmpty( bundleName ) ) {
			if( onLoadFail != null ) {
				onLoadFail.Invoke( bundleName );
			}

			return;
		}

		if( loadBundleDelegate == null ) {
			loadBundleDelegate = LoadBundle;
		}

		// Stops the running load first, so the old LoadBundle cannot reach the callbacks stored
		// below.
		if( this.loadedBundleName != null || this.ownLoaderCoroutine != null ) {
			EndLoaderCoroutines();
		}

		this.onLoadComplete = onLoadSuccess;
		this.onLoadFailure = onLoadFail;
		this.loadedBundleName = bundleName;
		this.ownLoaderCoroutine = AnywhereCoroutine.Instance?.Run( YieldCommand.Obtain<string, bool>( bundleName, allowSkipLoad, loadBundleDelegate ) );
	}

	public void SetForcedAssetSuffix( string suffix ) {
		forcedAssetSuffix = suffix;
	}

	public void ClearForcedAssetSuffix() {
		forcedAssetSuffix = "";
	}

	/// <summary>
	/// allowSkipLoad false forces a full manager load even when the bundle is already in memory.
	/// </summary>
	protected IEnumerator LoadBundle( string assetName, bool allowSkipLoad = true ) {
		// EndLoaderCoroutines runs after the callback because it clears the callback.
		if( AssetBundleManager.instance == null ) {
			onLoadFailure?.Invoke( assetName );
			EndLoaderCoroutines();
			yield break;
		}

		if( AnywhereCoroutine.Instance == null ) {
			onLoadFailure?.Invoke( assetName );
			EndLoaderCoroutines();
			yield break;
		}

		// We are already loaded and in memory!!
		if( assetName.Equals( loadedBundleName ) && IsLoaded()
			&& allowSkipLoad ) {
			// Skip path, taken only when the name still matches the request and IsLoaded is true;
			// the subclass applies the graphic before either callback runs.
			yield return OnLoadComplete( assetName );

			if (hasError)
			{
			    onLoadFailure?.Invoke(assetName);
			}
			else if (onLoadComplete != null)
			{
			    yield return onLoadComplete?.Invoke(assetName);
			}

			// false: the handles are only cleared, not stopped, because the coroutine being ended
			// is this one.
			EndLoaderCoroutines(false);
			yield break;
		}

		if (loadAssetBundleDelegate == null)
		{
		    loadAssetBundleDelegate = AssetBundleManager.instance.LoadAssetBundle;
		}

        // The manager gets the parsed name; callbacks and loadedBundleName keep the unparsed one.
        string parsedName = this.ParseBundleName(assetName);

        // OnLoadStart runs as its own coroutine and is not waited on.
        AnywhereCoroutine.Instance.StartCoroutine(this.OnLoadStart(assetName));

		// We are loading a brand new bundle
		AssetBundleManager.LoadParams loadParams = new AssetBundleManager.LoadParams
		{
			bundleName = parsedName,
		    bundleKey = bundleKey,
            priority = 0,
            progressDelegate = null,
            keepAlive = KeepAlive,
            timeoutInSeconds = Timeout
        };

		this.managerLoaderCoroutine = AnywhereCoroutine.Instance.Run( YieldCommand.Obtain<AssetBundleManager.LoadParams>( loadParams, loadAssetBundleDelegate ) );

		// Checks the handle on each resume, because EndLoaderCoroutines can null it during the
		// wait.
		while(this.managerLoaderCoroutine != null && this.managerLoaderCoroutine.isExecuting)
		{
			yield return this.managerLoaderCoroutine;
		}

		this.managerLoaderCoroutine = null;

		// A different assetName has been requested to load. We don't need to activate!
		if(assetName != loadedBundleName )
		{
			// Reached when loadedBundleName changed during the wait, for example UnloadBundle set
			// it to null; the fetched bundle is released instead of shown.
			AssetBundleManager.instance.UnloadAssetBundle(parsedName, bundleKey: bundleKey, clearKeepAlive: false, forceUnload: false, removeInstances: true);
		}
		else if( IsLoaded() )
		{
            yield return OnLoadComplete(assetName);

			if(hasError)
			{
				onLoadFailure?.Invoke(assetName);
			}
			else if (onLoadComplete != null)
			{
			    yield return onLoadComplete?.Invoke(assetName);
			}
		}
		else
		{
			// The manager finished, but the bundle is not in memory, so the subclass hook runs
			// first and then the caller's callback.
			OnLoadFailure( assetName );
			onLoadFailure?.Invoke( assetName );
		}

		EndLoaderCoroutines(false);
	}

	/// <summary>
	/// Both failure hooks run before EndLoaderCoroutines, because it drops the callback;
	/// loadedBundleName is left set.
	/// </summary>
	public void StopLoad() {
		if( !string.IsNullOrEmpty( this.loadedBundleName ) ) {
			this.OnLoadFailure( this.loadedBundleName );
			this.onLoadFailure?.Invoke(this.loadedBundleName);
		}
		this.EndLoaderCoroutines();
	}

    protected virtual IEnumerator OnLoadStart(string bundleName)
    {
        yield break;
    }

    protected virtual bool IsLoaded()
    {
        return AssetBundleManager.instance.IsAssetBundleLoaded(this.ParseBundleName(loadedBundleName));
    }

    /// <summary>
    /// The 'this' test is false for a destroyed Unity object. CleanUpGraphic and clearing the name
    /// happen even without a manager; running coroutines are not stopped.
    /// </summary>
    public void UnloadBundle(bool clearKeepAlive = false, bool forceUnload = false, bool removeInstances = true) {
		if(this && !string.IsNullOrEmpty(loadedBundleName)) {
			if (AssetBundleManager.instance) {
				AssetBundleManager.instance.UnloadAssetBundle(this.ParseBundleName(loadedBundleName), bundleKey: bundleKey, clearKeepAlive: clearKeepAlive, forceUnload: forceUnload, removeInstances: removeInstances);
			}

			CleanUpGraphic( loadedBundleName );
			// Clearing the name forces the next StartLoad to do a full load of the same bundle.
			this.loadedBundleName = null;
		}
	}

	/// <summary>
	/// stop false only forgets the handles, for use from inside the coroutine being ended.
	/// </summary>
	public void EndLoaderCoroutines(bool stop = true) {
		if(this.managerLoaderCoroutine != null) {
			if(stop) {
				this.managerLoaderCoroutine.Stop();
			}
			this.managerLoaderCoroutine = null;
		}

		if(this.ownLoaderCoroutine != null) {
			if(stop) {
				this.ownLoaderCoroutine.Stop();
			}
			this.ownLoaderCoroutine = null;
		}

		this.onLoadComplete = null;
		this.onLoadFailure = null;
	}

    /// <summary>
    /// Null means no dependencies, which AreDependenciesLoaded treats as all loaded.
    /// </summary>
    protected virtual List<string> GetBundleDependencies() {
        return null;
    }

    protected virtual bool AreDependenciesLoaded() {
        var dependencies = this.GetBundleDependencies();
        if(dependencies == null) {
            return true;
        }

        foreach(var dep in dependencies) {
            if(!AssetBundleManager.instance.IsAssetBundleLoaded(dep)) {
                return false;
            }
        }

        return true;
    }

    protected virtual void OnDependencyLoadComplete() {
        
    }

    /// <summary>
    /// Parses the bundle name to ensure that it can properly be loaded.
    /// </summary>
    /// <returns>The bundle name.</returns>
    /// <param name="fullName">Original full name.</param>
    public virtual string ParseBundleName(string fullName) {
        // Identity by default; subclasses map a requested name to a real bundle name.
        return fullName;
    }
}
