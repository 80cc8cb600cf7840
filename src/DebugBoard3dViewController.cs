/*
 * Drives board effects from the keyboard for testing. Awake builds a MatchBoardFXController whose
 * spawn and despawn callbacks instantiate and destroy prefab copies. It also fills two
 * key-to-prefab-name maps that the optional debug UI displays. Each frame, Update polls the keys:
 * digits play the persistent entry at that index (or its reduced, pulse or dissolve counterpart),
 * letters play one-shots, Backspace dissolves the last persistent pick and Space clears the board.
 * _lastPersistentPos carries state from one key press to the next.
 */
using System;
using System.Collections.Generic;
using LANNOLIX.Coroutines;
using UnityEngine;

public class DebugBoard3dViewController : MonoBehaviour
{
    [SerializeField] private BoardFXLandscapeDebugUI debugBoardUI;
    /// <summary>
    /// Indexed in parallel with persistentReducedMainPrefabs, persistentMaskPrefabs and
    /// dissolvePrefabs by the digit key. Update walks this list's count and indexes those three
    /// lists without checking their lengths, so they must be at least as long; pulsePrefabs may be
    /// shorter.
    /// </summary>
    [SerializeField] private List<Transform> persistentMainPrefabs;
    [SerializeField] private List<Transform> persistentReducedMainPrefabs;
    [SerializeField] private List<Transform> persistentMaskPrefabs;
    [SerializeField] private List<Transform> dissolvePrefabs;
    [SerializeField] private List<Transform> pulsePrefabs;
    /// <summary>
    /// Each one-shot pairs with the oneshotMaskPrefabs entry at the same index and is bound to the
    /// letter keys a, b, c and so on, in list order.
    /// </summary>
    [SerializeField] private List<Transform> oneshotMainPrefabs;
    [SerializeField] private List<Transform> oneshotMaskPrefabs;
    [SerializeField] private Transform mainParent;
    [SerializeField] private Transform maskParent;
    public bool IsReducedFX { get; set; } = false;
    
    private Dictionary<char, string> _persistentKeymap = new Dictionary<char, string>();
    private Dictionary<char, string> _oneShotKeymap = new Dictionary<char, string>();
    private IBoardFXController  _controller;
    /// <summary>
    /// Index of the last persistent key played in full mode, or -1 at start and after a dissolve or
    /// clear. A repeat press of the same index becomes a pulse, and Backspace dissolves this index.
    /// </summary>
    private int _lastPersistentPos = -1;
    /// <summary>
    /// Whether Left Shift was held on the last full-mode persistent press; the reduced branch
    /// reuses this value rather than reading Shift again.
    /// </summary>
    private bool _lastPersistentOpponent;


    private void Awake()
    {
        // Awake runs before OnEnable, so the controller and both keymaps exist by the time
        // InitDebugBoardUI reads them.
        _controller = new MatchBoardFXController(mainParent, maskParent, OnSpawn, OnDespawn, AnywhereCoroutine.Instance.@unmanaged, Debug.unityLogger );
        CreatePersistentKeymap();
        CreateOneShotKeymap();
        ShowPersistentKeymap(true);
    }

    private void OnEnable()
    {
        InitDebugBoardUI();
    }
    
    private void InitDebugBoardUI()
    {
        if (!debugBoardUI)
        {
            return;
        }
        
        debugBoardUI.SetReducedFxToggle(IsReducedFX, true);
        debugBoardUI.UpdateKeyMapText(_persistentKeymap, _oneShotKeymap);
    }
    
    private void ShowPersistentKeymap(bool isShowing)
    {
        if (debugBoardUI)
        {
            debugBoardUI.gameObject.SetActive(isShowing);
        }
    }

    private void CreateOneShotKeymap()
    {
        for (int i = 0; i < oneshotMainPrefabs.Count; i++)
        {
            // Keys are 'a', 'b' and so on in list order, matching the letter keys Update polls;
            // only the prefab name is stored, for display.
            _oneShotKeymap.Add((char) ('a' +  i), oneshotMainPrefabs[i].name);
        }
    }
    
    
    private void CreatePersistentKeymap()
    {
        for (int i = 0; i < persistentMainPrefabs.Count; i++)
        {
            // Keys are '0', '1' and so on in list order; past index nine the chars run into
            // punctuation.
            _persistentKeymap.Add((char) ('0' +  i), persistentMainPrefabs[i].name);
        }
    }
    
    private void  Update()
    {
        // Escape toggles the UI panel's active state; this is skipped when no UI is assigned.
        if (Input.GetKeyUp(KeyCode.Escape) && debugBoardUI)
        {
            ShowPersistentKeymap(!debugBoardUI.gameObject.activeSelf);
        }
        
        for (int i = 0; i < persistentMainPrefabs.Count; i++)
        {
            // KeyCode digit values equal their ASCII chars, so '0' + 3 yields KeyCode.Alpha3;
            // index 10 is remapped to Semicolon.
            KeyCode keyCode = (KeyCode) ('0' + i);
            if (i == 10)
            {
                keyCode = KeyCode.Semicolon;
            }
            
            // Spawn transitions into persistent effect
            if (Input.GetKeyDown(keyCode))
            {
                // The energy type is always parsed from the reduced prefab's name, even in full
                // mode.
                EnergyType energyType = GetPrefabEnergyType(persistentReducedMainPrefabs[i].name);
                if (IsReducedFX)
                {
                    _controller.PlayCenterBoardEffect(persistentReducedMainPrefabs[i], persistentMaskPrefabs[i], !_lastPersistentOpponent, energyType, dissolvePrefabs[i]);
                    // Returning ends this frame's Update, so the one-shot, Backspace and Space
                    // keys are not checked on the same frame.
                    return;
                }
                else
                {
                    // Holding Left Shift plays the effect for the opponent; the controller
                    // receives the negation as localPlayer.
                    _lastPersistentOpponent = Input.GetKey(KeyCode.LeftShift);
                    // Pressing the same digit twice in a row plays that index's pulse when one
                    // exists; for example, 2 then 2 gives pulsePrefabs[2]. Otherwise the
                    // persistent effect starts with its mask.
                    if (_lastPersistentPos == i && i < pulsePrefabs.Count)
                    {
                        _controller.PlayCenterBoardEffect(pulsePrefabs[i], null,!_lastPersistentOpponent, energyType);
                    }
                    else
                    {
                        _controller.PlayCenterBoardEffect(persistentMainPrefabs[i], persistentMaskPrefabs[i], !_lastPersistentOpponent, energyType);
                    }
                    _lastPersistentPos = i;
                }
            }
        }
        
        for (int i = 0; i < oneshotMainPrefabs.Count; i++)
        {
            // Spawn One Shot
            if (Input.GetKeyDown((KeyCode) ('a' + i)))
            {
                bool opponent = Input.GetKey(KeyCode.LeftShift);
                _controller.PlayCenterBoardEffect(oneshotMainPrefabs[i], oneshotMaskPrefabs[i],!opponent);
            }
        }

        // Acts only after a full-mode persistent press whose index has a dissolve prefab.
        // Resetting to -1 means a second Backspace does nothing.
        if (Input.GetKeyDown(KeyCode.Backspace) && _lastPersistentPos > -1 &&
            _lastPersistentPos < dissolvePrefabs.Count)
        {
            EnergyType energyType = GetPrefabEnergyType(dissolvePrefabs[_lastPersistentPos].name);
            _controller.PlayCenterBoardEffect(dissolvePrefabs[_lastPersistentPos], persistentMaskPrefabs[_lastPersistentPos], !_lastPersistentOpponent, energyType);
            _lastPersistentPos = -1;
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            _controller.ClearBoard();
            _lastPersistentPos = -1;
        }
    }
    
    // Prefab names:
    // e.g. Persistent_Energy_Psychic
    // or Persistent_Psychic
    private static EnergyType GetPrefabEnergyType(string prefabName)
    {
        // 'Persistent_Energy_Psychic' splits into three parts with 'Energy' second, so the third
        // part 'Psychic' is used. 'Persistent_Psychic' uses its second part. A name with no
        // underscore keeps the default 'Energy'.
        string[] prefabParts = prefabName.Split('_');
        string energyTypeStr = EnergyType.Energy.ToString();
        if (prefabParts.Length > 1)
        {
            energyTypeStr = prefabParts.Length > 2 && prefabParts[1].Equals("Energy", StringComparison.OrdinalIgnoreCase) ? prefabParts[2] : prefabParts[1];
            // 'Dark' is special-cased to EnergyType.Darkness before parsing.
            if (energyTypeStr.Equals("Dark", StringComparison.OrdinalIgnoreCase))
                return EnergyType.Darkness;
        }

        // Parsing ignores case, and a name that matches no enum member falls back to
        // EnergyType.Energy.
        if (!Enum.TryParse(energyTypeStr, true, out EnergyType energyType))
        {
            energyType = EnergyType.Energy;
        }
        
        return energyType;
    }
    
    
    private BoardFXSettings OnSpawn(Transform fx)
    {
        // Returns null when the copy has no BoardFXSettings; the controller tests for that and
        // logs an error.
        return Instantiate(fx).GetComponent<BoardFXSettings>();
    }
    
    private void OnDespawn(BoardFXSettings fx)
    {
        // Destroys the whole GameObject the settings component sits on.
        Destroy(fx.gameObject);
    }
}
