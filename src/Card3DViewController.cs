/*
 * Drives the 3D presentation of one card on the board. It shows one of three forms: a full-size
 * card, a pooled condensed inner card, or an attachment icon. It also manages the highlight flags
 * drawn on whichever form is active, plus brightness, hover scaling, colliders and the prize-slot
 * label. Public Transition* methods record the target mode, optionally prime the view-transition
 * Animator, then start coroutines on the ResourceManager that lazily build the needed form through
 * Initialize and swap renderers, colliders and holders once it is ready. The init coroutines clear
 * _isBigTransitioning and _isTransitioning, which the transition coroutines poll, so a transition
 * waits for its form to finish loading; DeInitialize returns all of this state to its defaults for
 * reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using PathologicalGames;
using MatchLogic;
using RainierClientSDK;
using Object = UnityEngine.Object;


public class Card3DViewController : MonoBehaviour
{
    #region CardViewParts class
    /// <summary>
    /// Groups the holder object, collider and highlight view of one visual form. The controller
    /// keeps one instance for the full-size card and one for the condensed card, and at most one of
    /// them receives the live highlight state at a time.
    /// </summary>
    [Serializable]
    public class CardViewParts
    {
        [SerializeField] private GameObject _cardHolderGO;
        [SerializeField] private BoxCollider _cardCollider;
        [SerializeField] private CardHighlightView _highlightView;

        public GameObject CardHolderGO
        {
            get { return _cardHolderGO; }
        }
        public BoxCollider CardCollider
        {
            get { return _cardCollider; }
        }
        public CardHighlightView HighlightView
        {
            get { return _highlightView; }
        }

        /// <summary>
        /// Returns this form to an active, clickable, unhighlighted default; DeInitialize calls it
        /// on both forms. The global:: qualifier is needed because the HighlightView property name
        /// hides the HighlightView type inside this class.
        /// </summary>
        public void Reset()
        {
            _cardHolderGO.SetActive(true);
            CardCollider.enabled = true;
            HighlightView.SetHighlight(global::HighlightView.HighlightState.OFF);
        }
    };
    #endregion
    #region Data
    [SerializeField] private Card3D _thisCard;
    [SerializeField] private Transform _feedbackAdjustmentRoot;
    public Card3DStatusEffects statusEffects
    {
        get { return _statusEffects; }
    }

    public Card3DAttachments attachments
    {
        get { return _attachments; }
    }

    public Card3DBadges badges
    {
        get { return _badges; }
    }

    public CardViewParts mainCardParts
    {
        get { return MainCardParts; }
    }

    /// <summary>
    /// MainCardParts is the full-size card shown in BIG mode; InnerCardParts is the condensed form
    /// shown in SMALL mode, whose holder receives the pooled inner card once it is ready.
    /// </summary>
    [SerializeField] private CardViewParts MainCardParts = new CardViewParts();
    [SerializeField] private CardViewParts InnerCardParts = new CardViewParts();
    [SerializeField] private GameObject _mainCardObjectsGO;
    [SerializeField] private GameObject _universalObjectsHolderGO;
    [SerializeField] private Card3DStatusEffects _statusEffects;
    [SerializeField] private Card3DAttachments _attachments;
    [SerializeField] private Card3DBadges _badges;
    [SerializeField] private Animator viewTransitionAnimator;
    [SerializeField] private CardPrizeSlotLabel _prizeSlotLabel;
    [SerializeField] private Transform _orientationIndependentAnchor;

    /// <summary>
    /// Exposes the label's own handler as a delegate, so scrolling code can push positions straight
    /// to the prize-slot label.
    /// </summary>
    public Action<float> UpdatePrizeSlotDepthOnScroll { get { return _prizeSlotLabel.OnScrollPosChange; } }

    /// <summary>
    /// Parameter hashes for viewTransitionAnimator, computed once so the SetInteger/SetBool calls
    /// skip string lookups. ViewMode and IconType receive enum values cast to int; Visible turns
    /// the transition glow on and off.
    /// </summary>
    public static readonly int ViewModeKeyHash = Animator.StringToHash("ViewMode");
    public static readonly int VisibilityKeyHash = Animator.StringToHash("Visible");
    public static readonly int IconTypeKeyHash = Animator.StringToHash("IconType");

    /// <summary>
    /// When true, the glow ends as soon as the animation reports completion; when false, it also
    /// waits for MarkQueuedTransitionEndpointReached.
    /// </summary>
    private bool autoCompleteTransition = true;
    /// <summary>
    /// False from SetupViewTransitionFX until MarkTransitionFullyComplete; the two
    /// IsTransitionAnimation* queries read only this flag.
    /// </summary>
    private bool isAnimatorInDisabledIdleState = true;

    private Material _mainCardMaterial;
    private Material _standardCardMaterial;
    [SerializeField] private Renderer _mainCardRenderer;
    [SerializeField] private Renderer _cardBackRenderer;
    private Material _defaultCardBackMaterial;
    private Material _defaultCondensedCardBackMaterial;
    private GameObject _cardRendererGroup;

    private CardFXType _cardFXType;

    public CardViewMode cardViewMode { get; private set; }
    /// <summary>
    /// Set to -1 when the big card is reached and to 1 when the condensed card is reached.
    /// </summary>
    public float _toolScaler { get; private set; }
    /// <summary>
    /// The two *Transitioning flags are raised before a lazy init starts and cleared by the init
    /// coroutine, and the transition coroutines spin on them. The *Initialized flags let later
    /// transitions reuse an already built form.
    /// </summary>
    private bool _isTransitioning = false;
    private bool _isBigTransitioning = false;
    private bool _isBigCardInitialized = false;
    private bool _isSmallCardInitialized = false;
    private bool _isCondensedArtInitialized = false;

    private bool _forceDraggableHighlight = false;

    public bool suppressSelectionHighlight { get; set; }

    private Inner3dController _inner3dController;

    /// <summary>
    /// Holds the state the card would show if the tutorial input block were lifted, so
    /// FTUERevertHighlight can reapply it; _currHighlightState is the flag set actually drawn.
    /// </summary>
    HighlightView.HighlightState _prevHighlightStateForFTUE;
    HighlightView.HighlightState _currHighlightState;

    private bool _materialDarkened;

    public Card3DGraphic graphic;

    /// <summary>
    /// Static, so it is shared by every card: only the first instance whose Start finds the
    /// ResourceManager caches the atlas manager and measures attachment extents.
    /// </summary>
    private static bool _initializedInternal = false;

    public bool blockedHighlight = false;

    public static AtlasManager.TextureAtlasManager _atlasManager { get; private set; }
    #endregion

    #region Lock highlight states
    /// <summary>
    /// A request is refused when any of its flags overlaps the match-wide locked mask. For example,
    /// with SELECTABLE locked, a request for SELECTABLE|USABLE gives a nonzero AND, so the callers
    /// drop the whole request, not just the locked bit.
    /// </summary>
    private bool IsHighlightStateLocked(HighlightView.HighlightState state)
    {
        return ((state & MonoSingleton<MatchManager>.instance.lockedHighlightStates) > 0);
    }
    #endregion
    #region TransitionState
    public bool IsTransitionAnimationRunning()
    {
        return !isAnimatorInDisabledIdleState;
    }

    public bool IsTransitionAnimationComplete()
    {
        return isAnimatorInDisabledIdleState;
    }
    #endregion

    #region MonoBehaviour
    /// <summary>
    /// Starting in NONE makes the first TransitionToBigCard run immediately. The renderer's game
    /// object is cached here because ToggleRenderer switches it on and off.
    /// </summary>
    public void Awake()
    {
        cardViewMode = CardViewMode.NONE;

        _statusEffects.view = this;
        SetupDefaultMaterials();

        _cardRendererGroup = _mainCardRenderer.gameObject;
    }

    private void SetupDefaultMaterials()
    {
        _mainCardMaterial = _CoreUtils.GetSharedMaterial(_mainCardRenderer.gameObject, 0);
        _standardCardMaterial = _mainCardMaterial;
    }

    /// <summary>
    /// Runs as a coroutine so it can wait frame by frame until the ResourceManager singleton exists
    /// before touching the pools and atlas manager.
    /// </summary>
    private IEnumerator Start()
    {
        while (ManagerSingleton<ResourceManager>.instance == null)
        {
            yield return null;
        }
        if (!_initializedInternal && ManagerSingleton<ResourceManager>.instance != null)
        {
            _initializedInternal = true;

            _atlasManager = ManagerSingleton<ResourceManager>.instance._AtlasManager;
            InitializeAttachmentExtents();
        }
    }

    /// <summary>
    /// Spawns one tool and one energy prefab from their pools at a point 1000 units up. It reads
    /// the half-height of the ToolAttach mesh bounds and the half-width of the EnergyAttach mesh
    /// bounds into static Card3DAttachments fields, then despawns both. A missing pool, object,
    /// child or mesh filter leaves that extent unchanged.
    /// </summary>
    public void InitializeAttachmentExtents()
    {
        SpawnPool temp_pool;
        if (PoolManager.Pools.TryGetValue("Tool", out temp_pool))
        {
            Transform toolTM = temp_pool.Spawn(ManagerSingleton<ResourceManager>.instance._toolPrefab, new Vector3(0, 1000, 0), Quaternion.identity);
            if (toolTM)
            {
                Transform attachTF = _CoreUtils.FindTransformChildByName(toolTM.gameObject, "ToolAttach");

                if (attachTF)
                {
                    MeshFilter attachMesh = attachTF.GetComponent<MeshFilter>();

                    if (attachMesh)
                    {
                        Card3DAttachments._toolExtentValue = attachMesh.sharedMesh.bounds.extents.y;
                    }
                }
                // The spawned tool is despawned even when its attach child was not found, so a
                // failed lookup still returns the object to its pool.
                temp_pool.Despawn(toolTM, ManagerSingleton<ResourceManager>.instance._ToolPool.transform);
            }
        }

        if (PoolManager.Pools.TryGetValue("Energy", out temp_pool))
        {
            Transform energyTM = temp_pool.Spawn(ManagerSingleton<ResourceManager>.instance._energyPrefab, new Vector3(0, 1000, 0), Quaternion.identity);
            if (energyTM)
            {
                Transform attachTF = _CoreUtils.FindTransformChildByName(energyTM.gameObject, "EnergyAttach");

                if (attachTF)
                {
                    MeshFilter attachMesh = attachTF.GetComponent<MeshFilter>();

                    if (attachMesh)
                    {
                        Card3DAttachments._energyExtentValue = attachMesh.sharedMesh.bounds.extents.x;
                    }
                }
                temp_pool.Despawn(energyTM, ManagerSingleton<ResourceManager>.instance._EnergyPool.transform);
            }
        }
    }
    #endregion

    #region Highlights
    /// <summary>
    /// Rebuilds the selection-related highlight flags from the card's current rules data and
    /// reports to the card whether any action is possible. Without card info it clears every flag,
    /// and only a forced draggable highlight can come back.
    /// </summary>
    public void ReEvaluateSelectionHighlights()
    {
        CardInfo cData = _thisCard.cardInfo;
        if (cData == null)
        {
            _thisCard.SetHasPossibleActions(false);
            ClearHighlights(HighlightView.HighlightState.OFF);

            if (_forceDraggableHighlight)
            {
                AddDraggableHighlight();
            }
            SwitchToCurrentHighlightForCardView(cardViewMode);
            return;
        }
        // Retreat counts only for a card held by an ActiveController, in a match that allows
        // retreat, during the local player's turn.
        bool canRetreat = _thisCard.owner is ActiveController
            && NetworkMatchController.currentMatchInfo.canRetreat
            && MonoSingleton<MatchManager>.instance.IsMyTurn;
        // The non-short-circuit | evaluates both operands; on bools the result is the same as ||.
        bool hasActions = cData.activeUsableActions.Count > 0 | canRetreat;
        // Non-trainers with any action can activate. A trainer needs BENCH format, or HAND format
        // while not sitting in the hand position. For example, a HAND-format trainer still in the
        // hand gets false here but may still count as draggable on the next line.
        bool canActivate = hasActions && (!cData.isTrainer || cData.cardFormat == CardFormat.BENCH || (cData.cardFormat == CardFormat.HAND && Board.GetPlayerPos(cData.currentPos) != PlayerPos.HAND));
        bool isDraggable = cData.placeableBoardPos.Count > 0 || cData.attachableEntities.Count > 0 || ((hasActions && cData.isTrainer && Board.GetPlayerPos(cData.currentPos) == PlayerPos.HAND));
        bool showSelectableHighlight = false;
        bool allowSelectionPlayTarget = true;
        PlayerCardOwner pCardOwner = _thisCard.owner as PlayerCardOwner;
        // A card awaiting the owner's selection always reports possible actions. Its SELECTABLE
        // highlight also requires the owner to allow both pending-selection and override
        // highlights.
        if (pCardOwner != null && pCardOwner.AwaitingSelection && pCardOwner.IsCardPendingSelection(_thisCard))
        {
            allowSelectionPlayTarget = pCardOwner.ShouldShowPendingSelectionHighlights(_thisCard) && pCardOwner.ShowSelectionOverrideHighlights;
            showSelectableHighlight = true;
        }

        bool wantsPossibleActions = canActivate || isDraggable || showSelectableHighlight;
        _thisCard.SetHasPossibleActions(wantsPossibleActions);

        // Keeps only the SELECTED bit before re-adding the rest. For example, USABLE|SELECTED
        // becomes SELECTED, then USABLE is added back below if canActivate still holds.
        ClearHighlights(HighlightView.HighlightState.SELECTED);
        SetMatchPointer();

        // Suppression stops the highlights only; the possible-actions flag above has already been
        // set.
        if (!suppressSelectionHighlight)
        {
            if (showSelectableHighlight && allowSelectionPlayTarget)
            {
                AddHighlight(HighlightView.HighlightState.SELECTABLE);
            }
            if (canActivate)
            {
                AddHighlight(HighlightView.HighlightState.USABLE);
            }
            // A forced draggable highlight ignores blockedHighlight; otherwise the card must be
            // draggable and not blocked.
            if (_forceDraggableHighlight || (isDraggable && !blockedHighlight))
            {
                AddDraggableHighlight();
            }
        }
        // The Add calls already refresh, but this call also covers the case where nothing was
        // added after the clear.
        SwitchToCurrentHighlightForCardView(cardViewMode);
    }

    /// <summary>
    /// Shows a single BUFF or DEBUFF badge whenever the matching effect list is non-empty,
    /// regardless of its length, and removes it when the list is empty.
    /// </summary>
    public void ReEvaluateBuffStates(CardInfo cData)
    {
        if (cData.posStatusEffects.Count > 0)
        {
            badges.AddBadge(Card3DBadges.BadgeType.BUFF, "", false);
        }
        else
        {
            badges.RemoveBadge(Card3DBadges.BadgeType.BUFF);
        }

        if (cData.negsStatusEffects.Count > 0)
        {
            badges.AddBadge(Card3DBadges.BadgeType.DEBUFF, "", false);
        }
        else
        {
            badges.RemoveBadge(Card3DBadges.BadgeType.DEBUFF);
        }

        _thisCard.health.RefreshHealth();
    }

    /// <summary>
    /// Only adds DROPPABLE; clearing it is left to RemoveHighlight, SetHighlight or
    /// ClearHighlights.
    /// </summary>
    public void ReEvaluateDroppableHighlights()
    {
        if (_thisCard.AwaitingDrop)
        {
            AddHighlight(HighlightView.HighlightState.DROPPABLE);
        }
        SwitchToCurrentHighlightForCardView(cardViewMode);
    }

    private void SetMatchPointer()
    {
        if (_thisCard.cardFocused)
        {
            FTUEMatchManager.Instance.SetFocusCard(transform);
        }
    }

    /// <summary>
    /// Replaces the whole flag set. During a tutorial input block, any card that is neither focused
    /// nor drop-focused draws OFF, while the requested state is still stored for
    /// FTUERevertHighlight.
    /// </summary>
    public void SetHighlight(HighlightView.HighlightState newState)
    {
        if (IsHighlightStateLocked(newState))
        {
            return;
        }
        SetMatchPointer();
        _prevHighlightStateForFTUE = newState;

        if (FTUEMatchManager.Instance.blockInputs && !_thisCard.cardFocused && !_thisCard.dropFocused)
        {
            _currHighlightState = HighlightView.HighlightState.OFF;
        }
        else
        {
            _currHighlightState = newState;
        }
        RefreshHighlights();
    }

    /// <summary>
    /// Replays the stored state through SetHighlight, so if the tutorial block still applies the
    /// card stays OFF.
    /// </summary>
    public void FTUERevertHighlight()
    {
        SetHighlight(_prevHighlightStateForFTUE);
    }

    public void SetForcedDraggableHighlight(bool forceHighlight)
    {
        _forceDraggableHighlight = forceHighlight;
    }

    /// <summary>
    /// ORs the new flag into the drawn set; for example, USABLE then DRAGGABLE_UP yields
    /// USABLE|DRAGGABLE_UP. Under the tutorial block, the drawn set becomes OFF entirely, dropping
    /// existing bits too, while the stored state keeps the union.
    /// </summary>
    public void AddHighlight(HighlightView.HighlightState addedState)
    {
        if (IsHighlightStateLocked(addedState))
        {
            return;
        }
        _prevHighlightStateForFTUE = _currHighlightState | addedState;

        if (FTUEMatchManager.Instance.blockInputs && !_thisCard.cardFocused && !_thisCard.dropFocused)
        {
            _currHighlightState = HighlightView.HighlightState.OFF;
        }
        else
        {
            _currHighlightState |= addedState;
        }
        RefreshHighlights();
    }

    /// <summary>
    /// Set from outside; while it is null, CanDrag reports false.
    /// </summary>
    private IDragStatusProvider cachedDragStatusProvider;

    public void SetDragStatusProvider(IDragStatusProvider dragStatusProvider)
    {
        cachedDragStatusProvider = dragStatusProvider;
    }

    private bool CanDrag
    {
        get
        {
            return cachedDragStatusProvider?.CanDrag(_thisCard) ?? false;
        }
    }

    /// <summary>
    /// Unless forced, the provider must allow dragging. The direction is UP when there is no
    /// provider (only reachable when forced) or the provider reports UP, and DOWN otherwise.
    /// </summary>
    public void AddDraggableHighlight()
    {
        if (!CanDrag && !_forceDraggableHighlight)
        {
            return;
        }
        AddHighlight(cachedDragStatusProvider == null || cachedDragStatusProvider.DragDirection == BaseCardDrag.AllowedDragDirection.UP
            ? HighlightView.HighlightState.DRAGGABLE_UP
            : HighlightView.HighlightState.DRAGGABLE_DOWN);
    }

    public void ToggleSelectableHighlight(bool add)
    {
        if (add)
        {
            AddHighlight(HighlightView.HighlightState.SELECTABLE);
        }
        else
        {
            RemoveHighlight(HighlightView.HighlightState.SELECTABLE);
        }
    }

    /// <summary>
    /// Clears the given bits with AND NOT. For example, USABLE|SELECTABLE minus SELECTABLE leaves
    /// USABLE. The tutorial block rule is the same as in AddHighlight.
    /// </summary>
    public void RemoveHighlight(HighlightView.HighlightState removedState)
    {
        if (IsHighlightStateLocked(removedState))
        {
            return;
        }
        _prevHighlightStateForFTUE = (HighlightView.HighlightState)((short)_currHighlightState & (~(short)removedState));

        if (FTUEMatchManager.Instance.blockInputs && !_thisCard.cardFocused && !_thisCard.dropFocused)
        {
            _currHighlightState = HighlightView.HighlightState.OFF;
        }
        else
        {
            _currHighlightState = (HighlightView.HighlightState)((short)_currHighlightState & (~(short)removedState));
        }
        RefreshHighlights();
    }

    public void RefreshHighlights()
    {
        SwitchToCurrentHighlightForCardView(cardViewMode);
    }

    /// <summary>
    /// Only the form matching the mode draws the flags and the other form gets OFF. ICON, HIDDEN
    /// and NONE turn both off.
    /// </summary>
    public void SwitchToCurrentHighlightForCardView(CardViewMode viewMode)
    {
        if (viewMode == CardViewMode.BIG)
        {
            MainCardParts.HighlightView.SetHighlight(_currHighlightState);
            InnerCardParts.HighlightView.SetHighlight(HighlightView.HighlightState.OFF);
        }
        else if (viewMode == CardViewMode.SMALL)
        {
            MainCardParts.HighlightView.SetHighlight(HighlightView.HighlightState.OFF);
            InnerCardParts.HighlightView.SetHighlight(_currHighlightState);
        }
        else
        {
            MainCardParts.HighlightView.SetHighlight(HighlightView.HighlightState.OFF);
            InnerCardParts.HighlightView.SetHighlight(HighlightView.HighlightState.OFF);
        }
    }

    /// <summary>
    /// Only the full-size card's highlight is affected; the condensed form keeps its render queue.
    /// </summary>
    public void OverrideShaderRenderQueue(int renderQueueOverride)
    {
        if (MainCardParts != null && MainCardParts.HighlightView != null)
        {
            MainCardParts.HighlightView.OverrideShaderRenderQueue(renderQueueOverride);
        }
    }

    public void ResetRenderQueue()
    {
        if (MainCardParts != null && MainCardParts.HighlightView != null)
        {
            MainCardParts.HighlightView.ResetRenderQueue();
        }
    }

    /// <summary>
    /// Uses a MaterialPropertyBlock, so the change stays on this renderer and leaves the shared
    /// material alone. While darkened, further calls are ignored: DarkenCard(0.5) followed by
    /// DarkenCard(0.3) stays at 0.5 until ResetCardBrightness.
    /// </summary>
    public void DarkenCard(float brightnessLevel)
    {
        if (_materialDarkened)
        {
            return;
        }

        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        _mainCardRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetFloat("_OverallBrightness", brightnessLevel);
        _mainCardRenderer.SetPropertyBlock(propertyBlock);

        _materialDarkened = true;
    }

    /// <summary>
    /// Clears the flag first, then restores brightness 1; when the card is not darkened it does
    /// nothing.
    /// </summary>
    public void ResetCardBrightness()
    {
        if (!_materialDarkened)
        {
            return;
        }

        _materialDarkened = false;

        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        _mainCardRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetFloat("_OverallBrightness", 1f);
        _mainCardRenderer.SetPropertyBlock(propertyBlock);
    }

    /// <summary>
    /// dontClear is a mask of flags to keep and everything else is dropped; for example, current
    /// USABLE|SELECTED with dontClear SELECTED leaves SELECTED.
    /// </summary>
    public void ClearHighlights(HighlightView.HighlightState dontClear = HighlightView.HighlightState.OFF)
    {
        HighlightView.HighlightState savedHighlightState = _currHighlightState & dontClear;
        _currHighlightState = HighlightView.HighlightState.OFF | savedHighlightState;
        SwitchToCurrentHighlightForCardView(cardViewMode);
    }
    #endregion

    #region Changing View Mode
    /// <summary>
    /// Contains no yield before its end, so StartCoroutine runs it to completion at once. Clearing
    /// _isBigTransitioning releases IE_TransitionToBigCard. With null info it still clears the wait
    /// flag but leaves the card uninitialized, so the next transition tries again.
    /// </summary>
    public IEnumerator IE_AsyncInitializeBigCard(CardInfo cData)
    {
        if (cData == null)
        {
            _isBigTransitioning = false;
            _isBigCardInitialized = false;
            yield break;
        }

        graphic.LoadBigCard();

        SetupFullCardBack(cData.isMyCard ? PlayerID.LOCAL : PlayerID.OPPONENT);
        SwitchToCurrentHighlightForCardView(CardViewMode.BIG);
        _isBigTransitioning = false;
        _isBigCardInitialized = true;
    }

    /// <summary>
    /// Picks the local or opponent sleeve; if the sleeve or the back renderer is missing, the
    /// current back material stays.
    /// </summary>
    public void SetupFullCardBack(PlayerID whichPlayer)
    {
        Material sleeve = (whichPlayer == PlayerID.LOCAL) ? ManagerSingleton<ResourceManager>.instance.LocalPlayerSleeve : ManagerSingleton<ResourceManager>.instance.OpponentPlayerSleeve;
        if (sleeve && _cardBackRenderer)
        {
            _cardBackRenderer.sharedMaterial = sleeve;
        }
    }

    /// <summary>
    /// Replaces only the second material slot of the condensed back renderer. With fewer than two
    /// materials, the array is written back unchanged.
    /// </summary>
    public void SetupCondensedCardBack(PlayerID whichPlayer)
    {
        Material sleeve = (whichPlayer == PlayerID.LOCAL) ? ManagerSingleton<ResourceManager>.instance.LocalPlayerCondensedSleeve : ManagerSingleton<ResourceManager>.instance.OpponentPlayerCondensedSleeve;
        if (sleeve && _inner3dController && _inner3dController.CardBackRenderer)
        {
            Material[] mats = _inner3dController.CardBackRenderer.sharedMaterials;
            if (mats != null && mats.Length > 1)
            {
                mats[1] = sleeve;
            }
            _inner3dController.CardBackRenderer.sharedMaterials = mats;
        }
    }

    public void TemporarilyDisplayAlternateIllustration(bool showAlternateArt)
    {
        graphic.DisplayAlternateIllustration(showAlternateArt);
    }

    // used for something shown to both players where alterate art is meant to always be seen
    public void ForcePersistentRenderAlternateIllustration(bool forceAlternate)
    {
        // Stores the forced choice on the graphic and also applies it right away.
        graphic.ForceAlternateIllustration(forceAlternate);
        // When setting the final art, immediately apply the changes
        TemporarilyDisplayAlternateIllustration(forceAlternate);
    }

    // this method and the method to check if alt art has before calling SetShowAlternateArt means things
    // don't have to be checked when the alt artwork call is made
    public bool IsForcingAlternateIllustration()
    {
        return graphic.ShouldForceRenderAlternateIllustration();
    }

    /// <summary>
    /// Waits for the graphic to load and apply the condensed art, then raises the flag that
    /// IE_AsyncInitializeCondensedCard polls.
    /// </summary>
    public IEnumerator IE_AsyncInitializeCondensedArt(CardInfo cData)
    {
        yield return graphic.LoadAndApplyCondensedCardIllustration(_inner3dController.GetActiveCondensedArtRenderer());

        _isCondensedArtInitialized = true;
    }

    /// <summary>
    /// Spawns a fresh inner card from the InnerCard pool and keeps its controller. It sets up the
    /// frame, loads the art in a separate coroutine and waits for it, and only then parents the
    /// card into the condensed holder. Clearing _isTransitioning at the end is what lets
    /// IE_TransitionToSmallCard continue.
    /// </summary>
    public IEnumerator IE_AsyncInitializeCondensedCard(CardInfo cData)
    {
        Transform newSmallCardTM = PoolManager.Pools["InnerCard"]
            .Spawn(ManagerSingleton<ResourceManager>.instance._innerCardPrefab, new Vector3(0, 1000, 0), Quaternion.identity);
        if (newSmallCardTM == null)
        {
            yield break;
        }
        _inner3dController = newSmallCardTM.GetComponent<Inner3dController>();
        newSmallCardTM.name = "SmallCardObjects";

        // With no card info a blank inner card is still parented, and the wait flags are cleared
        // so a waiting transition can proceed.
        if (cData == null)
        {
            _isTransitioning = false;
            _isCondensedArtInitialized = false;
            _isSmallCardInitialized = false;

            _CoreUtils.ParentAndClear(InnerCardParts.CardHolderGO.transform, newSmallCardTM);
            // The pooled object takes the holder's layer so it matches the card it now belongs to.
            newSmallCardTM.gameObject.SetLayerRecursively(InnerCardParts.CardHolderGO.layer);
            ClearHighlights(HighlightView.HighlightState.OFF);
            yield break;
        }

        SetupCondensedFrameElements(cData);

        ManagerSingleton<ResourceManager>.instance.StartCoroutine(IE_AsyncInitializeCondensedArt(cData));

        while (!_isCondensedArtInitialized)
        {
            yield return null;
        }

        //FTUE could callback to this after it backs away from the card before its been initialized. Causes null ref errors.
        if (InnerCardParts.CardHolderGO == null)
            yield break;

        _CoreUtils.ParentAndClear(InnerCardParts.CardHolderGO.transform, newSmallCardTM);
        newSmallCardTM.gameObject.SetLayerRecursively(InnerCardParts.CardHolderGO.layer);
        SwitchToCurrentHighlightForCardView(CardViewMode.SMALL);
        _isTransitioning = false;
        _isSmallCardInitialized = true;
    }

    /// <summary>
    /// Uses the first entry of the card's typing list, or COLORLESS when the list is empty. It does
    /// nothing before an inner card exists.
    /// </summary>
    private void SetupCondensedFrameElements(CardInfo cData)
    {
        if (_inner3dController)
        {
            _inner3dController.SetupCondensedFrameElements(cData.cardFormat, cData.cardProperties, cData.cardTyping.Any() ? cData.cardTyping.First() : EnergyType.COLORLESS,
                cData.cardStage, cData.hasAbility, cData.cardSourceID, cData.cardEntity.cardSource.cardFormat);
        }
    }

    public void DisableNonCondensedItems()
    {
        _thisCard.health.RefreshDamage(false, false, true);
    }

    /// <summary>
    /// Clears damage, badges, attachments and status effects like DeInitialize does, but leaves
    /// view mode, materials and the inner card in place.
    /// </summary>
    public void CleanUpAttachedItems()
    {
        _thisCard.health.ClearDamage();
        badges.RemoveAllBadges();
        badges.ResetScale();
        suppressSelectionHighlight = false;
        attachments.RemoveAll();
        statusEffects.CleanUpEffects();
    }

    /// <summary>
    /// Initializes the graphic for a real card and then builds one form. On the condensed path a
    /// coroutine is started only for null info or MULLIGAN, BENCH and CONSUMABLE formats. On the
    /// big path the init coroutine finishes inside StartCoroutine, before damage and attachments
    /// are set up.
    /// </summary>
    public void Initialize(CardInfo cData, bool initBig)
    {
        ToggleRenderer(true);

        if (cData != null)
        {
            // A card whose owner position is HAND0 marks its graphic as a hover card before init.
            if (_thisCard.CurrentOwnerBoardPos == BoardPos.HAND0)
            {
                graphic.isHoverCard = true;
            }
            graphic.Init(cData.cardSourceID, -1, null);
        }
        if (!initBig)
        {
            if (cData == null || cData.cardFormat == CardFormat.MULLIGAN || cData.cardFormat == CardFormat.BENCH || cData.cardFormat == CardFormat.CONSUMABLE)
            {
                ManagerSingleton<ResourceManager>.instance.StartCoroutine(IE_AsyncInitializeCondensedCard(cData));
            }
        }
        else
        {
            ManagerSingleton<ResourceManager>.instance.StartCoroutine(IE_AsyncInitializeBigCard(cData));
            DisableNonCondensedItems();
            attachments.Init(_thisCard, cData);
        }
    }

    public void ForceOffCondensedCard()
    {
        if (_inner3dController)
        {
            _inner3dController.InnerCardRootObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns the card to its default state for reuse. It clears textures, attachments, badges and
    /// effects, re-enables both forms, despawns the inner card and resets every flag and transition
    /// field to its initial value. Pass cleanupCardback false to keep the current sleeve on the
    /// back renderer.
    /// </summary>
    public void DeInitialize(bool cleanupCardback = true)
    {
        if (_cardFXType == CardFXType.STANDARD)
        {
            _mainCardMaterial.SetTexture("_CardColorDiffuse", null);
        }
        else
        {
            _mainCardMaterial.SetTexture("_CardColorDiffuse", null);
            _mainCardMaterial.SetTexture("_CardWhitePlateMask", null);
        }
        suppressSelectionHighlight = false;
        attachments.RemoveAll();
        badges.RemoveAllBadges();
        badges.ResetScale();
        statusEffects.CleanUpEffects();
        attachments.Reset();

        _mainCardObjectsGO.SetActive(true);
        InnerCardParts.Reset();
        MainCardParts.Reset();

        if (_inner3dController)
        {
            DespawnInnerCard();
        }

        transform.name = "Card3D";

        _isBigCardInitialized = false;
        _isSmallCardInitialized = false;
        _isCondensedArtInitialized = false;
        _isBigTransitioning = false;
        _isTransitioning = false;

        _currHighlightState = HighlightView.HighlightState.OFF;
        _forceDraggableHighlight = false;

        cardViewMode = CardViewMode.NONE;
        // Matches the field initializer, so a reused card behaves like a freshly spawned one.
        targetNodeOfTransition = CardViewMode.BIG;
        transitionAnimInProgress = false;
        queuedTransitionEndpointHit = false;
        autoCompleteTransition = true;
        isAnimatorInDisabledIdleState = true;

        graphic.Unload();

        if (cleanupCardback)
        {
            _cardBackRenderer.sharedMaterial = ManagerSingleton<ResourceManager>.instance.CardBackMaterial;
        }
    }

    /// <summary>
    /// The reference is nulled before despawning, so DoesCondensedExist reports false. Clearing
    /// _isSmallCardInitialized forces the next condensed transition to spawn a new inner card.
    /// </summary>
    private void DespawnInnerCard()
    {
        _inner3dController.DespawnCondensedFrameElements();
        Transform removeInnerTransform = _inner3dController.transform;
        _inner3dController = null;
        _isSmallCardInitialized = false;
        ManagerSingleton<ResourceManager>.instance._InnerCardPool.Despawn(removeInnerTransform, ManagerSingleton<ResourceManager>.instance._InnerCardPool.transform);
    }

    /// <summary>
    /// Tweens the scale over a duration that depends on the mode, while the Z lift uses a zero
    /// duration and jumps at once. Without an assigned root, nothing happens.
    /// </summary>
    public void TransitionCardScale(bool scaleUp)
    {
        if (!_feedbackAdjustmentRoot)
        {
            return;
        }

        _feedbackAdjustmentRoot.DOScale(Vector3.one * GetRescaleAmount(scaleUp), GetRescaleDuration(scaleUp));
        _feedbackAdjustmentRoot.DOLocalMoveZ(GetRescaleLiftAmount(scaleUp), 0f);
    }

    /// <summary>
    /// Only BIG and SMALL have tuned durations; any other mode returns 0, so scaling is instant.
    /// </summary>
    private float GetRescaleDuration(bool isScaledUp)
    {
        TunableAnimationParameters animParams = MonoSingleton<MatchManager>.instance.paths;
        switch (cardViewMode)
        {
            case CardViewMode.BIG: return isScaledUp ? animParams.BCOnHoverDuration : animParams.BCOffHoverDuration;
            case CardViewMode.SMALL: return isScaledUp ? animParams.CCOnHoverDuration : animParams.CCOffHoverDuration;
            default: return 0;
        }
    }

    /// <summary>
    /// Scaling down always targets 1. Scaling up uses the owner's hover scale when the owner is a
    /// BaseCardOwner, otherwise 1.
    /// </summary>
    private float GetRescaleAmount(bool isScaledUp)
    {
        if (!isScaledUp || !_thisCard || _thisCard.owner as BaseCardOwner == null)
            return 1f;

        return (_thisCard.owner as BaseCardOwner).HoveredCardUniformScale;
    }

    /// <summary>
    /// Returning 0 when scaling down drops the card back to local Z 0.
    /// </summary>
    private float GetRescaleLiftAmount(bool isScaledUp)
    {
        if (!isScaledUp)
        {
            return 0;
        }
        TunableAnimationParameters animParams = MonoSingleton<MatchManager>.instance.paths;
        switch (cardViewMode)
        {
            case CardViewMode.BIG: return animParams.BCOnHoverLiftOffset;
            case CardViewMode.SMALL: return animParams.CCOnHoverLiftOffset;
            default: return 0;
        }
    }

    public void ResetCardScaleImmediately()
    {
        if (!_feedbackAdjustmentRoot)
        {
            Debug.LogWarning("Card " + name + " does not have a _feedbackAdjustmentRoot assigned in the inspector to perform feedback scaling.");
            return;
        }
        // Kills any tweens targeting the root first, so a running hover tween cannot overwrite the
        // snapped values.
        DOTween.Kill(_feedbackAdjustmentRoot);
        _feedbackAdjustmentRoot.localScale = Vector3.one;
        _feedbackAdjustmentRoot.localPosition = Vector3.zero;
    }

    private CardViewMode[] supportedShadowModes = new CardViewMode[] { CardViewMode.BIG, CardViewMode.SMALL };
    private bool IsShadowSupportedForMode(CardViewMode mode)
    {
        return supportedShadowModes.Contains(mode);
    }

    /// <summary>
    /// Does nothing when already BIG. From NONE it is forced to run immediately. Otherwise the glow
    /// is primed at the current mode and the coroutine sets the target one frame later; immediate
    /// mode reveals the main holder directly.
    /// </summary>
    public void TransitionToBigCard(CardInfo cardInfo, bool immediate, bool autoComplete = true)
    {
        if (cardViewMode == CardViewMode.BIG)
        {
            return;
        }
        
        targetNodeOfTransition = CardViewMode.BIG;
        
        if (cardViewMode == CardViewMode.NONE)
        {
            immediate = true;
        }
        
        if (!immediate)
        {
            SetupViewTransitionFX(cardViewMode, autoComplete, attachments.CurrentAttachmentType);
        }
        else
        {
            ShowGameObjectsForViewMode(CardViewMode.BIG);
        }
        ManagerSingleton<ResourceManager>.instance.StartCoroutine(IE_TransitionToBigCard(cardInfo, immediate));
        attachments.Show(true);
        OnNewTransition();
    }

    /// <summary>
    /// Unlike the big path, NONE is not forced to immediate here. It also lifts
    /// suppressSelectionHighlight before the transition starts.
    /// </summary>
    public void TransitionToSmallCard(CardInfo cardInfo, bool immediate, bool autoComplete = true)
    {
        if (cardViewMode == CardViewMode.SMALL)
        {
            return;
        }
        targetNodeOfTransition = CardViewMode.SMALL;
        
        if (!immediate)
        {
            SetupViewTransitionFX(cardViewMode, autoComplete, attachments.CurrentAttachmentType);
        }
        else
        {
            ShowGameObjectsForViewMode(CardViewMode.SMALL);
        }
        suppressSelectionHighlight = false;
        ManagerSingleton<ResourceManager>.instance.StartCoroutine(IE_TransitionToSmallCard(cardInfo, immediate, autoComplete));
        attachments.Show(true);
        
        OnNewTransition();
    }
    private void OnNewTransition()
    {
        _thisCard.health.RefreshHealth();
    }

    public void TransitionToHidden()
    {
        ManagerSingleton<ResourceManager>.instance.StartCoroutine(IE_TransitionToHidden());
    }

    /// <summary>
    /// Has no early exit for a card already in ICON mode. The callback runs once the icon
    /// transition finishes.
    /// </summary>
    public void TransitionToIcon(Card3DAttachments.AttachmentType eType, Action transitionComplete, bool immediate, bool autoComplete)
    {
        graphic.HideText();

        targetNodeOfTransition = CardViewMode.ICON;
        
        if (!immediate)
        {
            SetupViewTransitionFX(cardViewMode, autoComplete, eType);
        }
        else
        {
            ShowGameObjectsForViewMode(CardViewMode.ICON);
        }
        ManagerSingleton<ResourceManager>.instance.StartCoroutine(IE_TransitionToIcon(eType, transitionComplete, immediate));
    }
    #endregion

    #region TransitionFX

    /// <summary>
    /// Hides all three forms, since NONE matches none of them, and resets the completion
    /// bookkeeping. It then feeds the starting mode and attachment type to the Animator and turns
    /// the glow on.
    /// </summary>
    private void SetupViewTransitionFX(CardViewMode startingMode, bool autocomplete, Card3DAttachments.AttachmentType attachmentType)
    {
        ShowGameObjectsForViewMode(CardViewMode.NONE);
        autoCompleteTransition = autocomplete;
        queuedTransitionEndpointHit = false;
        transitionAnimInProgress = true;
        isAnimatorInDisabledIdleState = false;

        //StartViewTransitionFX will assume that NONE means we should use BIG mode.
        if(startingMode == CardViewMode.NONE)
        {
            startingMode = CardViewMode.BIG;
        }

        viewTransitionAnimator.SetInteger(ViewModeKeyHash, (int)startingMode);
        viewTransitionAnimator.SetInteger(IconTypeKeyHash, (int)attachmentType);
        viewTransitionAnimator.SetBool(VisibilityKeyHash, true);
    }

    /// <summary>
    /// The transition coroutines call this after yielding one frame, so the Animator gets the
    /// starting mode from SetupViewTransitionFX before the target mode arrives.
    /// </summary>
    private void StartViewTransitionFX(CardViewMode newMode, Card3DAttachments.AttachmentType attachmentType = Card3DAttachments.AttachmentType.Energy)
    {
        viewTransitionAnimator.SetInteger(IconTypeKeyHash, (int)attachmentType);
        viewTransitionAnimator.SetInteger(ViewModeKeyHash, (int)newMode);
    }
    
    /// <summary>
    /// Works with MarkQueuedTransitionEndpointReached: with autoComplete off, the effect ends on
    /// whichever of the two calls arrives second. For example, if the endpoint arrives first, it
    /// only sets its flag; when the animation then completes, that flag is true and
    /// EndViewTransitionFX runs.
    /// </summary>
    public void MarkTransitionAnimComplete()
    {
        transitionAnimInProgress = false;
        if (autoCompleteTransition || queuedTransitionEndpointHit)
        {
            EndViewTransitionFX();
        }
    }

    public void MarkTransitionFullyComplete()
    {
        // Read by IsTransitionAnimationRunning and IsTransitionAnimationComplete;
        // SetupViewTransitionFX sets it false again.
        isAnimatorInDisabledIdleState = true;
    }

    public void MarkQueuedTransitionEndpointReached()
    {
        queuedTransitionEndpointHit = true;
        // With autoComplete on, this only records the flag, because the animation completion has
        // already ended or will end the effect.
        if (!autoCompleteTransition && !transitionAnimInProgress)
        {
            EndViewTransitionFX();
        }
    }

    public void ForceDisableTransitionGlow()
    {
        // Jumps straight to the named Animator state instead of going through the parameters.
        viewTransitionAnimator.Play("TransitionGlowDisabledIdle");
    }
    
    /// <summary>
    /// Reveals the form chosen by the most recent Transition* call, not the mode the card is
    /// currently in.
    /// </summary>
    public void EndViewTransitionFX()
    {
        viewTransitionAnimator.SetBool(VisibilityKeyHash, false);
        ShowGameObjectsForViewMode(targetNodeOfTransition);
    }

    CardViewMode targetNodeOfTransition = CardViewMode.BIG;
    bool transitionAnimInProgress = false;
    private bool queuedTransitionEndpointHit = false;

    /// <summary>
    /// Keeps a disable during an animation from leaving the card marked as still running; a later
    /// endpoint call can then end the effect at once.
    /// </summary>
    void OnDisable()
    {
        transitionAnimInProgress = false;
    }

    /// <summary>
    /// At most one of the three targets is shown; NONE and HIDDEN hide all of them.
    /// </summary>
    private void ShowGameObjectsForViewMode(CardViewMode newMode)
    {
        MainCardParts.CardHolderGO.SetActive(newMode == CardViewMode.BIG);
        InnerCardParts.CardHolderGO.SetActive(newMode == CardViewMode.SMALL);
        _attachments.SetOwnIconVisibility(newMode == CardViewMode.ICON);
    }

    #endregion

    #region IEnumerator for ChangingViewMode

    /// <summary>
    /// Disables both colliders and the condensed root, then moves the current attachment into its
    /// icon. It uses the immediate method when the bundle is already loaded and otherwise waits for
    /// the loading coroutine. The callback is invoked without a null check, so it must be non-null.
    /// </summary>
    public IEnumerator IE_TransitionToIcon(Card3DAttachments.AttachmentType eType, Action transitionCompleteCallback, bool immediate)
    {
        if (!immediate)
        {
            yield return null;
            StartViewTransitionFX(CardViewMode.ICON, eType);
        }

        // Wait until the big card is finished transitioning so the hop doesn't happen immediately after a card comes down hand/bench
        while (_isBigTransitioning)
            yield return null;

        SwitchToCurrentHighlightForCardView(CardViewMode.ICON);

        if (_inner3dController)
        {
            _inner3dController.InnerCardRootObject.SetActive(false);
        }
        MainCardParts.CardCollider.enabled = false;
        InnerCardParts.CardCollider.enabled = false;
        // Attachment types other than Energy and Tool match no branch and skip the icon
        // transition.
        if (eType == Card3DAttachments.AttachmentType.Energy && attachments.IsEnergyBundleLoaded())
        {
            attachments.TransitionToEnergyIconImmediate(!immediate);
        }
        else if(eType == Card3DAttachments.AttachmentType.Tool && attachments.IsCardBundleLoaded())
        {
            attachments.TransitionToToolIconImmediate(!immediate);
        }
        else if (eType == Card3DAttachments.AttachmentType.Tool && !attachments.IsCardBundleLoaded())
        {
            yield return ManagerSingleton<ResourceManager>.instance.StartCoroutine(attachments.TransitionToToolIcon(!immediate));
        }
        else if (eType == Card3DAttachments.AttachmentType.Energy && !attachments.IsEnergyBundleLoaded())
        {
            yield return ManagerSingleton<ResourceManager>.instance.StartCoroutine(attachments.TransitionToEnergyIcon(!immediate));
        }
        _mainCardObjectsGO.SetActive(false);
        _mainCardRenderer.enabled = true; //for some reason, if you use the TransitionToHidden then go ToIcon without all of this, the _mainCardRenderer is left dissabled.
        cardViewMode = CardViewMode.ICON;
        transitionCompleteCallback();
    }

    /// <summary>
    /// Waits for any big-card init, then turns off highlights, the main renderer, the condensed
    /// root and both colliders.
    /// </summary>
    public IEnumerator IE_TransitionToHidden()
    {
        while (_isBigTransitioning)
            yield return null;

        SwitchToCurrentHighlightForCardView(CardViewMode.HIDDEN);
        _mainCardObjectsGO.SetActive(false);
        _mainCardRenderer.enabled = false;

        if (_inner3dController)
        {
            _inner3dController.InnerCardRootObject.SetActive(false);
        }
        MainCardParts.CardCollider.enabled = false;
        InnerCardParts.CardCollider.enabled = false;
        cardViewMode = CardViewMode.HIDDEN;
    }

    /// <summary>
    /// Repeats the BIG guard for callers that start this coroutine directly.
    /// </summary>
    public IEnumerator IE_TransitionToBigCard(CardInfo cardInfo, bool immediate)
    {
        if (cardViewMode == CardViewMode.BIG)
            yield break;

        if (!immediate)
        {
            yield return null;
            StartViewTransitionFX(CardViewMode.BIG);
        }

        // Leaving ICON detaches the attachment that was shown as the icon.
        if(cardViewMode == CardViewMode.ICON)
        {
            attachments.DetachCurrentAttachment();
        }

        // Renderers stay off while the big card loads. Colliders and mode switch at once, so other
        // calls see BIG during the wait.
        _mainCardRenderer.enabled = false;
        _cardBackRenderer.enabled = false;
        MainCardParts.CardCollider.enabled = true;
        InnerCardParts.CardCollider.enabled = false;
        cardViewMode = CardViewMode.BIG;

        // Because the big init finishes inside StartCoroutine, the wait below normally exits right
        // away.
        if (!_isBigCardInitialized)
        {
            _isBigTransitioning = true;
            Initialize(cardInfo, true);
        }
        while (_isBigTransitioning)
            yield return null;
        // If TransitionToHidden ran during the wait, the renderers stay off.
        if (cardViewMode != CardViewMode.HIDDEN)
        {
            _mainCardRenderer.enabled = true;
            _cardBackRenderer.enabled = true;
            _mainCardObjectsGO.SetActive(true);
        }
        if (_inner3dController)
        {
            ForceOffCondensedCard();
        }
        _toolScaler = -1;
        TransitionHolders(true);
        SwitchToCurrentHighlightForCardView(CardViewMode.BIG);
    }

    /// <summary>
    /// Switches colliders and mode to SMALL, builds the condensed card on first use and waits for
    /// it. It then applies the sleeve, shows the inner root and hides the full-size objects.
    /// </summary>
    public IEnumerator IE_TransitionToSmallCard(CardInfo cardInfo, bool immediate, bool autocomplete)
    {
        if (cardViewMode == CardViewMode.SMALL)
        {
            yield break;
        }

        if (immediate)
        {
            ShowGameObjectsForViewMode(CardViewMode.SMALL);
        }
        else
        {
            yield return null;
            StartViewTransitionFX(CardViewMode.SMALL);
        }
        
        // The sleeve defaults to the opponent's when card info is null.
        PlayerID whichPlayer = PlayerID.OPPONENT;
        if (cardInfo != null && cardInfo.isMyCard)
        {
            whichPlayer = PlayerID.LOCAL;
        }
        MainCardParts.CardCollider.enabled = false;
        InnerCardParts.CardCollider.enabled = true;
        cardViewMode = CardViewMode.SMALL;

        bool didFirstTimeInit = false;
        if (!_isSmallCardInitialized)
        {
            _isTransitioning = true;
            _isCondensedArtInitialized = false;
            didFirstTimeInit = true;
            Initialize(cardInfo, false);
        }
        while (_isTransitioning)
            yield return null;

        //Setting up some Condensed Card data for the purposes of mulligan only, these aren't owned by the tree and will only be set at specific times
        //pulled out into its own method rather than in the Condensed Card Initalization because we don't want it expensively doing things all the time
        if (!didFirstTimeInit)
        {
            SetupCondensedFrameElements(cardInfo);
        }


        SetupCondensedCardBack(whichPlayer);
        if (_inner3dController)
        {
            _inner3dController.InnerCardRootObject.SetActive(true);
        }
        _mainCardObjectsGO.SetActive(false);
        _toolScaler = 1;
        TransitionHolders(false);
        SwitchToCurrentHighlightForCardView(CardViewMode.SMALL);
    }

    public void TransitionHolders(bool toBig)
    {
        attachments.TransitionHolders(toBig);
        badges.TransitionHolders(toBig);
    }

    #endregion

    /// <summary>
    /// Fetches the material lazily if Awake has not run yet. The texture property read depends on
    /// the FX type.
    /// </summary>
    public Texture GetCardTexture()
    {
        if (_mainCardMaterial == null)
        {
            SetupDefaultMaterials();
        }
        if (_cardFXType == CardFXType.STANDARD)
        {
            return _mainCardMaterial.GetTexture("_MainTex");
        }
        return _mainCardMaterial.GetTexture("_CardColorDiffuse");
    }

    public bool DoesCondensedExist()
    {
        return _inner3dController != null;
    }

    /// <summary>
    /// Assumes an inner card exists; check DoesCondensedExist first.
    /// </summary>
    public Texture GetCondensedCardTexture()
    {
        return _inner3dController.GetActiveCondensedArtRenderer().sharedMaterial.GetTexture("_MainTex");
    }

    /// <summary>
    /// Counterpart of HideAttached3DObjects; selection highlights are recomputed instead of
    /// restored.
    /// </summary>
    public void ShowAttached3DObject()
    {
        ReEvaluateSelectionHighlights();
        attachments.Show(true);
        statusEffects.ToggleStatusEffects(true);
        badges.ShowAllBadges();
    }

    public void HideAttached3DObjects()
    {
        ClearHighlights();
        attachments.Show(false);
        statusEffects.ToggleStatusEffects(false);
        badges.HideAllBadges();
    }

    public float GetLossyScale()
    {
        return Mathf.Clamp(transform.lossyScale.x, 1f, 1f);
    }

    public void SetToDamageMode()
    {
        _thisCard.health.HideMaxHealth();
        graphic.SetToDamageMode();
        badges.SetToDamageMode();
    }

    /// <summary>
    /// Mirroring turns the anchor 180 degrees about Y. A non-mirrored call sets it back to 0,
    /// undoing an earlier mirror.
    /// </summary>
    public void ShowPrizeIndex(int index, bool isMirrored = false)
    {
        _prizeSlotLabel.SetIndex(_thisCard.playerID, index);
        _prizeSlotLabel.ShowLabel(true);
        _orientationIndependentAnchor.localRotation = Quaternion.Euler(0f, isMirrored ? 180f : 0f, 0f);
    }

    public void HidePrizeIndex()
    {
        _prizeSlotLabel.ShowLabel(false);
    }

    /// <summary>
    /// Enabling picks the collider for the current mode: SMALL gets the inner one, and every other
    /// mode, including ICON and HIDDEN, gets the main one. Disabling turns both off.
    /// </summary>
    public void ToggleCollider(bool state)
    {
        if (state)
        {
            if (cardViewMode == CardViewMode.SMALL)
            {
                InnerCardParts.CardCollider.enabled = true;
            }
            else
            {
                MainCardParts.CardCollider.enabled = true;
            }
        }
        else
        {
            MainCardParts.CardCollider.enabled = false;
            InnerCardParts.CardCollider.enabled = false;
        }
    }

    /// <summary>
    /// Toggles the whole game object of the main renderer; Initialize always turns it on first.
    /// </summary>
    public void ToggleRenderer(bool state)
    {
        if (state)
        {
            _cardRendererGroup.SetActive(true);
        }
        else
        {
            _cardRendererGroup.SetActive(false);
        }
    }
}
