using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LANNOLIX.Coroutines;
using LANNOLIX.UnityCoroutineUtility;
using LANNOLIXCommand.Map.Runtime;
using LANNOLIXCommandSequence.Runtime;

/// <summary>
/// Drives the center board: colours it by energy type, plays persistent, pulse, dissolve and KO
/// effects through the FX controller, shows whose turn it is and spawns a touch effect where the
/// board is clicked.
/// </summary>
public class Board3dViewController : MonoBehaviour
{
    /// <summary>
    /// Hashed once so each turn change sets the animator integer without a string lookup.
    /// </summary>
    private static readonly int TurnIndicatorActive_AnimatorKey = Animator.StringToHash("Active");

    [SerializeField]
    private Renderer _centerBoardRenderer;
    public BoxCollider _boardCollider;
    /// <summary>
    /// Filled once in Start; an energy type missing from it makes SetHexColorScheme throw
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<EnergyType, Color> _energyColorDictionary = new Dictionary<EnergyType, Color>();

    /// <summary>
    /// All board colours have zero alpha, so only their RGB reaches the "_RedChannelColor" material
    /// property.
    /// </summary>
    [SerializeField]
    private Color _colorless = new Color(0.6588f, 0.6588f, 0.6588f, 0f);
    [SerializeField]
    private Color _dark = new Color(0f, 0.1368f, 0.1981f, 0f);
    [SerializeField]
    private Color _dragon = new Color(0.145f, 0.235f, 0.262f, 0f);
    [SerializeField]
    private Color _fairy = new Color(0.6588f, 0f, 0.4235f, 0f);
    [SerializeField]
    private Color _fighting = new Color(0.4745f, 0.235f, 0.0039f, 0f);
    [SerializeField]
    private Color _fire = new Color(0.7098f, 0.0588f, 0.0117f, 0f);
    /// <summary>
    /// Grass uses the same default value as dragon; the two only differ if changed in the
    /// inspector.
    /// </summary>
    [SerializeField]
    private Color _grass = new Color(0.145f, 0.235f, 0.262f, 0f);
    [SerializeField]
    private Color _lightning = new Color(0.4275f, 0.4f, 0f, 0f);
    [SerializeField]
    private Color _metal = new Color(0.2196f, 0.33f, 0.3529f, 0f);
    [SerializeField]
    private Color _psychic = new Color(0.447f, 0.2078f, 0.5098f, 0f);
    [SerializeField]
    private Color _water = new Color(0.0588f, 0.4078f, 0.698f, 0f);

    //FX Controller - Handles Requests for making FX
    private IBoardFXController _fxController;

    #region Transforms for Custom Board FX
    private Transform _renderFXDefaultHolder = default; // Parent Transform for the Board RenderTexture FX
    private Transform _renderFXMaskHolder = default; // Parent Transform for the Mask RenderTexture FX
    private Transform _renderFXMainHolder = default; // Parent Transform for the Color RenderTexture FX

    /// <summary>
    /// Of the bench holders only the mask ones are assigned, in Start, to each side's bench; bench
    /// anchoring parents to them.
    /// </summary>
    private Transform _renderBenchPlayerFXDefaultHolder = default; // Parent Transform for the Board RenderTexture FX
    private Transform _renderBenchPlayerFXMaskHolder = default; // Parent Transform for the Mask RenderTexture FX
    private Transform _renderBenchPlayerFXMainHolder = default; // Parent Transform for the Color RenderTexture FX
    private Transform _mainBenchPlayerBoardObject;
    private Transform _maskBenchPlayerBoardObject;
    private Transform _defaultBenchPlayerBoardObject;

    private Transform _renderBenchOpponentFXDefaultHolder = default; // Parent Transform for the Board RenderTexture FX
    private Transform _renderBenchOpponentFXMaskHolder = default; // Parent Transform for the Mask RenderTexture FX
    private Transform _renderBenchOpponentFXMainHolder = default; // Parent Transform for the Color RenderTexture FX
    private Transform _mainBenchOpponentBoardObject;
    private Transform _maskBenchOpponentBoardObject;
    private Transform _defaultBenchOpponentBoardObject;
    #endregion

    public Animator _playerTurnIndicatorAnimator;
    public Animator _opponentTurnIndicatorAnimator;

    public Camera _mainCamera;

    /* ***DEBUG*** */
    Vector3 pos;
    Vector3 dir;

    [Header("External References")]
    [SerializeField] BoardFXController _boardFXController;
    public BoardFXController BoardFX => _boardFXController;

    [SerializeField] AttackFXController _attackFXController;
    public AttackFXController AttackFX => _attackFXController;

    /// <summary>
    /// Runs as a coroutine so it can wait for FXManager to exist before registering itself and
    /// finding the FX anchors.
    /// </summary>
    public IEnumerator Start()
    {
        // Yields one frame at a time until the singleton is ready; nothing below may run before
        // FXManager.instance is set.
        while (FXManager.instance == null) { yield return null; }

        FXManager.instance._board3dViewController = this;
        // Each anchor is looked up under its named child; if the child is missing the matching
        // holder stays null.
        var mainBoardObject = _CoreUtils.FindTransformChildByName(BoardFX.gameObject, "MainObject");
        if (mainBoardObject)
        {
            _renderFXMainHolder =
                _CoreUtils.FindTransformChildByName(mainBoardObject.gameObject, "RenderTexture_FX_Anchor");
        }

        var defBoardObject = _CoreUtils.FindTransformChildByName(BoardFX.gameObject, "DefaultObject");
        if (defBoardObject)
        {
            _renderFXDefaultHolder =
                _CoreUtils.FindTransformChildByName(defBoardObject.gameObject, "RenderTexture_FX_Anchor");
        }

        var maskBoardObject = _CoreUtils.FindTransformChildByName(BoardFX.gameObject, "MaskObject");
        if (maskBoardObject)
        {
            _renderFXMaskHolder =
                _CoreUtils.FindTransformChildByName(maskBoardObject.gameObject, "RenderTexture_FX_Anchor");
        }

        // Bench effects are anchored on their side's bench.
        _renderBenchPlayerFXMaskHolder = MatchManager.instance.board.GetPlayer(PlayerID.LOCAL).bench.transform;
        _renderBenchOpponentFXMaskHolder = MatchManager.instance.board.GetPlayer(PlayerID.OPPONENT).bench.transform;

        // The FX controller only receives the main and mask holders; the default holder is found
        // but not passed on.
        _fxController = new MatchBoardFXController(
            _renderFXMainHolder, 
            _renderFXMaskHolder, 
            OnSpawn,
            OnDespawn, 
            AnywhereCoroutine.Instance.unmanaged, 
            Debug.unityLogger
        );

        // The board FX need the collider's half-size to map world hit points onto the board.
        _boardFXController._boardExtents = _boardCollider.bounds.extents;
        // Assumes the mask object was found; a missing "MaskObject" child throws here.
        _boardFXController.InitializePlaneBackground(maskBoardObject.gameObject);

        PopulateColorDictionary();

        // Falls back to the match camera when none is set in the inspector.
        if(_mainCamera == null)
        {
            _mainCamera = MatchManager.instance.cam.mainCamera;
        }
    }

    public void Update()
    {
        if (InputManager.IsClickBegin())
        {
            // Start may not have finished yet, so clicks before a camera is known are ignored.
            if (_mainCamera == null) { return; }

            // Touch effects are suppressed while any menu is open, except the board inspection
            // menu, which still shows the board.
            if (MatchManager.instance.MenuNavigation.IsAnyMenuOpen() &&
                !(MatchManager.instance.MenuNavigation.CurrentMenu is BoardInspectionMenu))
            {
                return;
            }

            RaycastHit hit;
            Ray ray = _mainCamera.ScreenPointToRay(Input.mousePosition);
            // Only hits on the "BoardCollider" layer count; the direction length does not matter
            // since the distance is infinite.
            if (Physics.Raycast(ray.origin, ray.direction * 1000, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("BoardCollider")))
            {
                Vector3 boardPosition = _boardFXController.TranslatePosition(hit.point);
                FXManager.instance.SpawnHexFXEvent(HexFXType.Touch, boardPosition, null, null, false, false);
            }
        }
    }

    #region New functions shared with MatchModal
    public Vector3 GetBoardPositionFromKnownPosition(Vector3 pos)
    {
        return _boardFXController.TranslatePosition(pos);
    }
    public Vector3 GetBoardPositionForFXSpawnFromCard(Vector3 pos)
    {
        return _boardFXController.TranslatePosition(pos);
    }
    /// <summary>
    /// Converts a screen position to a board position; returns Vector3.zero when the ray misses the
    /// board, which callers cannot tell apart from a hit at the origin.
    /// </summary>
    public Vector3 GetBoardPositionForFXSpawn(Vector3 pos)
    {
        RaycastHit hit;
        Ray ray = MatchManager.instance.cam.mainCamera.ScreenPointToRay(pos);
        if (Physics.Raycast(ray.origin, ray.direction * 1000, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("BoardCollider")))
        {
            return _boardFXController.TranslatePosition(hit.point);
        }
        else
        {
            return Vector3.zero;
        }
    }
    #endregion

    #region Rainier specific functions

    #region Custom Board FX
    /// <summary>
    /// Uses Add, so a second call throws on duplicate keys; it is only called once from Start.
    /// </summary>
    private void PopulateColorDictionary()
    {
        _energyColorDictionary.Add(EnergyType.COLORLESS, _colorless);
        _energyColorDictionary.Add(EnergyType.DARK, _dark);
        _energyColorDictionary.Add(EnergyType.DRAGON, _dragon);
        _energyColorDictionary.Add(EnergyType.FAIRY, _fairy);
        _energyColorDictionary.Add(EnergyType.FIGHTING, _fighting);
        _energyColorDictionary.Add(EnergyType.FIRE, _fire);
        _energyColorDictionary.Add(EnergyType.GRASS, _grass);
        _energyColorDictionary.Add(EnergyType.LIGHTNING, _lightning);
        _energyColorDictionary.Add(EnergyType.METAL, _metal);
        _energyColorDictionary.Add(EnergyType.PSYCHIC, _psychic);
        _energyColorDictionary.Add(EnergyType.WATER, _water);
    }

    private Transform GetCustomBoardRenderFXForType(CustomBoardFXType bType)
    {
        return FXManager.instance.GetCustomBoardRenderFXForType(bType);
    }

    private Transform GetBoardMaskRenderFXForType(CustomBoardFXType bType)
    {
        return FXManager.instance.GetBoardMaskRenderFXForType(bType);
    }

    private Transform GetCustomBoardRenderFXForType(EnergyType eType)
    {
        return FXManager.instance.GetCustomBoardRenderFXForType(eType);
    }

    private Transform GetCustomBoardReducedRenderFXForType(EnergyType eType)
    {
        return FXManager.instance.GetCustomBoardReducedRenderFXForType(eType);
    }

    private Transform GetBoardMaskRenderFXForType(EnergyType eType)
    {
        return FXManager.instance.GetBoardMaskRenderFXForType(eType);
    }

    private Transform GetDissolveBoardRenderFXForType(EnergyType eType)
    {
        return FXManager.instance.GetDissolveBoardRenderFXForType(eType);
    }
    
    private Transform GetPulseBoardRenderFXForType(EnergyType eType)
    {
        return FXManager.instance.GetPulseBoardRenderFXForType(eType);
    }
    #endregion

    #region Custom FX Anchor

    /// <summary>
    /// Board effects go under the mask holder; bench effects are reparented and have their local
    /// transform reset instead.
    /// </summary>
    public void AnchorHexFX(Transform tm, bool useBench = false, bool usePlayerBench = false)
    {
        if (useBench)
        {
            if (usePlayerBench)
            {
                _CoreUtils.ParentAndClear(_renderBenchPlayerFXMaskHolder, tm);
            }
            else
            {
                _CoreUtils.ParentAndClear(_renderBenchOpponentFXMaskHolder, tm);
            }
        }
        else
        {
            tm.SetParent(_renderFXMaskHolder);
        }
    }

    /// <summary>
    /// Both indicators go to 0 for any state other than LocalTurn or OpponentTurn.
    /// </summary>
    public void SetBoardTurnIndicator(MatchManager.MatchState whichPlayer)
    {
        _playerTurnIndicatorAnimator.SetInteger(TurnIndicatorActive_AnimatorKey,
            whichPlayer == MatchManager.MatchState.LocalTurn ? 1 : 0);
        _opponentTurnIndicatorAnimator.SetInteger(TurnIndicatorActive_AnimatorKey,
            whichPlayer == MatchManager.MatchState.OpponentTurn ? 1 : 0);
    }

    /// <summary>
    /// Only the main board is recoloured; other hex render types are ignored.
    /// </summary>
    public void SetHexColorScheme(FXBoardHexRenderType hType, EnergyType eType)
    {
        if (hType == FXBoardHexRenderType.JumboTron)
        {
            _centerBoardRenderer.material.SetColor("_RedChannelColor", _energyColorDictionary[eType]);
        }
    }

    public void SetHexColorScheme(FXBoardHexRenderType hType, Color cValue)
    {
        if (hType == FXBoardHexRenderType.JumboTron)
        {
            _centerBoardRenderer.material.SetColor("_RedChannelColor", cValue);
        }
    }

    #region Board Effects
    /// <summary>
    /// Uses the card's first energy type; cards with no info or no typing play nothing.
    /// </summary>
    public void ProcessBoardEffects(Card3D card, bool localPlayer)
    {
        if (card.cardInfo != null && card.cardInfo.cardTyping.Any())
        {
            PlayCenterBoardEffect(card.cardInfo.cardTyping.First(), localPlayer);
        }
    }

    public void ProcessBoardEffects(string boardID, bool localPlayer)
    {
        EnergyType energyType = FXManager.instance.GetBoardAttackEnergyType(boardID);
        PlayCenterBoardEffect(energyType, localPlayer);
    }

    /// <summary>
    /// Special play process handler for KO's. Called by Match Manager.
    /// </summary>
    /// <param name="card"></param>
    public void PlayKoBoardEffect(Card3D card)
    {
        bool localPlayer = (card.playerID == PlayerID.LOCAL);
        //Player that KO'ed a Card gets positive blessing from the heavens. 
        PlayCenterBoardEffect(CustomBoardFXType.Ko, localPlayer);

        //if no energy type we just return
        if (card.cardInfo != null && card.cardInfo.cardTyping.Any())
        {
            // get this card's type
            EnergyType energyType = card.cardInfo.cardTyping.First();
            
            // if the energy types do not match, player card types and opponent card types, then
            // we will queue up a dissolve FX for this card (must be the casualty card - the KO'ed card)
            // we only want to do this for the card that is actually getting KO'ed, not the attacking 
            // card
            if (!_fxController.DoPlayerEnergyTypesMatch() && _fxController.IsCurrentPersistentFxTheSameAs(energyType))
            {
                _fxController.QueueCenterBoardEffect(GetDissolveBoardRenderFXForType(energyType), null,
                    localPlayer, EnergyType.UNKNOWN);
            }
        }
    }

    /// <summary>
    /// General handling for playing all other custom board effects based on energy type.
    /// If persistent board FX is the same energy type requested, the FX will pulse.
    /// Otherwise the persistent FX for the requested energy type is played, with a
    /// dissolve FX when reduced board FX are in use.
    /// </summary>
    private void PlayCenterBoardEffect(EnergyType eType, bool localPlayer)
    {
        // determine if the current persistent FX is using this energy type
        // if so, we need to pulse that FX instead
        if (_fxController.IsCurrentPersistentFxTheSameAs(eType))
        {
            _fxController.PlayCenterBoardEffect(
                GetPulseBoardRenderFXForType(eType),
                null, localPlayer, eType);
        }
        else
        {
            // Reduced effects apply only in landscape with the reduced setting on; only then is a
            // dissolve effect passed along.
            bool useReduced = GameManager.IsLandscapeAspectRatio() && MatchManager.UseReducedBoardFX;

            Transform persistentFX = useReduced ? GetCustomBoardReducedRenderFXForType(eType) :
                GetCustomBoardRenderFXForType(eType);
            Transform dissolveFX = useReduced ? GetDissolveBoardRenderFXForType(eType) : null;
            _fxController.PlayCenterBoardEffect(persistentFX, GetBoardMaskRenderFXForType(eType),
                localPlayer, eType, dissolveFX);
        }
    }

    public void PlayCenterBoardEffect(CustomBoardFXType bType, bool localPlayer)
    {
        _fxController.PlayCenterBoardEffect(GetCustomBoardRenderFXForType(bType),
            GetBoardMaskRenderFXForType(bType), localPlayer);
    }
    #endregion

    /// <summary>
    /// Assumes every spawned prefab carries a BoardFXSettings component; otherwise the controller
    /// gets null.
    /// </summary>
    private BoardFXSettings OnSpawn(Transform fx)
    {
        return FXManager.instance.Spawn(fx).GetComponent<BoardFXSettings>();
    }

    private void OnDespawn(BoardFXSettings fx)
    {
        FXManager.instance.Despawn(fx.transform);
    }
    #endregion

    #endregion

    #region Outdated Board FX
    [Obsolete("Obsolete - Keeping for Reference")]
    public void PlayPlayerBoardEffect(Color matColor)
    {
    }
    [Obsolete("Obsolete - Keeping for Reference")]
    public void PlayOpponentBoardEffect(Color matColor)
    {
    }

    /// <summary>
    /// Update Center Board material based on NeutralLerp input from the Battle View Slider.
    /// </summary>
    /// <param name="val"></param>
    [Obsolete("Obsolete - Keeping for Reference")]
    public void ProcessCenterBoardSlider(float val)
    {
        _centerBoardRenderer.material.SetFloat("_NeutralLerp", val);
    }
    #endregion
}
