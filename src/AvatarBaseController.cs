using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Localization.Api;
using LANNOLIX.Commands;
using SharedLogicUtils.DataTypes;

/// <summary>
/// Only one coroutine of each kind (loader, slot load, texture swap, model swap, pose) is tracked
/// at a time. Starting a new one first stops the previous one of that kind through the matching
/// Stop helper.
/// </summary>
public class AvatarBaseController : MonoBehaviour
{
	private const string idleAnimName = "idle";
	/// <summary>
	/// Compared against shortNameHash of layer 0 in the pose and emote waits, so the animator's
	/// idle state on that layer must be named exactly "idle".
	/// </summary>
	private static readonly int idleAnimhash = Animator.StringToHash(idleAnimName);
	public Vector3 _avatarMaleOffset;
	public Vector3 _avatarFemaleOffset;
	/// <summary>
	/// Found in Start, either as a child component or on a child object named "CameraController".
	/// Both loaders read its _cameraViewMode when they finish, so it must exist before any load
	/// completes.
	/// </summary>
	private AvatarCameraController _localAvatarCameraController;
	private Transform _avatarHolder;
	private Transform _avatarRoot;
	/// <summary>
	/// The most recent instance from SpawnTempItem, or the NPC instance. ClearSpawnedItem only
	/// despawns it while it is detached or not yet stored in the model map, so a part that an
	/// interrupted load left behind is returned to the pool before the next spawn.
	/// </summary>
	private Transform _spawnedItem;
	/// <summary>
	/// Hair spawned as part of a hat swap, tracked apart from _spawnedItem so that the next hat
	/// swap can despawn a copy that never got registered as the HairStyle part.
	/// </summary>
	private Transform _spawnedHair;
	/// <summary>
	/// Animator of the Gender part. Its runtimeAnimatorController is copied onto every other part
	/// so that all parts have the same states to play.
	/// </summary>
	private Animator _currentMainAnimator;
	private Renderer _currentMainRenderer;
	private Renderer _currentGlassesRenderer;
	private Renderer _currentHairRenderer;
	/// <summary>
	/// Normalized layer-0 time of the main animator, captured before a part is replaced and then
	/// replayed on every part so that a new part starts on the same frame as the rest.
	/// </summary>
	private float _currentAnimatorTime;
	/// <summary>
	/// RemoveAvatarItem parks the removed hat here and sets the flag below instead of despawning
	/// it. The hair swap it starts then despawns the hat only after the hat-free hair has its
	/// textures, so the hat stays visible until then.
	/// </summary>
	private Transform _queuedItemToDespawn;
	private bool _currentHatQueuedToDespawn;
	private string _currentPosePlayingID;
	/// <summary>
	/// -1 means no slot is loading. The slot coroutines set this to their slot, LoadAvatarItem
	/// resets it, and ForceDefaults reads it to pick which slot to restart.
	/// </summary>
	private SharedSDKUtils.AvatarCustomizationType _currentlyLoadingType = (SharedSDKUtils.AvatarCustomizationType)(-1);
	/// <summary>
	/// Handle of the running per-slot coroutine. Each slot coroutine clears it on every exit path,
	/// and LoadAvatarItem yields on it to wait for the slot.
	/// </summary>
	private Coroutine _loadCoroutine;
	private Coroutine _avatarLoaderCoroutine;
	private Coroutine _swapTextureCoroutine;
	private Coroutine _swapModelAndTextureCoroutine;
	private Coroutine _currentPoseAnimationCoroutine;
	private SharedSDKUtils.AvatarLookType _currentGender;
	private Transform _cameraAnimationAttachmentNode;
	/// <summary>
	/// The dictionary given to the last LoadAvatar call, held by reference and not copied. Slot
	/// coroutines write substituted and default ids back into it, and ForceDefaults restarts a slot
	/// from it.
	/// </summary>
	private Dictionary<SharedSDKUtils.AvatarCustomizationType, string> _currentLoadedObjects = new Dictionary<SharedSDKUtils.AvatarCustomizationType, string>();
	/// <summary>
	/// Asset id shown in each slot. IsCurrentlyAssigned compares against it, so asking for the id
	/// already shown skips the reload.
	/// </summary>
	private Dictionary<SharedSDKUtils.AvatarCustomizationType, string> _currentAvatarStringDictionary = new Dictionary<SharedSDKUtils.AvatarCustomizationType, string>();
	/// <summary>
	/// Spawned part for each slot. AssignDictionary despawns the previous occupant before storing a
	/// new one, and CurrentlyWearingHat only tests whether the Hat key is present.
	/// </summary>
	private Dictionary<SharedSDKUtils.AvatarCustomizationType, Transform> _currentAvatarModelDictionary = new Dictionary<SharedSDKUtils.AvatarCustomizationType, Transform>();
	/// <summary>
	/// Animator for each slot. A value can be null when a part has no Animator, so every loop over
	/// this map checks the value before using it.
	/// </summary>
	private Dictionary<SharedSDKUtils.AvatarCustomizationType, Animator> _currentAvatarAnimatorDictionary = new Dictionary<SharedSDKUtils.AvatarCustomizationType, Animator>();

	// PROPERTIES: -------------------------------------------------------------

	protected virtual string _avatarLayer { get { return "Avatar"; } }
	protected virtual bool _isPlayer { get { return true; } }
	/// <summary>
	/// Set by LoadNpcAvatar and cleared by UnloadNpc.
	/// </summary>
	public bool _isNPC { get; private set; }
	/// <summary>
	/// Becomes true only when a loader coroutine runs to its end. Both unload methods reset it.
	/// </summary>
	public bool IsLoaded { get; private set; }

	// PUBLIC METHODS: ---------------------------------------------------------

	public virtual void Start()
	{
		// An existing controller is switched off at startup. The fallback lookup by the
		// "CameraController" name does not call SetCamera.
		_localAvatarCameraController = GetComponentInChildren<AvatarCameraController>();
		if (_localAvatarCameraController)
		{
			_localAvatarCameraController.SetCamera(false);
		}
		else
		{
			GameObject camController = _CoreUtils.FindChildByName(gameObject, "CameraController");
			if (camController)
			{
				_localAvatarCameraController = camController.GetComponent<AvatarCameraController>();
			}
		}

		// Loaders later move _avatarHolder and spawn every part under _avatarRoot, so both
		// children must be found here.
		_avatarHolder = _CoreUtils.FindTransformChildByName(gameObject, "AvatarHolder");
		_avatarRoot = _CoreUtils.FindTransformChildByName(_avatarHolder.gameObject, "AvatarRoot");
	}

	/// <summary>
	/// Does nothing if there is no Gender entry. Otherwise it stores the dictionary and derives
	/// _currentGender from the Gender id, which SetCameraViewMode later uses for its male flag. It
	/// then replaces any running loader and returns when the new one finishes.
	/// </summary>
	public IEnumerator LoadAvatar(Dictionary<SharedSDKUtils.AvatarCustomizationType, string> loadObjects)
	{
		// Gender type is required; set before player load begins.
		if (!loadObjects.TryGetValue(SharedSDKUtils.AvatarCustomizationType.Gender, out string assetName))
		{
			yield break;
		}
		_currentLoadedObjects = loadObjects;
		_currentGender = Outfit.ItemToAvatarLookType(assetName);

		StopAvatarLoaderCoroutine();
		// Assigning inside the yield keeps the handle so StopAvatarLoaderCoroutine can cancel this
		// loader, and yielding it makes the caller wait for it.
		yield return _avatarLoaderCoroutine = StartCoroutine(IE_LoadAvatar(loadObjects));
	}

	public IEnumerator LoadNpcAvatar(string npc)
	{
		// The NPC flag and gender are set before the previous loader is stopped, so they change
		// even if the old load was still running.
		_isNPC = true;
		_currentGender = Outfit.ItemToAvatarLookType(npc);

		StopAvatarLoaderCoroutine();
		yield return _avatarLoaderCoroutine = StartCoroutine(IE_LoadNpcAvatar(npc));
	}

	/// <summary>
	/// Returns every registered part to the "Avatar" pool, parented back under the ResourceManager
	/// pool transform. It then empties the model and id maps, so IsCurrentlyAssigned fails for
	/// every slot on the next load and everything is reloaded. The animator map is not cleared
	/// here; later loads overwrite its entries slot by slot.
	/// </summary>
	public void UnloadAvatar()
	{
		foreach (KeyValuePair<SharedSDKUtils.AvatarCustomizationType, Transform> itemTransforms in _currentAvatarModelDictionary)
		{
			Transform despawnAvatarPart = itemTransforms.Value;
			if (despawnAvatarPart)
			{
				PoolManager.Pools["Avatar"].Despawn(despawnAvatarPart, ManagerSingleton<ResourceManager>.instance._AvatarPool.transform);
			}
		}

		_currentAvatarModelDictionary.Clear();
		_currentAvatarStringDictionary.Clear();

		IsLoaded = false;
	}

	public void UnloadNpc()
	{
		// Coroutines are stopped first so that a half-finished NPC load cannot parent a new
		// instance after this cleanup.
		StopAllLoadCoroutines();

		// Iterate through and destroy any npc that this component may be containing.
		foreach (Transform childTransform in _avatarRoot.transform)
		{
			// NPC instances come from Instantiate rather than the pool, so they are destroyed.
			// They are found by an "npc" substring in the object name, which Instantiate takes
			// from the prefab name plus "(Clone)".
			if (childTransform.gameObject.name.Contains("npc"))
			{
				Destroy(childTransform.gameObject);
			}
		}
		_isNPC = false;

		IsLoaded = false;
	}

	private IEnumerator IE_LoadAvatar(Dictionary<SharedSDKUtils.AvatarCustomizationType, string> loadObjects)
	{
		// The holder is moved 1000 units up while the parts stream in, and SetHolderLayerAndPos
		// puts it back at zero once all slots are done.
		_avatarHolder.localPosition = new Vector3(0, 1000, 0);

		// mandatory load face
		yield return LoadAvatarItem(SharedSDKUtils.AvatarCustomizationType.Gender, loadObjects);

		// mandatory load hair
		yield return LoadAvatarItem(SharedSDKUtils.AvatarCustomizationType.HairStyle, loadObjects);

		// The keys are copied because slot coroutines write substituted ids into loadObjects
		// during the loop, and writing to a Dictionary while enumerating its Keys can invalidate
		// the enumerator. Gender goes first because it sets _currentMainAnimator, whose controller
		// later parts copy. HairStyle goes second because its coroutine also loads the hat.
		List<SharedSDKUtils.AvatarCustomizationType> keys = new List<SharedSDKUtils.AvatarCustomizationType>(loadObjects.Keys);
		foreach (SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex in keys)
		{
			// skip first two types since they are mandatory
			if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Gender ||
				avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.HairStyle)
			{
				continue;
			}

			// skip load of common types
			if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Hat ||
				ManagerSingleton<AvatarManager>.instance.IsPhraseCategory(avatarCustomizationIndex) ||
				!ManagerSingleton<AvatarManager>.instance.IsCoreCustomizableItem(avatarCustomizationIndex))
			{
				continue;
			}

			// Hat was already handled by the hair coroutine. Phrase categories, and slots that
			// AvatarManager does not mark as core customizable, are never spawned by this loader.
			yield return LoadAvatarItem(avatarCustomizationIndex, loadObjects);
		}

		// Once every slot is in place, the layer and position are restored, every animator gets
		// the current view mode and all parts restart together at _currentAnimatorTime.
		// ClearForceDefault runs only after all slots, so a forced-default request covers the
		// whole avatar.
		SetHolderLayerAndPos();
		SwapAvatarAnimations(_localAvatarCameraController._cameraViewMode);
		SyncronizeAvatar(_currentAnimatorTime);

		ManagerSingleton<AvatarManager>.instance.CloseSwapItems();
		ManagerSingleton<AvatarManager>.instance.ClearForceDefault();

		_avatarLoaderCoroutine = null;

		IsLoaded = true;
	}

	/// <summary>
	/// Does nothing if loadObjects has no entry for the slot. Otherwise it dispatches the slot's
	/// coroutine and waits on the handle. It then resets _currentlyLoadingType so that
	/// ForceDefaults no longer targets this slot.
	/// </summary>
	private IEnumerator LoadAvatarItem(SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex, Dictionary<SharedSDKUtils.AvatarCustomizationType, string> loadObjects)
	{
		if (!loadObjects.TryGetValue(avatarCustomizationIndex, out string itemList))
		{
			yield break;
		}

		SetLoadCoroutine(avatarCustomizationIndex, itemList, loadObjects);

		if (_loadCoroutine != null)
		{
			yield return _loadCoroutine;
		}

		_currentlyLoadingType = (SharedSDKUtils.AvatarCustomizationType)(-1);
	}

	/// <summary>
	/// Reports the model actually available through response(useFallback, name). An already cached
	/// model, or one that loaded normally, gives (false, itemList). If AvatarManager had to put in
	/// its default model, the callback gets _finalModelLoaded as the name and fallback textures
	/// unless _forceDefaultModel is set. For example, a missing "cap_a-001" replaced by default
	/// model X with forcing off yields (true, X).
	/// </summary>
	private IEnumerator LoadAvatarModel(string itemList, SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex, UnityEngine.Events.UnityAction<bool, string> response)
	{
		if (!ManagerSingleton<AvatarManager>.instance.DoesAvatarModelExist(itemList))
		{
			ManagerSingleton<AvatarManager>.instance.LoadAvatarModelTransform(itemList, avatarCustomizationIndex);
			// AvatarManager loads one bundle model at a time and signals completion only through
			// this flag, so it is polled once per frame.
			while (ManagerSingleton<AvatarManager>.instance._loadingBundleModel)
			{
				yield return null;
			}

			if (ManagerSingleton<AvatarManager>.instance._defaultModelWasLoaded)
			{
				response?.Invoke(!ManagerSingleton<AvatarManager>.instance._forceDefaultModel, ManagerSingleton<AvatarManager>.instance._finalModelLoaded);
				yield break;
			}
		}
		response?.Invoke(false, itemList);
	}

	/// <summary>
	/// Generic slot load. The callback overwrites both itemList and the slot's entry in loadObjects
	/// with the name really loaded, so the stored dictionary names the substitute. An empty name or
	/// a missing model transform ends the load without touching the slot's current part.
	/// </summary>
	private IEnumerator IE_LoadAvatarItem(string itemList, SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex, Dictionary<SharedSDKUtils.AvatarCustomizationType, string> loadObjects)
	{
		// Set before any waiting so that a ForceDefaults call during the model load restarts this
		// slot.
		_currentlyLoadingType = avatarCustomizationIndex;
		if (IsCurrentlyAssigned(avatarCustomizationIndex, itemList))
		{
			_loadCoroutine = null;
			yield break;
		}

		bool useFallbackTexture = false;

		yield return LoadAvatarModel(itemList, avatarCustomizationIndex, (bool useFallback, string itemName) =>
		{
			useFallbackTexture = useFallback;
			itemList = itemName;
			loadObjects[avatarCustomizationIndex] = itemList;
		});

		if (string.IsNullOrEmpty(itemList))
		{
			_loadCoroutine = null;
			yield break;
		}

		Transform currentModelTransform = ManagerSingleton<AvatarManager>.instance.GetAvatarModelTransform(itemList);
		if (!currentModelTransform)
		{
			_loadCoroutine = null;
			yield break;
		}

		// Despawns a part that an interrupted earlier load spawned but never registered, before
		// spawning the new one.
		ClearSpawnedItem();
		Transform tempSpawnedItem = SpawnTempItem(currentModelTransform);

		SetAnimator(tempSpawnedItem, avatarCustomizationIndex);

		Renderer ren = tempSpawnedItem.GetComponentInChildren<Renderer>();
		if (ren)
		{
			if (useFallbackTexture)
			{
				AssignDefaultTextures(tempSpawnedItem, avatarCustomizationIndex);
			}
			else
			{
				yield return ManagerSingleton<AvatarManager>.instance.LoadModelTexture(itemList, false);
				// Color.black is ignored here because the hair-color override is off. When the
				// texture applies, SetRendererData sets the material color to white instead.
				SetRendererData(ren, itemList, loadObjects, Color.black);
			}
		}
		// AssignDictionary despawns the part this slot held before, so the old and new parts
		// overlap only within this frame.
		AssignDictionary(avatarCustomizationIndex, tempSpawnedItem, itemList);

		_loadCoroutine = null;
	}

	/// <summary>
	/// Loads the face/body model for the Gender slot. It follows the same steps as
	/// IE_LoadAvatarItem but also makes the new part's animator the main animator and loads its
	/// controller before other parts copy it. It loads both primary and secondary textures, keeps
	/// the renderer that eyes and eyebrows draw onto, and finds the camera attachment node. This
	/// coroutine never clears _loadCoroutine itself; IE_SetAvatarEyebrows, yielded inline at the
	/// end, does that.
	/// </summary>
	private IEnumerator IE_LoadAvatarFace(string itemList, Dictionary<SharedSDKUtils.AvatarCustomizationType, string> loadObjects)
	{
		_currentlyLoadingType = SharedSDKUtils.AvatarCustomizationType.Gender;
		if (IsCurrentlyAssigned(SharedSDKUtils.AvatarCustomizationType.Gender, itemList))
		{
			_loadCoroutine = null;
			yield break;
		}

		bool useFallbackTexture = false;

		yield return LoadAvatarModel(itemList, SharedSDKUtils.AvatarCustomizationType.Gender, (bool useFallback, string itemName) =>
		{
			useFallbackTexture = useFallback;
			itemList = itemName;
			loadObjects[SharedSDKUtils.AvatarCustomizationType.Gender] = itemList;
		});

		if (string.IsNullOrEmpty(itemList))
		{
			_loadCoroutine = null;
			yield break;
		}

		Transform currentModelTransform = ManagerSingleton<AvatarManager>.instance.GetAvatarModelTransform(itemList);
		if (!currentModelTransform)
		{
			_loadCoroutine = null;
			yield break;
		}

		ClearSpawnedItem();
		Transform tempSpawnedItem = SpawnTempItem(currentModelTransform);
		_currentMainAnimator = tempSpawnedItem.GetComponentInChildren<Animator>();
		// The controller is fetched by the same id as the model, so a substituted model also gets
		// the substitute's controller.
		yield return StartCoroutine(IE_LoadAnimatorController(_currentMainAnimator, itemList));
		_currentAvatarAnimatorDictionary[SharedSDKUtils.AvatarCustomizationType.Gender] = _currentMainAnimator;

		// With fallback textures nothing is fetched; AssignDefaultTextures below fills every
		// material from AvatarManager's defaults instead.
		if (!useFallbackTexture)
		{
			yield return ManagerSingleton<AvatarManager>.instance.LoadModelTexture(itemList, false);
			yield return ManagerSingleton<AvatarManager>.instance.LoadModelTexture(itemList, true);
		}
		Renderer ren = tempSpawnedItem.GetComponentInChildren<Renderer>();
		if (ren != null)
		{
			if (useFallbackTexture)
			{
				AssignDefaultTextures(tempSpawnedItem, SharedSDKUtils.AvatarCustomizationType.Gender);
			}
			else
			{
				_currentMainRenderer = ren;
				SetRendererDataAvatarModel(ren, itemList);
			}
		}
		AssignDictionary(SharedSDKUtils.AvatarCustomizationType.Gender, tempSpawnedItem, itemList);

		SetAttachmentAnimationNode(GetCurrentAvatarModelTransform(SharedSDKUtils.AvatarCustomizationType.Gender));
		// Yielded directly instead of started as its own coroutine, so it runs as part of this
		// coroutine.
		yield return IE_SetAvatarEyebrows(itemList);
	}

	/// <summary>
	/// Loads hair and then the hat, because the hair model picked depends on the hat. While a hat
	/// other than "none" is set, the hair id is rewritten by GetHairIDForHat into its hat variant.
	/// Any failure on the hair side still goes on to the hat load, and the hat coroutine clears
	/// _loadCoroutine when a hat id exists.
	/// </summary>
	private IEnumerator IE_LoadAvatarHair(string itemList, Dictionary<SharedSDKUtils.AvatarCustomizationType, string> loadObjects)
	{
		bool skipToHat = false;
		_currentlyLoadingType = SharedSDKUtils.AvatarCustomizationType.HairStyle;

		if (ManagerSingleton<AvatarManager>.instance._forceDefaultModel)
		{
			// Under forced defaults both ids are replaced. The default hat is looked up from the
			// already replaced hair id, and both values are written back to loadObjects.
			itemList = ManagerSingleton<AvatarManager>.instance.GetDefaultPlayerCustomization(SharedSDKUtils.AvatarCustomizationType.HairStyle, itemList);
			loadObjects[SharedSDKUtils.AvatarCustomizationType.HairStyle] = itemList;
			loadObjects[SharedSDKUtils.AvatarCustomizationType.Hat] = ManagerSingleton<AvatarManager>.instance.GetDefaultPlayerCustomization(SharedSDKUtils.AvatarCustomizationType.Hat, itemList);
		}

		// hatID stays null when there is no Hat entry, which skips the hat load at the end. A
		// "none" hat keeps the plain hair id.
		if (loadObjects.TryGetValue(SharedSDKUtils.AvatarCustomizationType.Hat, out string hatID) && !string.IsNullOrEmpty(hatID) && !hatID.Contains("none"))
		{
			itemList = GetHairIDForHat(itemList, hatID);
		}

		if (IsCurrentlyAssigned(SharedSDKUtils.AvatarCustomizationType.HairStyle, itemList))
		{
			skipToHat = true;
		}

		if (!skipToHat)
		{
			bool useFallbackTexture = false;

			yield return LoadAvatarModel(itemList, SharedSDKUtils.AvatarCustomizationType.HairStyle, (bool useFallback, string itemName) =>
			{
				// If the hair model was substituted, the hat is reset to the default for the
				// substitute hair, and the hair id is rebuilt for that hat unless the hat is
				// "none". Both are written back to loadObjects.
				if (!itemList.Equals(itemName))
				{
					useFallbackTexture = useFallback;
					hatID = ManagerSingleton<AvatarManager>.instance.GetDefaultPlayerCustomization(SharedSDKUtils.AvatarCustomizationType.Hat, itemName);
					itemList = !hatID.Contains("none") ? GetHairIDForHat(itemName, hatID) : itemName;
					loadObjects[SharedSDKUtils.AvatarCustomizationType.HairStyle] = itemList;
					loadObjects[SharedSDKUtils.AvatarCustomizationType.Hat] = hatID;
				}
			});

			if (string.IsNullOrEmpty(itemList))
			{
				skipToHat = true;
			}

			if (!skipToHat)
			{
				Transform currentModelTransform = ManagerSingleton<AvatarManager>.instance.GetAvatarModelTransform(itemList);
				if (!currentModelTransform)
				{
					// If no model transform is found, the part currently in the HairStyle slot is
					// removed, leaving the avatar without hair rather than showing the previous
					// style.
					RemoveAvatarItemInSlot(SharedSDKUtils.AvatarCustomizationType.HairStyle);
					skipToHat = true;
				}

				if (!skipToHat)
				{
					ClearSpawnedItem();
					Transform tempSpawnedItem = SpawnTempItem(currentModelTransform);

					Animator anim = tempSpawnedItem.GetComponentInChildren<Animator>();
					_currentAvatarAnimatorDictionary[SharedSDKUtils.AvatarCustomizationType.HairStyle] = anim;
					if (_currentMainAnimator && anim)
					{
						// The hair part plays the main animator's controller. Its animator entry
						// is stored even when null, and the loops skip null entries.
						anim.runtimeAnimatorController = _currentMainAnimator.runtimeAnimatorController;
					}

					if (!useFallbackTexture)
					{
						yield return ManagerSingleton<AvatarManager>.instance.LoadModelTexture(itemList, false);
					}
					Renderer ren = tempSpawnedItem.GetComponentInChildren<Renderer>();
					if (ren != null)
					{
						if (useFallbackTexture)
						{
							AssignDefaultTextures(tempSpawnedItem, SharedSDKUtils.AvatarCustomizationType.HairStyle);
						}
						else
						{
							_currentHairRenderer = ren;
							// The hair flag makes SetRendererData color the material from the
							// HairColor entry of loadObjects.
							SetRendererData(ren, itemList, loadObjects, Color.black, true);
						}
					}
					AssignDictionary(SharedSDKUtils.AvatarCustomizationType.HairStyle, tempSpawnedItem, itemList);
				}
			}
		}

		// Hat runs after hair and is yielded inline. Its coroutine clears _loadCoroutine; without
		// a hat, the line below does.
		if (!string.IsNullOrEmpty(hatID))
		{
			yield return IE_LoadAvatarHat(hatID, loadObjects);
			yield break;
		}
		_loadCoroutine = null;
	}

	/// <summary>
	/// Loads the hat part. A hat is never replaced by a substitute: if LoadAvatarModel reports a
	/// different name, nothing is spawned and loadObjects stays unchanged. A missing model
	/// transform removes the hat that is currently worn. Unlike the other slots, there is no
	/// fallback-texture branch; the texture is always requested.
	/// </summary>
	private IEnumerator IE_LoadAvatarHat(string itemList, Dictionary<SharedSDKUtils.AvatarCustomizationType, string> loadObjects)
	{
		_currentlyLoadingType = SharedSDKUtils.AvatarCustomizationType.Hat;

		if (ManagerSingleton<AvatarManager>.instance._forceDefaultModel)
		{
			itemList = ManagerSingleton<AvatarManager>.instance.GetDefaultPlayerCustomization(SharedSDKUtils.AvatarCustomizationType.Hat, itemList);
			loadObjects[SharedSDKUtils.AvatarCustomizationType.Hat] = itemList;
		}

		if (IsCurrentlyAssigned(SharedSDKUtils.AvatarCustomizationType.Hat, itemList))
		{
			_loadCoroutine = null;
			yield break;
		}

		bool assetFailedToLoad = false;

		yield return LoadAvatarModel(itemList, SharedSDKUtils.AvatarCustomizationType.Hat, (bool useFallback, string itemName) =>
		{
			assetFailedToLoad = !itemList.Equals(itemName);
		});

		if (assetFailedToLoad)
		{
			_loadCoroutine = null;
			yield break;
		}

		Transform currentModelTransform = ManagerSingleton<AvatarManager>.instance.GetAvatarModelTransform(itemList);
		if (!currentModelTransform)
		{
			RemoveAvatarItemInSlot(SharedSDKUtils.AvatarCustomizationType.Hat);
			_loadCoroutine = null;
			yield break;
		}

		ClearSpawnedItem();
		Transform tempSpawnedItem = SpawnTempItem(currentModelTransform);

		Animator anim = tempSpawnedItem.GetComponentInChildren<Animator>();
		_currentAvatarAnimatorDictionary[SharedSDKUtils.AvatarCustomizationType.Hat] = anim;
		if (_currentMainAnimator && anim)
		{
			anim.runtimeAnimatorController = _currentMainAnimator.runtimeAnimatorController;
		}
		yield return ManagerSingleton<AvatarManager>.instance.LoadModelTexture(itemList, false);
		Renderer ren = tempSpawnedItem.GetComponentInChildren<Renderer>();
		if (ren != null)
		{
			SetRendererData(ren, itemList, loadObjects, Color.black);
		}
		AssignDictionary(SharedSDKUtils.AvatarCustomizationType.Hat, tempSpawnedItem, itemList);

		_loadCoroutine = null;
	}

	/// <summary>
	/// Loads the glasses part. The frame and lens materials come from IE_SetAvatarLenses with
	/// Color.black and no forced override, so their colors come from the GlassesFrameColor entry in
	/// loadObjects or from the fixed defaults.
	/// </summary>
	private IEnumerator IE_LoadAvatarGlasses(string itemList, Dictionary<SharedSDKUtils.AvatarCustomizationType, string> loadObjects)
	{
		_currentlyLoadingType = SharedSDKUtils.AvatarCustomizationType.Glasses;
		if (IsCurrentlyAssigned(SharedSDKUtils.AvatarCustomizationType.Glasses, itemList))
		{
			_loadCoroutine = null;
			yield break;
		}

		bool useFallbackTexture = false;

		yield return LoadAvatarModel(itemList, SharedSDKUtils.AvatarCustomizationType.Glasses, (bool useFallback, string itemName) =>
		{
			useFallbackTexture = useFallback;
			itemList = itemName;
			loadObjects[SharedSDKUtils.AvatarCustomizationType.Glasses] = itemList;
		});

		if (string.IsNullOrEmpty(itemList))
		{
			_loadCoroutine = null;
			yield break;
		}

		Transform currentModelTransform = ManagerSingleton<AvatarManager>.instance.GetAvatarModelTransform(itemList);
		if (!currentModelTransform)
		{
			RemoveAvatarItemInSlot(SharedSDKUtils.AvatarCustomizationType.Glasses);
			_loadCoroutine = null;
			yield break;
		}

		ClearSpawnedItem();
		Transform tempSpawnedItem = SpawnTempItem(currentModelTransform);

		Animator anim = tempSpawnedItem.GetComponentInChildren<Animator>();
		_currentAvatarAnimatorDictionary[SharedSDKUtils.AvatarCustomizationType.Glasses] = anim;
		if (_currentMainAnimator && anim)
		{
			anim.runtimeAnimatorController = _currentMainAnimator.runtimeAnimatorController;
		}
		if (!useFallbackTexture)
		{
			yield return ManagerSingleton<AvatarManager>.instance.LoadModelTexture(itemList, false);
		}
		Renderer ren = tempSpawnedItem.GetComponentInChildren<Renderer>();
		if (ren != null)
		{
			if (useFallbackTexture)
			{
				AssignDefaultTextures(tempSpawnedItem, SharedSDKUtils.AvatarCustomizationType.Glasses);
			}
			else
			{
				_currentGlassesRenderer = ren;
				yield return StartCoroutine(IE_SetAvatarLenses(itemList, false, loadObjects, Color.black));
				yield return StartCoroutine(IE_SetAvatarLenses(itemList, true, loadObjects, Color.black));
			}
		}
		AssignDictionary(SharedSDKUtils.AvatarCustomizationType.Glasses, tempSpawnedItem, itemList);

		_loadCoroutine = null;
	}

	private IEnumerator IE_LoadNpcAvatar(string npc)
	{
		// Same hide-then-restore pattern as IE_LoadAvatar, but the whole NPC is one prefab loaded
		// by a single coroutine.
		_avatarHolder.localPosition = new Vector3(0, 1000, 0);

		StopLoadCoroutine();
		yield return _loadCoroutine = StartCoroutine(IE_LoadNpcAvatarItem(npc));

		SetHolderLayerAndPos();
		SwapAvatarAnimations(_localAvatarCameraController._cameraViewMode);
		SyncronizeAvatar(_currentAnimatorTime);

		_avatarLoaderCoroutine = null;

		IsLoaded = true;
	}

	/// <summary>
	/// The bundle name and the asset name are the same string. Any asset request error ends the
	/// load with nothing spawned and _loadCoroutine cleared.
	/// </summary>
	private IEnumerator IE_LoadNpcAvatarItem(string itemList)
	{
		yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams() { bundleName = itemList });

		var assetBundleRequest = new AssetBundleManager.AssetRequest<GameObject>()
		{
			bundleName = itemList,
			assetName = itemList
		};
		yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync<GameObject>(assetBundleRequest);
		if (assetBundleRequest.error != AssetBundleManager.AssetRequest.Error.NoError)
		{
			_loadCoroutine = null;
			yield break;
		}

		ClearSpawnedItem();
		// Instantiated rather than pooled, which is why UnloadNpc destroys NPC instances. Its
		// animator goes only into _currentMainAnimator and not into the slot animator map, and
		// PlayEmoteNpc drives it directly.
		Transform tempSpawnedItem = Instantiate(assetBundleRequest.asset).transform;
		_spawnedItem = tempSpawnedItem;
		_currentMainAnimator = tempSpawnedItem.GetComponentInChildren<Animator>();	// Animations are built-in
		Renderer ren = tempSpawnedItem.GetComponentInChildren<Renderer>();	// Rig is built-in
		if (ren != null)
		{
			_currentMainRenderer = ren;
		}
		_CoreUtils.ParentAndClear(_avatarRoot, tempSpawnedItem);

		_loadCoroutine = null;
	}

	/// <summary>
	/// Public entry for changing one slot at runtime. It cancels any texture swap and model swap in
	/// progress; cancelling a model swap also despawns the part that swap had spawned but not
	/// registered.
	/// </summary>
	public IEnumerator SwapAvatarModelAndTexture(SharedSDKUtils.AvatarCustomizationType slot, string assetName)
	{
		StopSwapTextureCoroutine();
		StopSwapModelAndTextureCoroutine();

		yield return _swapModelAndTextureCoroutine = StartCoroutine(IE_SwapAvatarModelAndTexture(slot, assetName));

		_swapModelAndTextureCoroutine = null;
	}

	/// <summary>
	/// Acts only when the slot holds a part. Most parts are despawned at once. A hat is parked in
	/// _queuedItemToDespawn, and the hat-free hair swap started below despawns it when that swap
	/// finishes; with no hair worn, the hat is despawned right away. The saved equipped item
	/// becomes "none", or assetName when useAssetName is set.
	/// </summary>
	private void RemoveAvatarItem(SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex, string assetName, bool useAssetName = false)
	{
		if (_currentAvatarModelDictionary.TryGetValue(avatarCustomizationIndex, out _queuedItemToDespawn))
		{
			if (avatarCustomizationIndex != SharedSDKUtils.AvatarCustomizationType.Hat)
			{
				PoolManager.Pools["Avatar"].Despawn(_queuedItemToDespawn, ManagerSingleton<ResourceManager>.instance._AvatarPool.transform);
				_queuedItemToDespawn = null;
				_currentHatQueuedToDespawn = false;
			}
			else
			{
				_currentHatQueuedToDespawn = true;
			}

			ClearTypeFromDictionaries(avatarCustomizationIndex);

			if (!useAssetName)
			{
				ManagerSingleton<AvatarManager>.instance.SetPlayerAvatarEquippedItem(avatarCustomizationIndex, "none");
			}
			else
			{
				ManagerSingleton<AvatarManager>.instance.SetPlayerAvatarEquippedItem(avatarCustomizationIndex, assetName);
			}

			if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Hat)
			{
				string currentHair = ManagerSingleton<AvatarManager>.instance.GetPlayerCustomization(SharedSDKUtils.AvatarCustomizationType.HairStyle);

				if (!currentHair.Contains("none"))
				{
					// Example: current hair "hair_long_red_03-001" splits on '_' into four pieces,
					// and the first three give "hair_long_red" as the hair to swap to.
					string tempHair = GetHairIDForRemovedHat(currentHair);
					StartCoroutine(SwapAvatarModelAndTexture(SharedSDKUtils.AvatarCustomizationType.HairStyle, tempHair));
				}
				else
				{
					if (_queuedItemToDespawn)
					{
						PoolManager.Pools["Avatar"].Despawn(_queuedItemToDespawn, ManagerSingleton<ResourceManager>.instance._AvatarPool.transform);
						_queuedItemToDespawn = null;
					}
					_currentHatQueuedToDespawn = false;
				}
			}
		}
	}

	/// <summary>
	/// Swaps the model in one slot at runtime and saves the choice through AvatarManager. Requests
	/// ending in "none" remove the slot. Hair worn under a hat loads the hat variant. Missing
	/// models are fetched behind the popup overlay. A hat swap also spawns the hair variant that
	/// matches the new hat. After textures are applied, the parked hat is despawned, the new parts
	/// are registered, and all animators are resynced.
	/// </summary>
	private IEnumerator IE_SwapAvatarModelAndTexture(SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex, string assetName)
	{
		Transform tempSpawnedHair = null;
		string hairAssetName = "";
		// sanitizedSaveID is the id saved to the profile while useSanitizedSaveID is set.
		// originalAssetName keeps the requested id through hat rewriting and fallback
		// substitution.
		string sanitizedSaveID = assetName;
		bool isHatSwap = false;
		bool useSanitizedSaveID = false;
		bool useFallbackTexture = false;
		string originalAssetName = assetName;
		string originalHairAssetName = "";

		if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Hat ||
			avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Glasses ||
			avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.HairStyle)
		{
			// For these three optional slots, any id containing "none" removes the slot instead of
			// loading a model.
			if (assetName.Contains("none"))
			{
				RemoveAvatarItem(avatarCustomizationIndex, assetName);
				yield break;
			}
		}

		if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.HairStyle && CurrentlyWearingHat())
		{
			useSanitizedSaveID = true;
			// Hair changed under a hat loads the hat variant, but the profile stores the requested
			// id, which is still held in sanitizedSaveID.
			assetName = GetHairIDForHat(assetName, ManagerSingleton<AvatarManager>.instance.GetPlayerCustomization(SharedSDKUtils.AvatarCustomizationType.Hat));
		}

		// Load asset as needed.
		if (!ManagerSingleton<AvatarManager>.instance.DoesAvatarModelExist(assetName))
		{
			// The overlay is shown only while a missing model is fetched. Every later exit
			// deactivates it, even when it was never shown.
			if (ManagerSingleton<OverlayManager>.instance != null && ManagerSingleton<OverlayManager>.instance.popupOverlay != null)
			{
				ManagerSingleton<OverlayManager>.instance.popupOverlay.Activate();
			}
			ManagerSingleton<AvatarManager>.instance.LoadAvatarModelTransform(assetName, avatarCustomizationIndex);
			while (ManagerSingleton<AvatarManager>.instance._loadingBundleModel)
			{
				yield return null;
			}

			if (ManagerSingleton<AvatarManager>.instance._defaultModelWasLoaded)
			{
				// The substitute replaces assetName for loading, while originalAssetName keeps the
				// requested id.
				assetName = ManagerSingleton<AvatarManager>.instance._finalModelLoaded;
				useFallbackTexture = !ManagerSingleton<AvatarManager>.instance._forceDefaultModel;
			}
		}

		if (string.IsNullOrEmpty(assetName))
		{
			if (ManagerSingleton<OverlayManager>.instance != null && ManagerSingleton<OverlayManager>.instance.popupOverlay != null)
			{
				ManagerSingleton<OverlayManager>.instance.popupOverlay.Deactivate();
			}
			yield break;
		}

		// Remove it as needed.
		if (assetName.Contains("none"))
		{
			// A substitute that resolves to "none" removes the slot under the originally requested
			// id. Any hat still parked is despawned first so it is not left behind.
			if (_currentHatQueuedToDespawn)
			{
				_currentHatQueuedToDespawn = false;
				if (_queuedItemToDespawn)
				{
					PoolManager.Pools["Avatar"].Despawn(_queuedItemToDespawn, ManagerSingleton<ResourceManager>.instance._AvatarPool.transform);
					_queuedItemToDespawn = null;
				}
			}
			RemoveAvatarItem(avatarCustomizationIndex, originalAssetName, true);
			if (ManagerSingleton<OverlayManager>.instance != null && ManagerSingleton<OverlayManager>.instance.popupOverlay != null)
			{
				ManagerSingleton<OverlayManager>.instance.popupOverlay.Deactivate();
			}
			yield break;
		}

		Transform currentModelTransform = ManagerSingleton<AvatarManager>.instance.GetAvatarModelTransform(assetName);
		if (!currentModelTransform)
		{
			if (ManagerSingleton<OverlayManager>.instance != null && ManagerSingleton<OverlayManager>.instance.popupOverlay != null)
			{
				ManagerSingleton<OverlayManager>.instance.popupOverlay.Deactivate();
			}
			yield break;
		}

		// Set member.
		Transform tempSpawnedItem;

		if (avatarCustomizationIndex != SharedSDKUtils.AvatarCustomizationType.Hat)
		{
			tempSpawnedItem = SpawnTempItem(currentModelTransform);
		}
		else
		{
			// Builds the hair variant matching the new hat. Example: hat "hat_cap_03" with current
			// hair "hair_long_red-001" gives "hair_long_red_03-001". With a substituted hat, the
			// saved hair id is worked out from the originally requested hat instead.
			hairAssetName = GetMatchingHairID(assetName, ManagerSingleton<AvatarManager>.instance.GetPlayerCustomization(SharedSDKUtils.AvatarCustomizationType.HairStyle));
			if (useFallbackTexture)
			{
				originalHairAssetName = GetMatchingHairID(originalAssetName, ManagerSingleton<AvatarManager>.instance.GetPlayerCustomization(SharedSDKUtils.AvatarCustomizationType.HairStyle));
			}
			else
			{
				originalHairAssetName = hairAssetName;
			}
			// Continuing the example: "hair_long_red_03-001" gives "hair_long_red", then
			// "hair_long_red-001", which is the hat-free id saved for the hair.
			sanitizedSaveID = GetHairIDForRemovedHat(originalHairAssetName) + "-001";
			bool noHair = hairAssetName.Contains("none");

			tempSpawnedItem = SpawnTempItem(currentModelTransform);
			if (!noHair)
			{
				string[] splitIDHair = hairAssetName.Split('-');
				// Only the part before the first '-' is loaded as the hair model, and it may
				// itself be replaced by a substitute.
				string hairBase = splitIDHair[0];
				if (!ManagerSingleton<AvatarManager>.instance.DoesAvatarModelExist(hairBase))
				{
					ManagerSingleton<AvatarManager>.instance.LoadAvatarModelTransform(hairBase, avatarCustomizationIndex);
					while (ManagerSingleton<AvatarManager>.instance._loadingBundleModel)
					{
						yield return null;
					}

					if (ManagerSingleton<AvatarManager>.instance._defaultModelWasLoaded)
					{
						hairBase = ManagerSingleton<AvatarManager>.instance._finalModelLoaded;
					}
				}

				if (string.IsNullOrEmpty(hairBase))
				{
					if (ManagerSingleton<OverlayManager>.instance != null && ManagerSingleton<OverlayManager>.instance.popupOverlay != null)
					{
						ManagerSingleton<OverlayManager>.instance.popupOverlay.Deactivate();
					}
					yield break;
				}

				if (hairBase.Contains("none"))
				{
					RemoveAvatarItem(SharedSDKUtils.AvatarCustomizationType.HairStyle, originalHairAssetName, true);
				}
				else
				{
					Transform currentHairTransform = ManagerSingleton<AvatarManager>.instance.GetAvatarModelTransform(hairBase);
					if (currentHairTransform)
					{
						isHatSwap = true;
						useSanitizedSaveID = true;

						if (_spawnedHair != null)
						{
							Transform tempHair;
							// A previous _spawnedHair is despawned when it is detached or is not
							// the registered HairStyle part; a registered one is left for
							// AssignDictionary to replace.
							if (_spawnedHair.parent == null || !_currentAvatarModelDictionary.TryGetValue(SharedSDKUtils.AvatarCustomizationType.HairStyle, out tempHair) || tempHair != _spawnedHair)
							{
								PoolManager.Pools["Avatar"].Despawn(_spawnedHair, ManagerSingleton<ResourceManager>.instance._AvatarPool.transform);
								_spawnedHair = null;
							}
						}
						tempSpawnedHair = PoolManager.Pools["Avatar"].Spawn(currentHairTransform, _avatarRoot);
						// Keeps only the text before the first '(' in the spawned object's name.
						tempSpawnedHair.name = tempSpawnedHair.name.Split('(')[0];
						tempSpawnedHair.gameObject.SetLayerOnAll(LayerMask.NameToLayer(_avatarLayer));
						_spawnedHair = tempSpawnedHair;

						Animator animHair = tempSpawnedHair.GetComponentInChildren<Animator>();
						// Hair gets the main animator's controller and the current time through
						// the non-Gender branch.
						yield return StartCoroutine(IE_AssignAnimatorInfo(SharedSDKUtils.AvatarCustomizationType.HairStyle, animHair, assetName));
					}
					else
					{
						if (ManagerSingleton<OverlayManager>.instance != null && ManagerSingleton<OverlayManager>.instance.popupOverlay != null)
						{
							ManagerSingleton<OverlayManager>.instance.popupOverlay.Deactivate();
						}
						yield break;
					}
				}
			}
		}

		Animator anim = tempSpawnedItem.GetComponentInChildren<Animator>();
		// For a Gender swap this also replaces the main animator, loads its controller and
		// re-points every part to it.
		yield return StartCoroutine(IE_AssignAnimatorInfo(avatarCustomizationIndex, anim, assetName));

		if (!useFallbackTexture)
		{
			yield return ManagerSingleton<AvatarManager>.instance.LoadModelTexture(assetName, false);
			if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Gender)
			{
				// Only the Gender model has a secondary texture, matching IE_LoadAvatarFace.
				yield return ManagerSingleton<AvatarManager>.instance.LoadModelTexture(assetName, true);
			}
		}
		if (isHatSwap)
		{
			yield return ManagerSingleton<AvatarManager>.instance.LoadModelTexture(hairAssetName, false);
		}

		if (useFallbackTexture)
		{
			AssignDefaultTextures(tempSpawnedItem, avatarCustomizationIndex);
		}
		else
		{
			yield return AssignTextures(tempSpawnedItem, avatarCustomizationIndex, assetName);
		}

		// The parked hat is despawned only now, after the replacement part has its textures.
		if (_currentHatQueuedToDespawn)
		{
			_currentHatQueuedToDespawn = false;
			if (_queuedItemToDespawn)
			{
				PoolManager.Pools["Avatar"].Despawn(_queuedItemToDespawn, ManagerSingleton<ResourceManager>.instance._AvatarPool.transform);
				_queuedItemToDespawn = null;
			}
		}

		AssignDictionary(avatarCustomizationIndex, tempSpawnedItem, assetName);

		// Hair is registered after the hat. Clearing useSanitizedSaveID afterwards makes the hat
		// itself save under its original requested id.
		if (isHatSwap)
		{
			yield return AssignTextures(tempSpawnedHair, SharedSDKUtils.AvatarCustomizationType.HairStyle, hairAssetName);
			AssignDictionary(SharedSDKUtils.AvatarCustomizationType.HairStyle, tempSpawnedHair, hairAssetName);
			ManagerSingleton<AvatarManager>.instance.SetPlayerAvatarEquippedItem(SharedSDKUtils.AvatarCustomizationType.HairStyle, useSanitizedSaveID ? sanitizedSaveID : originalHairAssetName);
			useSanitizedSaveID = false;
		}

		ManagerSingleton<AvatarManager>.instance.SetPlayerAvatarEquippedItem(avatarCustomizationIndex, useSanitizedSaveID ? sanitizedSaveID : originalAssetName);

		// Time is read after all parts exist, and every animator is restarted at it so the new
		// parts line up.
		if (_currentMainAnimator)
		{
			AnimatorStateInfo curAnimatorInfo = _currentMainAnimator.GetCurrentAnimatorStateInfo(0);
			_currentAnimatorTime = curAnimatorInfo.normalizedTime;
		}

		SyncronizeAvatar(_currentAnimatorTime);

		// The layer is applied again over the whole holder so that newly spawned parts render on
		// the avatar layer.
		_avatarHolder.gameObject.SetLayerOnAll(LayerMask.NameToLayer(_avatarLayer));

		if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Gender)
		{
			SetAttachmentAnimationNode(GetCurrentAvatarModelTransform(SharedSDKUtils.AvatarCustomizationType.Gender));
		}

		if (ManagerSingleton<OverlayManager>.instance != null && ManagerSingleton<OverlayManager>.instance.popupOverlay != null)
		{
			ManagerSingleton<OverlayManager>.instance.popupOverlay.Deactivate();
		}
	}

	/// <summary>
	/// Waits for AvatarManager to load the controller for id. It assigns the controller only if the
	/// animator still exists after the wait.
	/// </summary>
	private IEnumerator IE_LoadAnimatorController(Animator anm, string id)
	{
		yield return ManagerSingleton<AvatarManager>.instance.LoadAnimationController(id);

		if (anm)
		{
			anm.runtimeAnimatorController = ManagerSingleton<AvatarManager>.instance.GetAnimationController(id);
		}
	}

	/// <summary>
	/// Looks only at the first child's first child of the model, and uses it only when it is named
	/// "avatar_Camera". In any other case the node is cleared to null.
	/// </summary>
	private void SetAttachmentAnimationNode(Transform tm)
	{
		if (tm)
		{
			if (tm.childCount > 0)
			{
				var t = tm.GetChild(0);
				if (t && t.childCount > 0)
				{
					var ca = t.GetChild(0);
					if (ca && ca.name == "avatar_Camera")
					{
						_cameraAnimationAttachmentNode = ca;
						return;
					}
				}
			}
		}
		_cameraAnimationAttachmentNode = null;
	}

	public void SetCamera(bool setOn)
	{
		if (_localAvatarCameraController)
		{
			// Passes a zero delay.
			_localAvatarCameraController.SetCamera(setOn, 0f);
		}
	}

	public void SetCameraViewMode(AvatarCameraViewMode cMode)
	{
		if (_localAvatarCameraController)
		{
			// The camera is told whether the current gender is Male. Then every part gets the new
			// avatar_state and all parts restart together.
			_localAvatarCameraController.SetView(cMode, _currentGender == SharedSDKUtils.AvatarLookType.Male);
		}

		SwapAvatarAnimations(cMode);
		SyncronizeAvatar(_currentAnimatorTime);
	}

	/// <summary>
	/// Stores the part's animator. For Gender, the time is read from the old main animator before
	/// it is replaced, so _currentMainAnimator must already exist. The controller is loaded by id
	/// and pushed to every part. For other slots, the time is read from the Gender entry and the
	/// main controller is copied onto the new animator.
	/// </summary>
	private IEnumerator IE_AssignAnimatorInfo(SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex, Animator tempAnimator, string id)
	{
		_currentAvatarAnimatorDictionary[avatarCustomizationIndex] = tempAnimator;

		if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Gender)
		{
			AnimatorStateInfo curAnimatorInfo = _currentMainAnimator.GetCurrentAnimatorStateInfo(0);
			_currentAnimatorTime = curAnimatorInfo.normalizedTime;
			_currentMainAnimator = tempAnimator;
			yield return StartCoroutine(IE_LoadAnimatorController(_currentMainAnimator, id));
			ReAssignAnimators();
		}
		else
		{
			SetCurrentAnimatorTime();
			if (_currentMainAnimator && tempAnimator)
			{
				tempAnimator.runtimeAnimatorController = _currentMainAnimator.runtimeAnimatorController;
			}
		}
	}

	/// <summary>
	/// Gives every part the main controller and replays it on layer 0 at the captured normalized
	/// time, because parts left on the old controller would drift.
	/// </summary>
	private void ReAssignAnimators()
	{
		if (_currentMainAnimator)
		{
			foreach (KeyValuePair<SharedSDKUtils.AvatarCustomizationType, Animator> partAnimator in _currentAvatarAnimatorDictionary)
			{
				if (partAnimator.Value)
				{
					partAnimator.Value.runtimeAnimatorController = _currentMainAnimator.runtimeAnimatorController;
					partAnimator.Value.Play(0, 0, _currentAnimatorTime);
				}
			}
		}
	}

	/// <summary>
	/// Replays every part's animator on layer 0 at timeVal, so all parts stay on one frame. Callers
	/// pass _currentAnimatorTime after a load, swap or view change, and idleAnimationDelay from
	/// ResumeAvatarCamera.
	/// </summary>
	private void SyncronizeAvatar(float timeVal)
	{
		foreach (KeyValuePair<SharedSDKUtils.AvatarCustomizationType, Animator> partAnimator in _currentAvatarAnimatorDictionary)
		{
			if (partAnimator.Value)
			{
				partAnimator.Value.Play(0, 0, timeVal);
			}
		}
	}

	private void SwapAvatarAnimations(AvatarCameraViewMode vMode)
	{
		foreach (KeyValuePair<SharedSDKUtils.AvatarCustomizationType, Animator> partAnimator in _currentAvatarAnimatorDictionary)
		{
			if (partAnimator.Value)
			{
				// The animators' avatar_state integer receives the view mode's enum value.
				partAnimator.Value.SetInteger("avatar_state", (int)vMode);
			}
		}
	}

	/// <summary>
	/// Leaves _currentAnimatorTime unchanged when no Gender animator is stored.
	/// </summary>
	public void SetCurrentAnimatorTime()
	{
		Animator tempAnim;
		if (_currentAvatarAnimatorDictionary.TryGetValue(SharedSDKUtils.AvatarCustomizationType.Gender, out tempAnim))
		{
			AnimatorStateInfo curAnimatorInfo = tempAnim.GetCurrentAnimatorStateInfo(0);
			_currentAnimatorTime = curAnimatorInfo.normalizedTime;
		}
	}

	public void SetAvatarRootRotation(float yRotation)
	{
		_avatarRoot.rotation = Quaternion.Euler(0f, yRotation, 0f);
	}

	public Transform GetAvatarRootTransform()
	{
		return _avatarRoot;
	}

	/// <summary>
	/// With forceImmediate, every part jumps straight to the state named id. Otherwise a trigger is
	/// set, and each animator's graph decides when to transition.
	/// </summary>
	private void PlayAnimationFromTrigger(string id, bool forceImmediate = false)
	{
		foreach (KeyValuePair<SharedSDKUtils.AvatarCustomizationType, Animator> partAnimator in _currentAvatarAnimatorDictionary)
		{
			if (partAnimator.Value)
			{

				if (forceImmediate)
				{
					partAnimator.Value.Play(id);
				}
				else
				{
					partAnimator.Value.SetTrigger(id);
				}
			}
		}
	}

	/// <summary>
	/// Clearing the trigger stops a pending transition from firing later. Every part is then forced
	/// back to "idle".
	/// </summary>
	private void ResetAnimationFromTrigger(string id)
	{
		foreach (KeyValuePair<SharedSDKUtils.AvatarCustomizationType, Animator> partAnimator in _currentAvatarAnimatorDictionary)
		{
			if (partAnimator.Value)
			{
				partAnimator.Value.ResetTrigger(id);
			}
		}

		PlayAnimation(idleAnimName);
	}

	private void PlayAnimation(string id)
	{
		foreach (KeyValuePair<SharedSDKUtils.AvatarCustomizationType, Animator> partAnimator in _currentAvatarAnimatorDictionary)
		{
			if (partAnimator.Value)
			{
				partAnimator.Value.Play(id);
			}
		}
	}

	/// <summary>
	/// Stopping a previous pose resets its trigger and returns to idle before the new pose state is
	/// played on all parts. The caller resumes after the pose has played out and its callback has
	/// run.
	/// </summary>
	public IEnumerator PlayPoseAnimation(
		string animID,
		bool animateCamera = false,
		bool isPlayer = true,
		bool forceIdle = true,
		System.Action onComplete = null,
		bool inProfile = true)
	{
		StopCurrentPoseAnimationCoroutine();
		PlayAnimationFromTrigger(animID, true);
		yield return _currentPoseAnimationCoroutine = StartCoroutine(IE_PlayPoseAnimation(animID, animateCamera, isPlayer, forceIdle, onComplete, inProfile));
		_currentPoseAnimationCoroutine = null;
	}

	/// <summary>
	/// IE for playing an emote defined in the emote string database provided provided key.
	/// </summary>
	/// <param name="emoteTrigger"></param>
	/// Emote key.
	/// <returns></returns>
	private IEnumerator IE_PlayEmoteOpponent(string emoteTrigger)
	{
		// Avoid playing a phrase animation when leaving a match.
		if (!IsGameInValidEmoteContext)
		{
			yield break;
		}

		// The opponent's avatar is made visible, and after half a second the match state is
		// checked again because the match may end during the wait. The finishing coroutine runs on
		// its own and hides the avatar afterwards.
		MonoSingleton<MatchManager>.instance.AvatarDisplay.SetAvatarVisibility(PlayerID.OPPONENT, true);
		yield return new WaitForSeconds(0.5f);

		// Avoid playing a phrase animation when leaving a match.
		if (!IsGameInValidEmoteContext)
		{
			yield break;
		}

		PlayAnimationFromTrigger(emoteTrigger);

		StartCoroutine(IE_FinishOpponentEmote());
	}

	private static bool IsGameInValidEmoteContext =>
		// Phrase animations only play while match avatar displays are loaded.
		MonoSingleton<MatchManager>.instance != null
		&& MonoSingleton<MatchManager>.instance.AvatarDisplay != null;

	/// <summary>
	/// Triggers only the main animator, which is the one LoadNpcAvatar sets.
	/// </summary>
	public void PlayEmoteNpc(string emoteTrigger)
	{
		_currentMainAnimator.SetTrigger(emoteTrigger);
	}

	/// <summary>
	/// May be used when both avatar animation state and command of animation state exit concurrently 
	/// as with the native kill emote behaviors.</summary>
	/// <param name="emoteTrigger">Animation clip, if none exists animation will exit and continue without pausing.</param>
	public void PlayEmote(string emoteTrigger)
	{
		// Goes through the opponent path, so it also shows and later hides the opponent avatar
		// display.
		StartCoroutine(IE_PlayEmoteOpponent(emoteTrigger));
	}

	/// <summary>
	/// May be used when command of animation state exist with the expectation that the avatar animation
	/// clips will play out prior to executing the provided command.
	/// </summary>
	/// <param name="emoteTrigger"></param>
	/// <param name="onEmoteComplete"></param>
	public void PlayEmote(string emoteTrigger, ICommand onEmoteComplete)
	{
		// The trigger takes effect on a later animator update, which is why the waiting coroutine
		// polls until the Gender animator leaves idle.
		PlayAnimationFromTrigger(emoteTrigger);
		StartCoroutine(IE_AwaitEmoteCompletion(emoteTrigger, onEmoteComplete));
	}

	/// <summary>
	/// Awaits the longest stream of animation to complete before executing the onComplete command provided.
	/// </summary>
	/// <param name="emoteTriggerKey"></param>
	/// <param name="onEmoteComplete"></param>
	/// <returns></returns>
	private IEnumerator IE_AwaitEmoteCompletion(string emoteTriggerKey, ICommand onEmoteComplete)
	{
		// If the Gender animator is still in idle after 2 seconds of summed frame time, about 120
		// frames at 60 fps, the command runs anyway. Otherwise the coroutine waits the new state's
		// length in seconds before running it. With no Gender animator stored, the command runs at
		// once.
		var failsafeMaxWaitDuration_s = 2f;
		float elapsedTimeWaitingForIdleCompletion = 0f;
		Animator anim;
		if (_currentAvatarAnimatorDictionary.TryGetValue(SharedSDKUtils.AvatarCustomizationType.Gender, out anim))
		{
			while (anim.GetCurrentAnimatorStateInfo(0).shortNameHash == idleAnimhash)
			{
				elapsedTimeWaitingForIdleCompletion += UnityEngine.Time.deltaTime;
				if (elapsedTimeWaitingForIdleCompletion > failsafeMaxWaitDuration_s)
				{
					onEmoteComplete?.Execute();
					yield break;
				}

				yield return null;
			}
			yield return new WaitForSeconds(anim.GetCurrentAnimatorStateInfo(0).length);

		}
		onEmoteComplete?.Execute();
	}

	/// <summary>
	/// Idle loop is guaranteed to break since the network communication is about to
	/// complete in FIFO methodology.
	/// </summary>
	/// <returns></returns>
	private IEnumerator IE_FinishOpponentEmote()
	{
		Animator anim;
		if (_currentAvatarAnimatorDictionary.TryGetValue(SharedSDKUtils.AvatarCustomizationType.Gender, out anim))
		{
			if (anim)
			{
				// Unlike IE_AwaitEmoteCompletion, this wait has no time limit. Afterwards
				// MatchManager and AvatarDisplay are checked again before hiding the opponent,
				// since either may be gone by then.
				while (anim.GetCurrentAnimatorStateInfo(0).shortNameHash == idleAnimhash)
				{
					yield return null;
				}
				yield return new WaitForSeconds(anim.GetCurrentAnimatorStateInfo(0).length);
			}
		}

		if (MonoSingleton<MatchManager>.instance != null)
		{
			if (MonoSingleton<MatchManager>.instance.AvatarDisplay != null)
			{
				MonoSingleton<MatchManager>.instance.AvatarDisplay.SetAvatarVisibility(PlayerID.OPPONENT, false);
			}
		}
	}

	private IEnumerator IE_PlayPoseAnimation(string animName, bool animateCamera = false, bool isPlayer = true, bool forceIdle = true, System.Action onComplete = null, bool inProfile = true)
	{
		float animTime = 0f;
		// Recorded so that StopCurrentPoseAnimationCoroutine can reset this pose's trigger if it
		// is interrupted.
		_currentPosePlayingID = animName;

		Animator anim;
		if (_currentAvatarAnimatorDictionary.TryGetValue(SharedSDKUtils.AvatarCustomizationType.Gender, out anim))
		{
			while (anim.GetCurrentAnimatorStateInfo(0).shortNameHash == idleAnimhash)
			{
				yield return null;
			}
			// The length of the first non-idle state sets both the camera move duration and the
			// wait. With no Gender animator it stays 0, so the pose completes almost at once.
			animTime = anim.GetCurrentAnimatorStateInfo(0).length;
		}

		if (animateCamera)
		{
			ManagerSingleton<AvatarManager>.instance.MoveCameraToPose(inProfile, isPlayer, animTime, true);
		}

		//Wait for animation to complete
		yield return new WaitForSeconds(animTime);

		//Reset trigger
		ResetAnimationFromTrigger(animName);

		if (onComplete != null)
		{
			onComplete();
		}
	}

	public void FreezePoseAnimation(string animName, bool isPlayer, System.Action onComplete, bool animateCamera)
	{
		StartCoroutine(IE_FreezePoseAnimation(animName, isPlayer, onComplete, animateCamera));
	}

	/// <summary>
	/// Plays the pose immediately and waits until the Gender animator leaves idle. It waits 80% of
	/// the state's length, pauses camera rendering, then 0.1 s later switches every part to idle.
	/// Example: a 2.5 s pose pauses rendering at 2.0 s and switches to idle at 2.1 s.
	/// </summary>
	private IEnumerator IE_FreezePoseAnimation(string animName, bool isPlayer, System.Action onComplete, bool animateCamera)
	{
		float animTime = 0f;

		PlayAnimationFromTrigger(animName, true);

		Animator anim;
		if (_currentAvatarAnimatorDictionary.TryGetValue(SharedSDKUtils.AvatarCustomizationType.Gender, out anim))
		{
			while (anim.GetCurrentAnimatorStateInfo(0).shortNameHash == idleAnimhash)
			{
				yield return null;
			}
			animTime = anim.GetCurrentAnimatorStateInfo(0).length;
		}

		if (animateCamera)
		{
			ManagerSingleton<AvatarManager>.instance.MoveCameraToPose(false, isPlayer, animTime, true);
		}

		//Wait for almost all of animation to complete
		yield return new WaitForSeconds(animTime * 0.8f);

		PauseAvatarCamera();

		//Wait for a smidge
		yield return new WaitForSeconds(0.1f);

		//Set to idle
		PlayAnimation(idleAnimName);

		//Call delegate
		if (onComplete != null)
		{
			onComplete();
		}

	}

	public void PauseAvatarCamera(float delay = 0f)
	{
		// Requires the camera controller that Start resolved.
		_localAvatarCameraController.PauseRender(delay);
	}

	public void ResumeAvatarCamera(bool delayIdle = false)
	{
		_localAvatarCameraController.ResumeRender();

		if (delayIdle)
		{
			// With delayIdle, all parts restart at AvatarManager's idleAnimationDelay, used as a
			// normalized time.
			SyncronizeAvatar(ManagerSingleton<AvatarManager>.instance.idleAnimationDelay);
		}
	}

	/// <summary>
	/// Cancels any swap in progress, as SwapAvatarModelAndTexture does, so that a texture swap and
	/// a model swap never overlap.
	/// </summary>
	public IEnumerator SwapAvatarTexture(SharedSDKUtils.AvatarCustomizationType slot, string assetName)
	{
		StopSwapTextureCoroutine();
		StopSwapModelAndTextureCoroutine();

		yield return _swapTextureCoroutine = StartCoroutine(IE_SwapAvatarTexture(slot, assetName));

		_swapTextureCoroutine = null;
	}

	/// <summary>
	/// Changes only textures. It fetches them behind the overlay if needed, then applies them by
	/// slot: primary and secondary plus eyebrows for Gender, frame and lenses for Glasses, eyes for
	/// SkinTone and the plain texture with optional hair color for the rest. The equipped item is
	/// saved even when the slot has no model.
	/// </summary>
	private IEnumerator IE_SwapAvatarTexture(SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex, string assetName)
	{
		if (!ManagerSingleton<AvatarManager>.instance.DoesTextureExist(assetName))
		{
			if (ManagerSingleton<OverlayManager>.instance != null && ManagerSingleton<OverlayManager>.instance.popupOverlay != null)
			{
				ManagerSingleton<OverlayManager>.instance.popupOverlay.Activate();
			}

			yield return ManagerSingleton<AvatarManager>.instance.LoadModelTexture(assetName, false);
			if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Gender)
			{
				yield return ManagerSingleton<AvatarManager>.instance.LoadModelTexture(assetName, true);
			}
		}

		// SkinTone has no model of its own; GetModelFromType sends it to the Gender model, where
		// the eyes are drawn.
		Transform currentModelTransform = GetModelFromType(avatarCustomizationIndex);
		if (currentModelTransform)
		{
			Renderer ren = currentModelTransform.GetComponentInChildren<Renderer>();
			if (ren != null)
			{
				if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Gender)
				{
					_currentMainRenderer = ren;
					SetRendererDataAvatarModel(ren, assetName);
					yield return SetAvatarEyebrows(assetName);
				}
				else if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Glasses)
				{
					_currentGlassesRenderer = ren;
					// Glasses colors come from AvatarManager's player customization and its
					// override values, not from a load dictionary.
					yield return StartCoroutine(IE_SetAvatarLenses(assetName, false, ManagerSingleton<AvatarManager>.instance._playerCustomizationDictionary, ManagerSingleton<AvatarManager>.instance._overriddenFrameColorValue, ManagerSingleton<AvatarManager>.instance._overriddenFrameColor));
					yield return StartCoroutine(IE_SetAvatarLenses(assetName, true, ManagerSingleton<AvatarManager>.instance._playerCustomizationDictionary, ManagerSingleton<AvatarManager>.instance._overriddenLenseColorValue, ManagerSingleton<AvatarManager>.instance._overriddenLenseColor));
				}
				else if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.SkinTone)
				{
					yield return SetAvatarEyes(assetName);
				}
				else
				{
					if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.HairStyle)
					{
						_currentHairRenderer = ren;
					}
					SetRendererData(ren, assetName, ManagerSingleton<AvatarManager>.instance._playerCustomizationDictionary, ManagerSingleton<AvatarManager>.instance._overriddenHairColorValue, avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.HairStyle, ManagerSingleton<AvatarManager>.instance._overriddenHairColor);
				}
			}
		}

		ManagerSingleton<AvatarManager>.instance.SetPlayerAvatarEquippedItem(avatarCustomizationIndex, assetName);

		if (ManagerSingleton<OverlayManager>.instance != null && ManagerSingleton<OverlayManager>.instance.popupOverlay != null)
		{
			ManagerSingleton<OverlayManager>.instance.popupOverlay.Deactivate();
		}
	}

	/// <summary>
	/// Applies already loaded textures to a swapped part by slot. For Gender it also reapplies eyes
	/// from the saved SkinTone, because a new body model starts without them.
	/// </summary>
	private IEnumerator AssignTextures(Transform itemRen, SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex, string assetName)
	{
		if (itemRen != null)
		{
			Renderer ren = itemRen.GetComponentInChildren<Renderer>();
			if (ren)
			{
				if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Gender)
				{
					_currentMainRenderer = ren;
					SetRendererDataAvatarModel(ren, assetName);
					yield return SetAvatarEyes(ManagerSingleton<AvatarManager>.instance.GetPlayerCustomization(SharedSDKUtils.AvatarCustomizationType.SkinTone));
					yield return SetAvatarEyebrows(assetName);
				}
				else if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Glasses)
				{
					_currentGlassesRenderer = ren;
					yield return StartCoroutine(IE_SetAvatarLenses(assetName, false, ManagerSingleton<AvatarManager>.instance._playerCustomizationDictionary, ManagerSingleton<AvatarManager>.instance._overriddenFrameColorValue, ManagerSingleton<AvatarManager>.instance._overriddenFrameColor));
					yield return StartCoroutine(IE_SetAvatarLenses(assetName, true, ManagerSingleton<AvatarManager>.instance._playerCustomizationDictionary, ManagerSingleton<AvatarManager>.instance._overriddenLenseColorValue, ManagerSingleton<AvatarManager>.instance._overriddenLenseColor));
				}
				else
				{
					if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.HairStyle)
					{
						_currentHairRenderer = ren;
					}
					SetRendererData(ren, assetName, ManagerSingleton<AvatarManager>.instance._playerCustomizationDictionary, ManagerSingleton<AvatarManager>.instance._overriddenHairColorValue, avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.HairStyle, ManagerSingleton<AvatarManager>.instance._overriddenHairColor);
				}
			}
		}
	}

	/// <summary>
	/// Passes an empty id to AvatarManager so that every material takes its default texture. Gender
	/// fills materials 2 and 3 for eyebrows and eyes, and Glasses fills materials 0 and 1 for frame
	/// and lens.
	/// </summary>
	private void AssignDefaultTextures(Transform itemRen, SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex)
	{
		if (itemRen != null)
		{
			Renderer ren = itemRen.GetComponentInChildren<Renderer>();
			if (ren != null)
			{
				if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Gender)
				{
					_currentMainRenderer = ren;
					//Use all default texture components to populate entirely.
					ManagerSingleton<AvatarManager>.instance.ApplyPrimaryAndSecondaryModelTexture(ren, "");

					SetRendererAvatarEyes(ren, "");
					SetRendererAvatarEyebrows(ren, "");
				}
				else if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Glasses)
				{
					_currentGlassesRenderer = ren;
					//Use all default texture components to populate entirely.
					ManagerSingleton<AvatarManager>.instance.ApplyModelTextureToMaterialIndex(ren, "", 0);
					ManagerSingleton<AvatarManager>.instance.ApplyModelTextureToMaterialIndex(ren, "", 1);
				}
				else
				{
					if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.HairStyle)
					{
						_currentHairRenderer = ren;
					}
					ManagerSingleton<AvatarManager>.instance.ApplyModelTexture(ren, "");
				}
			}
		}
	}
	
	/// <summary>
	/// Applies the texture, then colors the material. Without the hair flag, the color becomes
	/// white only if the texture applied. With it, either the caller's color is used, or the
	/// HairColor string is read. That string needs at least six '-' separated fields; the first
	/// three are parsed as RGB with alpha 0, so "0.5-0.4-0.3-x-y-z" gives (0.5, 0.4, 0.3, 0).
	/// Shorter or missing strings get a fixed default. float.Parse uses the current culture's
	/// decimal separator.
	/// </summary>
	private void SetRendererData(Renderer ren, string itemList, Dictionary<SharedSDKUtils.AvatarCustomizationType, string> loadObjects, Color overridenColor, bool forceOverrideHairColor = false, bool forceOverridePreSaveAdjustedHairColor = false)
	{
		bool success = ManagerSingleton<AvatarManager>.instance.ApplyModelTexture(ren, itemList);

		if (forceOverrideHairColor)
		{
			if (forceOverridePreSaveAdjustedHairColor)
			{
				ren.material.color = overridenColor;
			}
			else
			{
				if (loadObjects.TryGetValue(SharedSDKUtils.AvatarCustomizationType.HairColor, out string curHairColor))
				{
					string[] colorComponents = curHairColor.Split('-');
					if (colorComponents.Length >= 6)
					{
						ren.material.color = new Color(
							float.Parse(colorComponents[0]),
							float.Parse(colorComponents[1]),
							float.Parse(colorComponents[2]),
							0.0f);
					}
					else
					{
						ren.material.color = new Color(0.2641f, 0.2037f, 0.1432f, 0f);
					}
				}
				else
				{
					ren.material.color = new Color(0.2641f, 0.2037f, 0.1432f, 0f);
				}
			}
		}
		else
		{
			if (success)
			{
				ren.material.SetColor("_Color", Color.white);
			}
		}
	}

	private void SetRendererDataAvatarModel(Renderer ren, string itemList)
	{
		ManagerSingleton<AvatarManager>.instance.ApplyPrimaryAndSecondaryModelTexture(ren, itemList);
	}

	private void SetRendererAvatarEyes(Renderer ren, string itemList)
	{
		ManagerSingleton<AvatarManager>.instance.ApplyModelTextureToMaterialIndex(ren, itemList, 3);
	}

	private void SetRendererAvatarEyebrows(Renderer ren, string itemList)
	{
		ManagerSingleton<AvatarManager>.instance.ApplyModelTextureToMaterialIndex(ren, itemList, 2);
	}

	/// <summary>
	/// Needs material 0. The frame color comes from the GlassesFrameColor string, which needs at
	/// least ten '-' separated fields; the first three give RGB with alpha fixed at 1. Otherwise a
	/// fixed default is used.
	/// </summary>
	private void SetRendererAvatarGlasses(Renderer ren, string itemList, Dictionary<SharedSDKUtils.AvatarCustomizationType, string> loadObjects, Color overridenColor, bool forceOverridePreSaveAdjustedGlassesColor = false)
	{
		if (ren.materials != null && ren.materials.Length > 0 && ren.materials[0])
		{
			ManagerSingleton<AvatarManager>.instance.ApplyModelTextureToMaterialIndex(ren, itemList, 0);
			
			if (forceOverridePreSaveAdjustedGlassesColor)
			{
				ren.materials[0].color = overridenColor;
			}
			else
			{
				if (loadObjects.TryGetValue(SharedSDKUtils.AvatarCustomizationType.GlassesFrameColor, out string curFrameColor))
				{
					string[] colorComponents = curFrameColor.Split('-');
					if (colorComponents.Length >= 10)
					{
						ren.materials[0].color = new Color(
							float.Parse(colorComponents[0]),
							float.Parse(colorComponents[1]),
							float.Parse(colorComponents[2]),
							1);
					}
					else
					{
						ren.materials[0].color = new Color(0.2641f, 0.2037f, 0.1432f, 1f);
					}
				}
				else
				{
					ren.materials[0].color = new Color(0.2641f, 0.2037f, 0.1432f, 1f);
				}
			}
		}
	}

	/// <summary>
	/// Needs material 1. That material is rebuilt from AvatarManager's fade shader and base lens
	/// material, its main texture is cleared, and its normal, emission and metallic maps come from
	/// the lens id. The color is read from the same GlassesFrameColor string as the frame, using
	/// fields 4, 5 and 6 as RGB and field 9 as alpha. A string shorter than ten fields gets a fixed
	/// default.
	/// </summary>
	private void SetRendererAvatarLenses(Renderer ren, string itemList, Dictionary<SharedSDKUtils.AvatarCustomizationType, string> loadObjects, Color overridenColor, bool forceOverridePreSaveAdjustedGlassesColor = false)
	{
		if (ren.materials != null && ren.materials.Length > 1 && ren.materials[1])
		{
			ren.materials[1].shader = ManagerSingleton<AvatarManager>.instance._baseStandardFadeShader;
			ren.materials[1].CopyPropertiesFromMaterial(ManagerSingleton<AvatarManager>.instance._baseFadeLensesMaterial);
			ren.materials[1].SetTexture("_MainTex", null);
			ren.materials[1].SetTexture("_BumpMap", ManagerSingleton<AvatarManager>.instance.GetModelTexture(itemList, AvatarTextureType.Normal));
			ren.materials[1].SetTexture("_EmissionMap", ManagerSingleton<AvatarManager>.instance.GetModelTexture(itemList, AvatarTextureType.Emissive));
			ren.materials[1].SetTexture("_MetallicGlossMap", ManagerSingleton<AvatarManager>.instance.GetModelTexture(itemList, AvatarTextureType.Metallic));

			if (forceOverridePreSaveAdjustedGlassesColor)
			{
				ren.materials[1].color = overridenColor;
			}
			else
			{
				if (loadObjects.TryGetValue(SharedSDKUtils.AvatarCustomizationType.GlassesFrameColor, out string curLenseColor))
				{
					string[] colorComponents = curLenseColor.Split('-');
					if (colorComponents.Length >= 10)
					{
						ren.materials[1].color = new Color(
							float.Parse(colorComponents[4]),
							float.Parse(colorComponents[5]),
							float.Parse(colorComponents[6]),
							float.Parse(colorComponents[9]));
					}
					else
					{
						ren.materials[1].color = new Color(0.467f, 0.647f, 0.925f, 0.062f);
					}
				}
				else
				{
					ren.materials[1].color = new Color(0.467f, 0.647f, 0.925f, 0.062f);
				}
			}
		}
	}

	/// <summary>
	/// Runs under the shared _loadCoroutine handle, so it first stops whatever slot coroutine that
	/// handle holds.
	/// </summary>
	private IEnumerator SetAvatarEyes(string custID)
	{
		StopLoadCoroutine();
		yield return _loadCoroutine = StartCoroutine(IE_SetAvatarEyes(custID));
	}

	private IEnumerator IE_SetAvatarEyes(string custID)
	{
		yield return ManagerSingleton<AvatarManager>.instance.LoadModelTexture(custID, false);
		if (_currentMainRenderer != null)
		{
			SetRendererAvatarEyes(_currentMainRenderer, custID);
		}

		_loadCoroutine = null;
	}

	private IEnumerator SetAvatarEyebrows(string custID)
	{
		StopLoadCoroutine();
		yield return _loadCoroutine = StartCoroutine(IE_SetAvatarEyebrows(custID));
	}

	private IEnumerator IE_SetAvatarEyebrows(string custID)
	{
		// The eyebrow texture id comes from the model id by replacing every "avatar" with
		// "eyebrows", for example "avatar_f_01-001" becomes "eyebrows_f_01-001".
		custID = custID.Replace("avatar", "eyebrows");

		yield return ManagerSingleton<AvatarManager>.instance.LoadModelTexture(custID, false);
		if (_currentMainRenderer != null)
		{
			SetRendererAvatarEyebrows(_currentMainRenderer, custID);
		}

		_loadCoroutine = null;
	}

	private IEnumerator IE_SetAvatarLenses(string custID, bool useLenses, Dictionary<SharedSDKUtils.AvatarCustomizationType, string> loadObjects, Color overridenColor, bool forceOverridePreSaveAdjustedGlassesColor = false)
	{
		// For lenses, the id is built from the glasses id. Example: "glasses_round-001" becomes
		// "lenses_round-001", and the part before '-' plus "-002" gives "lenses_round-002".
		if (useLenses)
		{
			//Replace glasses with lenses asset name and grab lense texture.
			custID = custID.Replace("glasses", "lenses");
			var splitCustomizationItem = custID.Split('-');
			string finalIndex = "-002";
			custID = splitCustomizationItem[0] + finalIndex;
		}

		yield return ManagerSingleton<AvatarManager>.instance.LoadModelTexture(custID, false);
		if (_currentGlassesRenderer != null)
		{
			if (useLenses)
			{
				SetRendererAvatarLenses(_currentGlassesRenderer, custID, loadObjects, overridenColor, forceOverridePreSaveAdjustedGlassesColor);
			}
			else
			{
				SetRendererAvatarGlasses(_currentGlassesRenderer, custID, loadObjects, overridenColor, forceOverridePreSaveAdjustedGlassesColor);
			}
		}
	}

	/// <summary>
	/// Sets the color only on the renderer's own material, so the shared asset is left untouched.
	/// Does nothing when no hair renderer is stored.
	/// </summary>
	public void ApplyHairColor(Color col)
	{
		if (_currentHairRenderer)
		{
			_currentHairRenderer.material.color = col;
		}
	}

	/// <summary>
	/// Material 0 of the glasses renderer is the frame, and material 1 below is the lens, matching
	/// SetRendererAvatarGlasses and SetRendererAvatarLenses.
	/// </summary>
	public void ApplyGlassesFrameColor(Color col)
	{
		if (_currentGlassesRenderer && _currentGlassesRenderer.materials != null && _currentGlassesRenderer.materials.Length > 0)
		{
			_currentGlassesRenderer.materials[0].color = col;
		}
	}

	public void ApplyGlassesLenseColor(Color col)
	{
		if (_currentGlassesRenderer && _currentGlassesRenderer.materials != null && _currentGlassesRenderer.materials.Length > 1)
		{
			_currentGlassesRenderer.materials[1].color = col;
		}
	}

	/// <summary>
	/// Starts the coroutine for one slot and stores its handle in _loadCoroutine. Under forced
	/// defaults the id is replaced first and written back to loadObjects. Hat goes to the hair
	/// coroutine because hair and hat load together. SkinTone only applies eye textures.
	/// </summary>
	private void SetLoadCoroutine(
		SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex,
		string itemList,
		Dictionary<SharedSDKUtils.AvatarCustomizationType, string> loadObjects)
	{
		if (ManagerSingleton<AvatarManager>.instance._forceDefaultModel)
		{
			itemList = ManagerSingleton<AvatarManager>.instance.GetDefaultPlayerCustomization(avatarCustomizationIndex, itemList);
			loadObjects[avatarCustomizationIndex] = itemList;
		}

		StopLoadCoroutine();
		if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Gender)
		{
			_loadCoroutine = StartCoroutine(IE_LoadAvatarFace(itemList, loadObjects));
		}
		else if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.SkinTone)
		{
			_loadCoroutine = StartCoroutine(IE_SetAvatarEyes(itemList));
		}
		else if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.HairStyle || avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Hat)
		{
			_loadCoroutine = StartCoroutine(IE_LoadAvatarHair(itemList, loadObjects));
		}
		else if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.Glasses)
		{
			_loadCoroutine = StartCoroutine(IE_LoadAvatarGlasses(itemList, loadObjects));
		}
		else
		{
			if (avatarCustomizationIndex == SharedSDKUtils.AvatarCustomizationType.FacialFeatures &&
				itemList.Contains("shoes"))
			{
				// Every "shoes" in a FacialFeatures id is renamed to "shoe", for example
				// "shoes_x-001" becomes "shoe_x-001", and the new id is written back.
				itemList = itemList.Replace("shoes", "shoe");
				loadObjects[SharedSDKUtils.AvatarCustomizationType.FacialFeatures] = itemList;
			}
			_loadCoroutine = StartCoroutine(IE_LoadAvatarItem(itemList, avatarCustomizationIndex, loadObjects));
		}
	}

	public void ForceDefaults(bool wasModel)
	{
		// Restarts the slot now loading from _currentLoadedObjects. A failed texture restarts any
		// slot, while a failed model restarts only a hat. With the -1 sentinel, the lookup fails
		// and nothing happens.
		if (!wasModel || _currentlyLoadingType == SharedSDKUtils.AvatarCustomizationType.Hat)
		{
			if (_currentLoadedObjects.TryGetValue(_currentlyLoadingType, out string curModel))
			{
				SetLoadCoroutine(_currentlyLoadingType, curModel, _currentLoadedObjects);
			}
		}
	}

	private void StopAvatarLoaderCoroutine()
	{
		if (_avatarLoaderCoroutine != null)
		{
			StopCoroutine(_avatarLoaderCoroutine);
			_avatarLoaderCoroutine = null;
		}
	}

	private void StopLoadCoroutine()
	{
		if (_loadCoroutine != null)
		{
			StopCoroutine(_loadCoroutine);
			_loadCoroutine = null;
		}
	}

	private void StopSwapTextureCoroutine()
	{
		if (_swapTextureCoroutine != null)
		{
			StopCoroutine(_swapTextureCoroutine);
			_swapTextureCoroutine = null;
		}
	}

	private void StopSwapModelAndTextureCoroutine()
	{
		if (_swapModelAndTextureCoroutine != null)
		{
			StopCoroutine(_swapModelAndTextureCoroutine);
			// Stopping a model swap part-way also despawns the part it spawned but did not
			// register.
			ClearSpawnedItem();
			_swapModelAndTextureCoroutine = null;
		}
	}

	public void StopCurrentPoseAnimationCoroutine()
	{
		if (_currentPoseAnimationCoroutine != null)
		{
			StopCoroutine(_currentPoseAnimationCoroutine);
			// A pose that is interrupted still has its trigger cleared and its parts returned to
			// idle.
			ResetAnimationFromTrigger(_currentPosePlayingID);
			_currentPoseAnimationCoroutine = null;
		}
	}

	/// <summary>
	/// Stops every tracked coroutine; the swap and pose stops also do their own cleanup.
	/// </summary>
	private void StopAllLoadCoroutines()
	{
		StopAvatarLoaderCoroutine();
		StopLoadCoroutine();
		StopSwapTextureCoroutine();
		StopSwapModelAndTextureCoroutine();
		StopCurrentPoseAnimationCoroutine();
	}

	private void ClearSpawnedItem()
	{
		if (_spawnedItem != null)
		{
			// A part still registered in the model map and still parented is kept, because it
			// belongs to a slot. Only a detached or unregistered leftover is despawned.
			if (_spawnedItem.parent == null || !_currentAvatarModelDictionary.ContainsValue(_spawnedItem))
			{
				PoolManager.Pools["Avatar"].Despawn(_spawnedItem, ManagerSingleton<ResourceManager>.instance._AvatarPool.transform);
				if (_spawnedItem == _spawnedHair) { _spawnedHair = null; }
				_spawnedItem = null;
			}
		}
	}

	/// <summary>
	/// Despawns the slot's previous part, records the new part and its id, and clears the new
	/// part's local transform so it sits at the root's origin.
	/// </summary>
	private void AssignDictionary(SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex, Transform spawnedItem, string assetName)
	{
		Transform tempTransform;
		if (_currentAvatarModelDictionary.TryGetValue(avatarCustomizationIndex, out tempTransform))
		{
			PoolManager.Pools["Avatar"].Despawn(tempTransform, ManagerSingleton<ResourceManager>.instance._AvatarPool.transform);
		}

		_currentAvatarModelDictionary[avatarCustomizationIndex] = spawnedItem;
		_currentAvatarStringDictionary[avatarCustomizationIndex] = assetName;

		spawnedItem.ClearLocalTransform();
	}

	private void RemoveAvatarItemInSlot(SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex)
	{
		if (_currentAvatarModelDictionary.TryGetValue(avatarCustomizationIndex, out Transform tempTransform))
		{
			PoolManager.Pools["Avatar"].Despawn(tempTransform, ManagerSingleton<ResourceManager>.instance._AvatarPool.transform);
			// Clears the parked-hat reference if it is this part, so a later flush cannot despawn
			// it a second time.
			if (_queuedItemToDespawn == tempTransform) { _queuedItemToDespawn = null; }
			ClearTypeFromDictionaries(avatarCustomizationIndex);
		}
	}

	/// <summary>
	/// Returns assetName unchanged when it has fewer than three '_' parts, returns currentHair when
	/// it contains "none", and returns assetName when currentHair has no '-'. Otherwise the first
	/// three '_' parts of the hair combine with the hat's third part and "-001". The hair before
	/// '-' must then have at least three '_' parts.
	/// </summary>
	private string GetMatchingHairID(string assetName, string currentHair)
	{
		string[] splitColorID = assetName.Split('_');
		if (splitColorID.Length < 3)
		{
			return assetName;
		}

		if (currentHair.Contains("none"))
		{
			return currentHair;
		}
		string[] splitCurrentHair = currentHair.Split('-');
		string[] splitHairID = splitCurrentHair[0].Split('_');
		string ret = splitHairID[0] + "_" + splitHairID[1] + "_" + splitHairID[2] + "_" + splitColorID[2] + "-001";

		if (splitCurrentHair.Length < 2)
		{
			return assetName;
		}
		return ret;
	}

	/// <summary>
	/// Null or "none" hair gives "none". Otherwise the hat's third '_' part goes between the hair's
	/// two '-' pieces, so "hair_long_red-001" with "hat_cap_03" gives "hair_long_red_03-001". The
	/// hat id needs three '_' parts and the hair id needs a '-'.
	/// </summary>
	private string GetHairIDForHat(string currentHair, string currentHat)
	{
		if (currentHair == null || currentHair.Contains("none"))
		{
			return "none";
		}

		Debug.Log("GetHairIDForHat 1 :::::: " + currentHair + " : " + currentHat);

		string[] splitHatID = currentHat.Split('_');
		string[] splitHairID = currentHair.Split('-');
		return splitHairID[0] + "_" + splitHatID[2] + "-" + splitHairID[1];
	}

	/// <summary>
	/// Keeps the first three '_' parts, so the input must have at least three. Example:
	/// "hair_long_red_03-001" becomes "hair_long_red".
	/// </summary>
	public string GetHairIDForRemovedHat(string currentHair)
	{
		if (currentHair.Contains("none"))
		{
			return "none";
		}

		string[] splitHairID = currentHair.Split('_');
		return splitHairID[0] + "_" + splitHairID[1] + "_" + splitHairID[2];
	}

	private bool CurrentlyWearingHat()
	{
		// A hat counts as worn only while the Hat slot holds a spawned part. RemoveAvatarItem
		// drops the key, even while the hat is still parked and visible.
		return _currentAvatarModelDictionary.ContainsKey(SharedSDKUtils.AvatarCustomizationType.Hat);
	}

	private Transform GetCurrentAvatarModelTransform(SharedSDKUtils.AvatarCustomizationType customization)
	{
		Transform tempModel;
		if (_currentAvatarModelDictionary.TryGetValue(customization, out tempModel))
		{
			return tempModel;
		}
		return null;
	}

	private Transform GetModelFromType(SharedSDKUtils.AvatarCustomizationType aType)
	{
		if (aType == SharedSDKUtils.AvatarCustomizationType.SkinTone || aType == SharedSDKUtils.AvatarCustomizationType.Gender)
		{
			return GetCurrentAvatarModelTransform(SharedSDKUtils.AvatarCustomizationType.Gender);
		}
		return GetCurrentAvatarModelTransform(aType);
	}

	public AvatarCameraController GetControllerCamera()
	{
		return _localAvatarCameraController;
	}

	public Transform GetAttachmentAnimationNode()
	{
		return _cameraAnimationAttachmentNode;
	}

	/// <summary>
	/// Applies the avatar layer to everything under the holder and returns it to its origin after
	/// the 1000-unit hide used during loading.
	/// </summary>
	private void SetHolderLayerAndPos()
	{
		_avatarHolder.gameObject.SetLayerOnAll(LayerMask.NameToLayer(_avatarLayer));

		_avatarHolder.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Spawns from the "Avatar" pool under the root, trims the name at the first '(' and applies
	/// the avatar layer. It records the result as _spawnedItem so ClearSpawnedItem can collect it
	/// if the load stops before registration.
	/// </summary>
	private Transform SpawnTempItem(Transform model)
	{
		Transform tempSpawnedItem = PoolManager.Pools["Avatar"].Spawn(model, _avatarRoot);
		tempSpawnedItem.name = tempSpawnedItem.name.Split('(')[0];
		tempSpawnedItem.gameObject.SetLayerOnAll(LayerMask.NameToLayer(_avatarLayer));
		_spawnedItem = tempSpawnedItem;
		return tempSpawnedItem;
	}

	private void ClearTypeFromDictionaries(SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex)
	{
		// The net effect removes the slot from both the model and id maps. The animator map keeps
		// its entry.
		_currentAvatarModelDictionary[avatarCustomizationIndex] = null;
		_currentAvatarModelDictionary.Remove(avatarCustomizationIndex);
		_currentAvatarStringDictionary.Remove(avatarCustomizationIndex);
	}

	private bool IsCurrentlyAssigned(SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex, string itemList)
	{
		// Exact, case-sensitive string equality with the id shown. An empty slot never matches.
		return _currentAvatarStringDictionary.TryGetValue(avatarCustomizationIndex, out var currentID) && currentID.Equals(itemList);
	}

	/// <summary>
	/// Stores the part's animator, which may be null, and copies the main controller onto it so it
	/// plays the same states as the Gender model.
	/// </summary>
	private void SetAnimator(Transform tempSpawnedItem, SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex)
	{
		Animator tempAnimator = tempSpawnedItem.GetComponentInChildren<Animator>();
		_currentAvatarAnimatorDictionary[avatarCustomizationIndex] = tempAnimator;
		if (_currentMainAnimator && tempAnimator)
		{
			tempAnimator.runtimeAnimatorController = _currentMainAnimator.runtimeAnimatorController;
		}
	}
}
