/*
 * Wraps a Unity Toggle with group coordination, silent state changes and overridable hooks.
 * ToggleChanged is the path for every state change: it reports to the parent ImprovedToggleGroup,
 * runs OnToggleChanged unless silenced, then refreshes the graphics. SetState_Silent sets
 * silenceCallback around that path so that hook-driven events and listeners stay quiet.
 */
using UnityEngine;
using UnityEngine.UI;


#region Wrappers
/// <summary>
/// Raises its serialized event from OnToggleChanged, so the event is skipped whenever the state is
/// set through SetState_Silent.
/// </summary>
public class SilencableToggle : ImprovedToggle
{
    [Header("This event will not fire if state is set via SetState_Silent")]
    [SerializeField]
    private Toggle.ToggleEvent onToggleChanged;

    protected override void OnToggleChanged(bool newValue)
    {
        onToggleChanged.Invoke(newValue);
    }

    public Toggle.ToggleEvent onToggleChangedEvent
    {
        get { return onToggleChanged; }
    }
}

public class ImprovedSilencableToggle : GraphicColorChangeToggle
{
    [Header("This event will not fire if state is set via SetState_Silent")]
    [SerializeField]
    private Toggle.ToggleEvent onToggleChanged;

    protected override void OnToggleChanged(bool newValue)
    {
        onToggleChanged.Invoke(newValue);
    }

    public Toggle.ToggleEvent onToggleChangedEvent
    {
        get { return onToggleChanged; }
    }
}
#endregion

[RequireComponent(typeof(Toggle))]
public class ImprovedToggle : MonoBehaviour
{
    #region Members
    [SerializeField]
    private Toggle myToggle;

    [SerializeField]
    protected ImprovedToggleGroup parentGroup;

    private bool silenceCallback;
    #endregion

    #region Properties

    public Toggle MyToggle
    {
        get
        {
            if(myToggle == null)
            {
                myToggle = GetComponent<Toggle>();
            }

            return myToggle;
        }
    }

    public int ParentGroupID
    {
        get
        {
            // -1 identifies a toggle that has no group.
            if(!parentGroup)
            {
                return -1;
            }

            return parentGroup.GetInstanceID();
        }
    }

    public bool IsOn { get { return MyToggle.isOn; } }
    #endregion

    #region Functions

    public void SetParentGroup(ImprovedToggleGroup newParentGroup)
    {
        parentGroup = newParentGroup;
    }

    public void ToggleChanged(bool isOn)
    {
        if(parentGroup != null)
        {
            // The group is told first, so it can adjust interactability and switch off sibling
            // toggles before this toggle's own hook and graphics run.
            parentGroup.FilterStatusChanged(this, silenceCallback);
        }

        if (!silenceCallback)
        {
            OnToggleChanged(isOn);
        }

        UpdateToggleGraphics(isOn);
    }

    public void SetInteractability(bool isInteractable)
    {
        if(isInteractable == MyToggle.interactable)
        {
            return;
        }

        // The MyToggle access above has already filled myToggle, so the field is set here.
        myToggle.interactable = isInteractable;
        OnInteractableChanged(isInteractable);
    }

    public void SetState_Silent(bool newState)
    {
        silenceCallback = true;
        // Setting without notify keeps onValueChanged listeners quiet; ToggleChanged is then
        // called directly so the group and graphics still update.
        MyToggle.SetIsOnWithoutNotify(newState);
        ToggleChanged(newState);

        if (parentGroup != null)
        {
            // In a group that requires a selection, a toggle set on can't be clicked off, and a
            // toggle set off becomes clickable again.
            if(!parentGroup.AllowNoSelection)
                myToggle.interactable = !newState;
        }

        silenceCallback = false;
        UpdateToggleGraphics(newState);
    }

    public void SetState_Reinvoke(bool isOn)
    {
        // An already-on toggle re-invokes onValueChanged with the given value without changing
        // isOn. An off toggle is assigned normally, which notifies listeners only if the value
        // changes.
        if (MyToggle.isOn)
        {
            myToggle.onValueChanged.Invoke(isOn);
        }
        else
        {
            myToggle.isOn = isOn;
        }
    }

    protected virtual void OnInteractableChanged(bool newInteractability) { }
    protected virtual void OnToggleChanged(bool newValue) { }
    protected virtual void UpdateToggleGraphics(bool newValue) { }
    #endregion
}
