/*
 * The state setter carries the current value across before switching: it matches the typed text to
 * a dropdown option, or copies the selected option's text into the field, and then shows only the
 * active control. GetData reads whichever control is active. OnUseToggle and toggleCallback both
 * go through the setter, and Start syncs the toggle and visibility to the serialized state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Stores state for some data the user wants to add/get, and one of two ways of adding the data
// - straight up text, or choosing from a shared category of data (fed to the dropdown).
// Used to switch between a dropdown with the options, or having the user type in a string.
// This gives the feature a bit more versatility.
public class TextOrDropdownController : MonoBehaviour
{
    public enum State
    {
        Text,
        Dropdown
    }

    [SerializeField] private TMP_InputField _textField = null;

    [SerializeField] private TMP_Dropdown _dropdown = null;

    private bool _toggleCallback = false;

    public bool toggleCallback
    {
        get => _toggleCallback;
        // True selects Dropdown and false selects Text; OnUseToggle does not update this flag, so
        // it can disagree with state.
        set
        {
            _toggleCallback = value;
            if (_toggleCallback)
            {
                state = State.Dropdown;
            }
            else
            {
                state = State.Text;
            }
        }
    }

    [SerializeField] private State _state;


    public State state
    {
        get
        {
            return _state;
        }

        set
        {
            // The carry-over follows the old state and runs even when the new value is the same.
            State oldState = _state;

            // Without both controls assigned, only the state and the visibility change.
            if (_dropdown && _textField)
            {
                switch (oldState)
                {
                    case State.Text:
                    {
                        int numOptions = _dropdown.options.Count;
                        for (int i = 0; i < numOptions; i++)
                        {
                            if (_dropdown.options[i].text == _textField.text)
                            {
                                // Takes the first option whose text matches exactly, without
                                // raising onValueChanged; if none matches, the previous selection
                                // stays.
                                _dropdown.SetValueWithoutNotify(i);
                                break;
                            }
                        }
                    }
                        break;
                    case State.Dropdown:
                        // Requires at least one option, since an empty options list makes this
                        // index out of range.
                        _textField.text = _dropdown.options[_dropdown.value].text;
                        break;
                }
            }

            _state = value;

            UpdateShowing();
        }
    }

    [SerializeField] private Toggle _stateToggle = null;

    void UpdateShowing()
    {
        if (_dropdown)
        {
            _dropdown.gameObject.SetActive(state == State.Dropdown);
        }

        if (_textField)
        {
            _textField.gameObject.SetActive(state == State.Text);
        }
    }

    public string GetData()
    {
        string dataString = "";
        // Returns "" if either control is unassigned, even when the active one exists.
        if (_dropdown && _textField)
        {
            switch (state)
            {
                case State.Text:
                    dataString = _textField.text;
                    break;
                case State.Dropdown:
                    dataString = _dropdown.options[_dropdown.value].text;
                    break;
            }
        }

        return dataString;
    }

    public void OnUseToggle()
    {
        switch (state)
        {
            case State.Dropdown:
                state = State.Text;
                break;
            case State.Text:
                state = State.Dropdown;
                break;
        }
    }

    void Start()
    {
        if (_stateToggle)
        {
            _stateToggle.isOn = state == State.Dropdown;
        }

        // The serialized _state never passed through the setter, so visibility is applied here
        // once.
        UpdateShowing();
    }
}
