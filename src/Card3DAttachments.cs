/*
 * Manages one card's own attachment graphic, a pooled energy pip or tool frame, along with its
 * holder transforms, and routes attached cards to the matching attachment controller. Awake
 * gathers the controllers from the same GameObject and records the holders' original positions.
 * Init then chooses holder positions by card format and reads the asset bundle and texture names
 * that the attach methods rely on, so it must run before any attach. Attach methods spawn a pooled
 * prefab, load its texture either synchronously or through a coroutine, and parent it under the
 * graphic parent. IE_AnimateAttachment animates the spawned mesh using values stored by
 * SetCurrentAttachmentParameters, and Detach methods return items to their pools.
 */
using System.Collections;
using DG.Tweening;
using MatchLogic;
using PathologicalGames;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Audio;
using LANNOLIX.Audio.API;
using LANNOLIX.Matches;
using LANNOLIX.Matches.GameState;
using LANNOLIX.Matches.RemoteLog;
using LANNOLIX.Sdk;
using LANNOLIX.Utils.Singleton;
using RainierCompendium;
using UnityEngine;
using UnityEngine.Serialization;

public class Card3DAttachments : MonoBehaviour
{
	/// <summary>
	/// Selects which of the two current items, energy or tool, a call works on.
	/// </summary>
	public enum AttachmentType
    {
        Energy = 0,
        Tool,
    }

    /// <summary>
    /// Static, so the value is shared by every card instance.
    /// </summary>
    public static float _energyExtentValue;
    public static float _toolExtentValue;

    public Transform _energyHolderTM;
    public Transform _toolHolderTM;

    /// <summary>
    /// Holders are parked here by Reset until TransitionHolders moves them to the big or small
    /// anchors.
    /// </summary>
    [SerializeField] private Transform _uninitializedHolderParent;
    [SerializeField] private Transform _energyHolderBigTM;
    [SerializeField] private Transform _energyHolderSmallTM;
    [SerializeField] private Transform _toolHolderBigTM;
    [SerializeField] private Transform _toolHolderSmallTM;

    /// <summary>
    /// Parent for the spawned energy item; SetOwnIconVisibility toggles it together with the tool
    /// frame parent.
    /// </summary>
    [FormerlySerializedAs("_spawnedAttachmentObject")]
    [SerializeField] private Transform _energyPipGraphicParent;
    [SerializeField] private Transform _toolFrameGraphicParent;
    [SerializeField] private CardDetachMover _detachMover;

    /// <summary>
    /// Captured in Awake so Init can restore holder positions after a format that zeroes them.
    /// </summary>
    private Vector3 _originalEnergyHolderBigPosition;
    private Vector3 _originalEnergyHolderSmallPosition;
    private Vector3 _originalToolHolderBigPosition;
    private Vector3 _originalToolHolderSmallPosition;

    /// <summary>
    /// The currently spawned pooled items, null when none exist; the transition and detach methods
    /// check these before spawning or despawning.
    /// </summary>
    private Transform _currentEnergyAttachmentItem;
    private Transform _currentToolAttachmentItem;

    private Card3DAttachmentObject _currentAttachmentObject;
    private AttachmentType _currentAttachmentType;
    /// <summary>
    /// Bundle holding the energy textures; the asset loaded from it is named by energyIcon.
    /// </summary>
    private readonly string energyTextureBundleName = "energyicons_t";

    public Card3DEnergyAttachmentController _energyAttachmentController { get; private set; }
    public Card3DToolAttachmentController _toolAttachmentController { get; private set; }
    public Card3DDaldedorAttachmentController _daldedorAttachmentController;
    public AttachmentType CurrentAttachmentType => _currentAttachmentType;

    private Card3D _thisCard;

    /// <summary>
    /// Chooses between the pop animation (already attached) and the expand animation in
    /// IE_AnimateAttachment.
    /// </summary>
    private bool _alreadyAttached = false;
    private string bundleName;
    private string assetName;
    private string energyIcon;

    /// <summary>
    /// Starts true. IE_AnimateAttachment clears it after a snap and sets it back to true after a
    /// full animation.
    /// </summary>
    private bool _forceAttachmentSnap = true;
    
    /// <summary>
    /// Every controller is fetched from this GameObject, and only the energy and tool controllers
    /// are initialized here.
    /// </summary>
    public void Awake()
    {
        // Get Attachment Controllers
        _energyAttachmentController = GetComponent<Card3DEnergyAttachmentController>();
        _toolAttachmentController = GetComponent<Card3DToolAttachmentController>();
        _daldedorAttachmentController = GetComponent<Card3DDaldedorAttachmentController>();

        // Initialize the attachment controllers
        _energyAttachmentController.Initialize();
        _toolAttachmentController.Initialize();

        // Recorded before Init can change them, so these are the positions set up in the scene.
        _originalEnergyHolderBigPosition = _energyHolderBigTM.localPosition;
        _originalEnergyHolderSmallPosition = _energyHolderSmallTM.localPosition;
        _originalToolHolderBigPosition = _toolHolderBigTM.localPosition;
        _originalToolHolderSmallPosition = _toolHolderSmallTM.localPosition;
    }

    /// <summary>
    /// Sets the card and its asset names, then positions the holders for the card's format.
    /// </summary>
    public void Init(Card3D card,  RainierClientSDK.CardInfo cardInfo)
    {
        _thisCard = card;
        SetAssetBundleNames();

        if (cardInfo != null)
        {
            // CPA, SECRET and SHINY formats put every holder at its parent's origin; a null
            // cardInfo or any other format restores the recorded positions.
            if (cardInfo.cardFormat == CardFormat.CPA ||
                cardInfo.cardFormat == CardFormat.SECRET ||
                cardInfo.cardFormat == CardFormat.SHINY)
            {
                _energyHolderBigTM.localPosition = Vector3.zero;
                _energyHolderSmallTM.localPosition = Vector3.zero;
                _toolHolderBigTM.localPosition = Vector3.zero;
                _toolHolderSmallTM.localPosition = Vector3.zero;
                
                // Returning here skips the restore below.
                return;
            }
        }

        _energyHolderBigTM.localPosition = _originalEnergyHolderBigPosition;
        _energyHolderSmallTM.localPosition = _originalEnergyHolderSmallPosition;
        _toolHolderBigTM.localPosition = _originalToolHolderBigPosition;
        _toolHolderSmallTM.localPosition = _originalToolHolderSmallPosition;
    }

    /// <summary>
    /// Damage cards are skipped and keep whatever names were set before. The texture asset name is
    /// the bundle name plus "_c", and energyIcon falls back to an empty string when any link in the
    /// chain is null.
    /// </summary>
    private void SetAssetBundleNames()
    {
        if (_thisCard.IsDamage)
        {
            return;
        }

        bundleName = _thisCard.view.graphic.AssetBundleName;
        assetName = _thisCard.view.graphic.AssetBundleName + "_c";
        energyIcon = _thisCard.cardInfo?.cardEntity?.cardEnergyIcon ?? "";
    }

    /// <summary>
    /// Detaches first, because the call that follows clears the attachment object and turns
    /// snapping on.
    /// </summary>
    public void Reset()
    {
        DetachCurrentAttachment();
        SetCurrentAttachmentParameters(null, AttachmentType.Energy, false, true);

        // Holders return to their parking parent and are reactivated, so a later Show(false) from
        // an earlier attach does not carry over.
        _energyHolderTM.SetParent(_uninitializedHolderParent);
        _toolHolderTM.SetParent(_uninitializedHolderParent);

        _energyHolderTM.gameObject.SetActive(true);
        _toolHolderTM.gameObject.SetActive(true);

        //  Reset attachment controllers
        _energyAttachmentController.Reset();
        _toolAttachmentController.Reset();

        SetOwnIconVisibility(true);
    }

    /// <summary>
    /// Hands the detached card to this card's detach mover.
    /// </summary>
    public void QueueDetachSequence(Card3D detachedCard)
    {
        detachedCard.positioner.SetMover(_detachMover);
    }

    /// <summary>
    /// Checks run in order, so a card flagged as both energy and trainer gets the energy
    /// controller. Damage cards and cards with none of the three flags get null.
    /// </summary>
    public CardMover GetMover(Card3D currentCard)
    {
        // Don't grab mover if we don't have one
        if (currentCard.IsDamage)
        {
            return null;
        }

        // Energy Cards
        if (currentCard.isEnergy)
        {
            return _energyAttachmentController;
        }

        // Tool Cards
        else if (currentCard.isTrainer)
        {
            return _toolAttachmentController;
        }

        // Daldedor Cards
        else if (currentCard.isDaldedor)
        {
            return _daldedorAttachmentController;
        }

        return null;
    }
    #region Remove Functions

    /// <summary>
    /// Tools are cleared before energy.
    /// </summary>
    public void RemoveAll()
    {
        RemoveAllTools();
        RemoveAllEnergy();
    }

    public void RemoveAllEnergy()
    {
        _energyAttachmentController.RemoveAllItems();
    }

    public void RemoveAllTools()
    {
        _toolAttachmentController.RemoveAllItems();
    }
    #endregion

    #region Attachment Methods

    /// <summary>
    /// Detaches at most one item per call: energy wins, and if both exist the tool stays until
    /// another call.
    /// </summary>
    public void DetachCurrentAttachment()
    {
        if (_currentEnergyAttachmentItem)
        {
            DetachEnergyItem();
        }
        else if (_currentToolAttachmentItem)
        {
            DetachToolItem();
        }
    }

    /// <summary>
    /// Changes only the active state; the item stays spawned and keeps its reference.
    /// </summary>
    public void ToggleCurrentAttachment(AttachmentType attachType, bool activate)
    {
        switch (attachType)
        {
            case AttachmentType.Energy:
            {
                if (_currentEnergyAttachmentItem)
                {
                    _currentEnergyAttachmentItem.gameObject.SetActive(activate);
                }
                break;
            }
            case AttachmentType.Tool:
            {
                if (_currentToolAttachmentItem)
                {
                    _currentToolAttachmentItem.gameObject.SetActive(activate);
                }
                break;
            }
        }
    }

    public Transform GetCurrentAttachment(AttachmentType attachType)
    {
        switch (attachType)
        {
            case AttachmentType.Energy: return _currentEnergyAttachmentItem;
            case AttachmentType.Tool: return _currentToolAttachmentItem;
            default: return null;
        }
    }

    /// <summary>
    /// Setting this to true while IE_AnimateAttachment runs makes the animation snap to its end on
    /// its next frame.
    /// </summary>
    public void SnapAttachmentTransition(bool val)
    {
        _forceAttachmentSnap = val;
    }

    public void SetCurrentAttachmentParameters(Card3DAttachmentObject attachmentObject, AttachmentType eType, bool alreadyAttached, bool snap)
    {
        _currentAttachmentObject = attachmentObject;
        _currentAttachmentType = eType;
        _alreadyAttached = alreadyAttached;
        _forceAttachmentSnap = snap;
    }
    #endregion

    /// <summary>
    /// Moves both holders together, so energy and tool always share the same size variant.
    /// </summary>
    public void TransitionHolders(bool toBig)
    {
        if (toBig)
        {
            _CoreUtils.ParentAndClear(_energyHolderBigTM, _energyHolderTM);
            _CoreUtils.ParentAndClear(_toolHolderBigTM, _toolHolderTM);
        }
        else
        {
            _CoreUtils.ParentAndClear(_energyHolderSmallTM, _energyHolderTM);
            _CoreUtils.ParentAndClear(_toolHolderSmallTM, _toolHolderTM);
        }
    }

    public void Show(bool showing)
    {
        _toolHolderTM.gameObject.SetActive(showing);
        _energyHolderTM.gameObject.SetActive(showing);
    }

    public void SetOwnIconVisibility(bool visible)
    {
        _energyPipGraphicParent.gameObject.SetActive(visible);
        _toolFrameGraphicParent.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Spawns only when no energy item exists, so repeated calls create no duplicates.
    /// isPlayingTransition is passed as hideAfterSpawn, which hides both holders.
    /// </summary>
    public void TransitionToEnergyIconImmediate(bool isPlayingTransition)
    {
        if (!_currentEnergyAttachmentItem)
        {
            AttachEnergyItem(Vector3.one, Quaternion.identity, isPlayingTransition);
        }
    }

    public void TransitionToToolIconImmediate(bool isPlayingTransition)
    {
        if (!_currentToolAttachmentItem)
        {
            // The tool spawns rotated 180 degrees about Y, while the energy item uses identity.
            AttachToolItem(Vector3.one, Quaternion.Euler(0f, 180f, 0f), isPlayingTransition);
        }
    }

    /// <summary>
    /// The attach coroutine runs on AnywhereCoroutine.Instance, and the caller waits for it to
    /// finish.
    /// </summary>
    public IEnumerator TransitionToToolIcon(bool isPlayingTransition)
    {
        if (!_currentToolAttachmentItem)
        {
            yield return LANNOLIX.Coroutines.AnywhereCoroutine.Instance.StartCoroutine(IE_AttachToolItem(Vector3.one, Quaternion.Euler(0, 180, 0), isPlayingTransition));
        }
    }

    public IEnumerator TransitionToEnergyIcon(bool isPlayingTransition)
    {
        if (!_currentEnergyAttachmentItem)
        {
            yield return LANNOLIX.Coroutines.AnywhereCoroutine.Instance.StartCoroutine(IE_AttachEnergyItem(Vector3.one, Quaternion.identity, isPlayingTransition));
        }
    }

    /// <summary>
    /// Animates the mesh inside the current item over the object's duration, either popping (scale
    /// pulse and Z offset) or expanding (scale lerp and Y arc). It depends on
    /// SetCurrentAttachmentParameters having stored the type, object and flags.
    /// </summary>
    public IEnumerator IE_AnimateAttachment()
    {
        Vector3 internalLocalScale = Vector3.zero;
        float elapsedTime = 0f;
        float initialTime = Time.time;

        string attachmentObjectTargetName = "";
        Transform cachedTransform = null;

        switch (_currentAttachmentType)
        {
            case AttachmentType.Energy:
            {
                attachmentObjectTargetName = "EnergyMesh";
                cachedTransform = _currentEnergyAttachmentItem;
                break;
            }
            case AttachmentType.Tool:
            {
                attachmentObjectTargetName = "ToolMesh";
                cachedTransform = _currentToolAttachmentItem;
                break;
            }
        }

        // With no spawned item of the chosen type there is nothing to animate.
        if (!cachedTransform)
        {
            yield break;
        }

        Transform itemObj = _CoreUtils.FindTransformChildByName(cachedTransform.gameObject, attachmentObjectTargetName);

        // Special Case: If we're forcing a snap, then just finish it off immediately.
        if (_alreadyAttached || _forceAttachmentSnap)
        {
            itemObj.localScale = Vector3.one;
            internalLocalScale = itemObj.localScale;
        }
        else
        {
            // The expand animation starts from the object's scale amount; for example, 0.5 grows
            // to one over the duration.
            itemObj.localScale = Vector3.one * _currentAttachmentObject._scaleAmount;
            internalLocalScale = itemObj.localScale;
        }

        // Lerp the card to the final local position.
        // Can't use DOTween as a class member, since it's a reference type and obj gets destroyed fast
        while (elapsedTime < _currentAttachmentObject._timeToAnimateToPosition)
        {
            // Special Case: If we're forcing a snap, then just finish it off immediately.
            if (_forceAttachmentSnap)
            {
                // Snapping ends the coroutine early and leaves the flag false, so the
                // end-of-animation reset to true below does not run.
                itemObj.localPosition = Vector3.zero;
                itemObj.localScale = Vector3.one;

                _forceAttachmentSnap = false;
                yield break;
            }

            // The sine over 0 to π rises from 0 to the curve height and back to 0. With a duration
            // of 0.4, at elapsed 0.2 this gives sin(π/2) × curveHeight, the peak.
            float sinOutput = Mathf.Sin(Mathf.PI * elapsedTime / _currentAttachmentObject._timeToAnimateToPosition) * _currentAttachmentObject._curveHeight;

            // Pop Sequence
            if (_alreadyAttached)
            {
                // With curveHeight 0.2, the pop peaks at 1.2× the start scale, 0.2 out on local Z.
                itemObj.localScale = internalLocalScale * (1f + sinOutput);
                itemObj.localPosition = new Vector3(0, 0, sinOutput);
            }
            else
            {
                // Expand Sequence
                itemObj.localScale = Vector3.Lerp(internalLocalScale, Vector3.one, elapsedTime / _currentAttachmentObject._timeToAnimateToPosition);
                // The arc is on local Y here, unlike the Z offset used by the pop.
                itemObj.localPosition = new Vector3(0, sinOutput, 0);
            }

            // Time is measured from the start with Time.time, so frame rate does not stretch the
            // duration. The first frame uses elapsed 0 because the update comes after the pose is
            // applied.
            elapsedTime = Time.time - initialTime;

            yield return null;
        }

        // A full run re-arms snapping, so the next animation snaps unless parameters are set
        // again. A zero duration skips the loop and lands here directly.
        _forceAttachmentSnap = true;
        itemObj.localScale = Vector3.one;
        itemObj.localPosition = new Vector3(0, 0, 0);
    }

    public bool IsCardBundleLoaded()
    {
        return AssetBundleManager.instance.IsAssetBundleLoaded(bundleName);
    }

    public bool IsEnergyBundleLoaded()
    {
        return AssetBundleManager.instance.IsAssetBundleLoaded(energyTextureBundleName);
    }

    #region Tool Attachment Methods
    /// <summary>
    /// Synchronous variant: it plays a sound only for battle or bench slots (battle slots and bench
    /// slots use different clips), and it loads the texture with a blocking call.
    /// </summary>
    public void AttachToolItem(Vector3 initialScale, Quaternion _initialItemSpawnPointRotation, bool hideAfterSpawn)
    {
        // Play Audio
        if (_thisCard.CurrentOwnerBoardPos == BoardPos.BattlePlayerSlot1 ||
            _thisCard.CurrentOwnerBoardPos == BoardPos.BattlePlayerSlot2)
        {
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.attatchTool);
        }
        else if (_thisCard.CurrentOwnerBoardPos == BoardPos.BenchPlayerSlot1 ||
                 _thisCard.CurrentOwnerBoardPos == BoardPos.BenchPlayerSlot2)
        {
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.toolToBench);
        }

        // Spawned at (0, 1000, 0) and then placed under the tool frame parent by
        // SetupToolAttachmentTransform.
        _currentToolAttachmentItem = PoolManager.Pools["Tool"].Spawn(ManagerSingleton<ResourceManager>.instance._toolPrefab, new Vector3(0, 1000, 0), _initialItemSpawnPointRotation);
        Transform toolAttach = _CoreUtils.FindTransformChildByName(_currentToolAttachmentItem.gameObject, "ToolAttach");
        Transform itemObj = _CoreUtils.FindTransformChildByName(_currentToolAttachmentItem.gameObject, "ToolMesh");
        ApplyToolMaterialImmediate(_CoreUtils.GetMaterial(toolAttach.gameObject, 0));

        SetupToolAttachmentTransform(initialScale, itemObj);

        if (hideAfterSpawn)
        {
            Show(false);
        }
    }

    /// <summary>
    /// Asynchronous variant with no sound. The item stays at its spawn position until the texture
    /// coroutine finishes, and only then is it parented.
    /// </summary>
    public IEnumerator IE_AttachToolItem(Vector3 initialScale, Quaternion _initialItemSpawnPointRotation, bool hideAfterSpawn)
    {
        _currentToolAttachmentItem = PoolManager.Pools["Tool"].Spawn(ManagerSingleton<ResourceManager>.instance._toolPrefab, new Vector3(0, 1000, 0), _initialItemSpawnPointRotation);

        if (_currentToolAttachmentItem)
        {
            Transform toolAttach = _CoreUtils.FindTransformChildByName(_currentToolAttachmentItem.gameObject, "ToolAttach");
            Transform itemObj = _CoreUtils.FindTransformChildByName(_currentToolAttachmentItem.gameObject, "ToolMesh");
            yield return IE_AsyncInitializeToolCard(_CoreUtils.GetMaterial(toolAttach.gameObject, 0));

            SetupToolAttachmentTransform(initialScale, itemObj);

            if (hideAfterSpawn)
            {
                Show(false);
            }
        }
    }

    /// <summary>
    /// Resets the pooled item's local transform under the tool frame and copies this card's layer
    /// onto it. Only the inner mesh gets the initial scale.
    /// </summary>
    private void SetupToolAttachmentTransform(Vector3 initialScale, Transform itemObj)
    {
        _currentToolAttachmentItem.SetParent(_toolFrameGraphicParent);
        _currentToolAttachmentItem.localPosition = Vector3.zero;
        _currentToolAttachmentItem.localScale = Vector3.one;
        _currentToolAttachmentItem.localRotation = Quaternion.identity;

        _currentToolAttachmentItem.gameObject.SetLayerOnAll(gameObject.layer);

        itemObj.localScale = initialScale;
        _CoreUtils.TweenMaterialAlpha(_currentToolAttachmentItem, "shadow_tool", 0, .55f, .75f);
    }

    /// <summary>
    /// Loads the card bundle only when it is missing, applies the texture, then waits 0.05 seconds.
    /// </summary>
    public IEnumerator IE_AsyncInitializeToolCard(Material mat)
    {
        if (!AssetBundleManager.instance.IsAssetBundleLoaded(bundleName))
        {
            yield return AssetBundleManager.instance.LoadAssetBundle(bundleName, "CardIcon");
        }

        yield return IE_ApplyToolMaterial(mat);

        // YIELD FOR A FEW MS FOR CARD TO UPDATE
        yield return new WaitForSeconds(0.05f);
    }

    /// <summary>
    /// The texture is set only when the request reports NO_ERROR; otherwise the material keeps its
    /// previous texture.
    /// </summary>
    private IEnumerator IE_ApplyToolMaterial(Material mat)
    {
        AssetBundleManager.AssetRequest<Texture2D> cardTexture = new AssetBundleManager.AssetRequest<Texture2D>()
        {
            bundleName = bundleName,
            assetName = assetName,
        };

        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(cardTexture);

        if (cardTexture.error == (int)AssetBundleManager.AssetRequest<Texture2D>.ERROR_TYPE.NO_ERROR)
        {
            mat.SetTexture("_MainTex", cardTexture.asset);
        }
    }

    /// <summary>
    /// Blocking load, with no error check before the texture is assigned.
    /// </summary>
    private void ApplyToolMaterialImmediate(Material mat)
    {
	    var cardTexture = AssetBundleManager.instance.LoadAssetFromAssetBundle<Texture2D>(bundleName, assetName);
        mat.SetTexture("_MainTex", cardTexture);
    }

    /// <summary>
    /// Same flow as the tool version but from the energy bundle, and without the trailing wait.
    /// </summary>
    public IEnumerator IE_AsyncInitializeEnergyCard(Material mat)
    {
        if (!AssetBundleManager.instance.IsAssetBundleLoaded(energyTextureBundleName))
        {
            yield return AssetBundleManager.instance.LoadAssetBundle(energyTextureBundleName, "CardIcon");
        }

        yield return IE_ApplyEnergyMaterial(mat);
    }

    private IEnumerator IE_ApplyEnergyMaterial(Material mat)
    {
        AssetBundleManager.AssetRequest<Texture> textureAssetReq = new AssetBundleManager.AssetRequest<Texture>()
        {
            bundleName = energyTextureBundleName,
            assetName = energyIcon,
        };

        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(textureAssetReq);

        if (textureAssetReq.error == (int)AssetBundleManager.AssetRequest<Texture>.ERROR_TYPE.NO_ERROR)
        {
            mat.SetTexture("_MainTex", textureAssetReq.asset);
        }
    }

    private void ApplyEnergyMaterialImmediate(Material mat)
    {
        var engergyTexture = AssetBundleManager.instance.LoadAssetFromAssetBundle<Texture>(energyTextureBundleName, energyIcon);
        mat.SetTexture("_MainTex", engergyTexture);
    }

    /// <summary>
    /// Returns the tool to its pool under the ResourceManager's tool pool transform and clears the
    /// reference, so the next transition can spawn a new one.
    /// </summary>
    public void DetachToolItem()
    {
        PoolManager.Pools["Tool"].Despawn(_currentToolAttachmentItem, ManagerSingleton<ResourceManager>.instance._ToolPool.transform);
        _currentToolAttachmentItem = null;
    }
    #endregion

    #region Energy Attachment Methods

    /// <summary>
    /// Synchronous variant: it chooses the local or opponent sound by the card's player ID, and
    /// plays it only when the spawn succeeds.
    /// </summary>
    public void AttachEnergyItem(Vector3 initialScale, Quaternion _initialItemSpawnPointRotation, bool hideAfterSpawn)
    {
        _currentEnergyAttachmentItem = PoolManager.Pools["Energy"].Spawn(ManagerSingleton<ResourceManager>.instance._energyPrefab, new Vector3(0, 1000, 0), _initialItemSpawnPointRotation);

        if (_currentEnergyAttachmentItem)
        {
            Transform itemAttach = _CoreUtils.FindTransformChildByName(_currentEnergyAttachmentItem.gameObject, "EnergyAttach");
            Transform itemObj = _CoreUtils.FindTransformChildByName(_currentEnergyAttachmentItem.gameObject, "EnergyMesh");
            ApplyEnergyMaterialImmediate(_CoreUtils.GetMaterial(itemAttach.gameObject, 0));

            _CoreUtils.ParentAndClear(_energyPipGraphicParent, _currentEnergyAttachmentItem);

            _currentEnergyAttachmentItem.gameObject.SetLayerOnAll(gameObject.layer);

            itemObj.localScale = initialScale;
            _CoreUtils.TweenMaterialAlpha(_currentEnergyAttachmentItem, "shadow_energy", 0, .55f, .75f);

            if (_thisCard.playerID == PlayerID.LOCAL)
            {
                MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardAttachEnergy);
            }
            else
            {
                MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardOpponentAttachEnergy);
            }

            if (hideAfterSpawn)
            {
                Show(false);
            }
        }
    }

    /// <summary>
    /// Asynchronous variant with no sound; parenting and scaling wait until the texture coroutine
    /// completes.
    /// </summary>
    public IEnumerator IE_AttachEnergyItem(Vector3 initialScale, Quaternion _initialItemSpawnPointRotation, bool hideAfterSpawn)
    {
        _currentEnergyAttachmentItem = PoolManager.Pools["Energy"].Spawn(ManagerSingleton<ResourceManager>.instance._energyPrefab, new Vector3(0, 1000, 0), _initialItemSpawnPointRotation);

        if (_currentEnergyAttachmentItem)
        {
            Transform itemAttach = _CoreUtils.FindTransformChildByName(_currentEnergyAttachmentItem.gameObject, "EnergyAttach");
            Transform itemObj = _CoreUtils.FindTransformChildByName(_currentEnergyAttachmentItem.gameObject, "EnergyMesh");

            yield return IE_AsyncInitializeEnergyCard(_CoreUtils.GetMaterial(itemAttach.gameObject, 0));

            _CoreUtils.ParentAndClear(_energyPipGraphicParent, _currentEnergyAttachmentItem);

            _currentEnergyAttachmentItem.gameObject.SetLayerOnAll(gameObject.layer);

            itemObj.localScale = initialScale;
            _CoreUtils.TweenMaterialAlpha(_currentEnergyAttachmentItem, "shadow_energy", 0, .55f, .75f);

            if (hideAfterSpawn)
            {
                Show(false);
            }
        }
    }

    /// <summary>
    /// Plays a sound, returns the item to the energy pool and clears the reference.
    /// </summary>
    public void DetachEnergyItem()
    {
        PoolManager.Pools["Energy"].Despawn(_currentEnergyAttachmentItem, ManagerSingleton<ResourceManager>.instance._EnergyPool.transform);
        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardAttachEnergy);
        _currentEnergyAttachmentItem = null;
    }
    #endregion
}
