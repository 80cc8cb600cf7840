/*
 * Drives a test panel for playing FX. Once FXManager reports that loading is done, it registers
 * itself with the manager, wires the dropdown and button listeners, and fills the count dropdown.
 * A Toggle method picks the spawn type and refills the FX dropdown from the manager's attack,
 * board or authored lists. The count dropdown shows that many extra cards. The fire button then
 * builds a target list and passes the selected name to the manager. FXSpawn reads the selected
 * name and spawn type as shared state and does nothing until both are set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using PathologicalGames;

using LANNOLIX.Coroutines;
using UnityEngine.UI;

public class FXAuthoringController : MonoBehaviour {
    [SerializeField] Dropdown _fxListDropdown;
    [SerializeField] Dropdown _condensedCountDropdown;
    private string _currentCondensedCount;
    [SerializeField] Button _fireFXButton;
    private string _currentSelectedItem;
    [SerializeField] GameObject _loadingObject;
    [SerializeField] Toggle _attackToggle;
    [SerializeField] Toggle _boardToggle;
    [SerializeField] Toggle _authoredToggle;
    [SerializeField] Card3D _mainCard;
    /// <summary>
    /// Extra target cards. CondensedCountSelection indexes entries 0 to 5, so this list needs at
    /// least six entries.
    /// </summary>
    public List<Card3D> _condensedCardList = new List<Card3D>();

    /// <summary>
    /// Stays None until one of the Toggle methods runs, so FXSpawn returns early until then.
    /// </summary>
    private FXSpawnType _localSpawnType = FXSpawnType.None;

    public IEnumerator Start() {
        // Polls once per frame, so listeners and options are only wired after FXManager has
        // finished loading.
        while (!ManagerSingleton<FXManager>.instance._isDoneLoading) {
            yield return null;
        }

        ManagerSingleton<FXManager>.instance._authoringController = this;

        _fxListDropdown.onValueChanged.AddListener((a) => { 
            FXSelection(_fxListDropdown); 
        });

        _condensedCountDropdown.onValueChanged.AddListener((a) => { 
            CondensedCountSelection(_condensedCountDropdown); 
        });

        _fireFXButton.onClick.AddListener(() => { 
            FXSpawn(_fireFXButton);
        });

        LoadFX();
        // The placeholder matches the text FXSpawn checks for, so pressing fire before choosing an
        // FX is ignored.
        _currentSelectedItem = "Select FX";
        _currentCondensedCount = "0";
        _fxListDropdown.captionText.text = "Select FX";
        _condensedCountDropdown.captionText.text = _currentCondensedCount;
        // Waits one frame before hiding the loading object.
        yield return null;

        _loadingObject.SetActive(false);
    }

    public void LoadFX() {
        // Adds the counts 0 through 6 as text, which CondensedCountSelection parses back into
        // ints.
        for (int i = 0; i < 7; i++) {
            Dropdown.OptionData newOption = new Dropdown.OptionData();
            newOption.text = i.ToString();
            _condensedCountDropdown.options.Add(newOption);
        }

        // All extra cards start hidden, matching the initial count of "0".
        for (int i = 0; i < _condensedCardList.Count; i++) {
            _condensedCardList[i].gameObject.SetActive(false);
        }
    }

    public void FXSelection(Dropdown drop) {
        _currentSelectedItem = drop.options[drop.value].text;
    }

    public void CondensedCountSelection(Dropdown drop) {
        _currentCondensedCount = drop.options[drop.value].text;
        // Example: selecting "3" activates entries 0 to 2, and the second loop hides entries 3 to
        // 5. Selecting "6" activates 0 to 5 and leaves the second loop empty.
        for (int i = 0; i < int.Parse(_currentCondensedCount); i++) {
            _condensedCardList[i].gameObject.SetActive(true);
        }

        for (int i = int.Parse(_currentCondensedCount); i < 6; i++) {
            _condensedCardList[i].gameObject.SetActive(false);
        }
    }

    public void FXSpawn(Button button) {
        // Ignores the press while the placeholder is selected or no spawn type has been chosen.
        if (_currentSelectedItem == "Select FX" || _localSpawnType == FXSpawnType.None) {
            return;
        }

        List<Card3DAttackInfo> cardList = new List<Card3DAttackInfo>();
        if (_localSpawnType == FXSpawnType.Attack) {
            // The main card always comes first, followed by the active extra cards in list order,
            // each with amount 0 and the Damage type. GetAttackCardList builds the same list.
            cardList.Add(new Card3DAttackInfo(_mainCard, 0, HexFXType.Damage, null));
            
            foreach (Card3D c in _condensedCardList) {
                // activeInHierarchy is also false when a parent object is inactive, not only when
                // CondensedCountSelection hid the card.
                if (c.gameObject.activeInHierarchy) {
                    cardList.Add(new Card3DAttackInfo(c, 0, HexFXType.Damage, null));
                }
            }

            ManagerSingleton<FXManager>.instance.SpawnAttackFXEvent(_currentSelectedItem, 0f, 4f, 5f, FXCurveType.Linear, FXBoardType.Main, cardList, FXEventMovementType.Melee);
        }
        else if (_localSpawnType == FXSpawnType.Board) {
            // Board effects take only the name, so the card list stays empty on this path.
            ManagerSingleton<FXManager>.instance._board3dViewController.ProcessBoardEffects(_currentSelectedItem, true);
        }
        else if (_localSpawnType == FXSpawnType.Authored) {
            cardList.Add(new Card3DAttackInfo(_mainCard, 0, HexFXType.Damage, null));

            foreach (Card3D c in _condensedCardList) {
                if (c.gameObject.activeInHierarchy) {
                    cardList.Add(new Card3DAttackInfo(c, 0, HexFXType.Damage, null));
                }
            }

            ManagerSingleton<FXManager>.instance.LoadAuthoredAttackFXEvent(_currentSelectedItem, cardList);
        }
    }

    public List<Card3DAttackInfo> GetAttackCardList() {
        List<Card3DAttackInfo> cardList = new List<Card3DAttackInfo>();
        cardList.Add(new Card3DAttackInfo(_mainCard, 0, HexFXType.Damage, null));

        foreach (var card in _condensedCardList) {
            if (card.gameObject.activeInHierarchy) {
                cardList.Add(new Card3DAttackInfo(card, 0, HexFXType.Damage, null));
            }
        }

        return cardList;
    }
    public void ToggleAttack() {
        _localSpawnType = FXSpawnType.Attack;
        _fxListDropdown.ClearOptions();
        var options = ManagerSingleton<FXManager>.instance.GetAttackFXDictionary();

        foreach (var kvp in options) {
            foreach (var fx in kvp.Value) {
                Dropdown.OptionData newOption = new Dropdown.OptionData();
                // The option text is the segment after the first slash; for example, "a/b/c" shows
                // "b".
                string[] parsedString = fx.Value.Split('/');
                newOption.text = parsedString[1];
                _fxListDropdown.options.Add(newOption);
            }
        }

        // Setting value to 0 does not raise onValueChanged when it was already 0, so the caption
        // and selection are set by hand to match the new list.
        _fxListDropdown.value = 0;
        _fxListDropdown.captionText.text = _fxListDropdown.options[0].text;
        _currentSelectedItem = _fxListDropdown.options[0].text;
    }

    public void ToggleBoard() {
        _localSpawnType = FXSpawnType.Board;
        _fxListDropdown.ClearOptions();
        var options = ManagerSingleton<FXManager>.instance.GetBoardFXDictionary();

        foreach (var kvp in options) {
            Dropdown.OptionData newOption = new Dropdown.OptionData();
            string[] parsedString = kvp.Value.Split('/');
            newOption.text = parsedString[1];
            _fxListDropdown.options.Add(newOption);
        }

        _fxListDropdown.value = 0;
        _fxListDropdown.captionText.text = _fxListDropdown.options[0].text;
        _currentSelectedItem = _fxListDropdown.options[0].text;
    }

    public void ToggleAuthored() {
        _localSpawnType = FXSpawnType.Authored;

        _fxListDropdown.ClearOptions();
        // Authored names are shown as they are, without splitting.
        var authoredFXList = ManagerSingleton<FXManager>.instance.GetAuthoredFXList();
        for (int i = 0; i < authoredFXList.Count; i++) {
            Dropdown.OptionData newOption = new Dropdown.OptionData();
            newOption.text = authoredFXList[i];
            _fxListDropdown.options.Add(newOption);
        }

        _fxListDropdown.value = 0;
        _fxListDropdown.captionText.text = _fxListDropdown.options[0].text;
        _currentSelectedItem = _fxListDropdown.options[0].text;
    }
}
