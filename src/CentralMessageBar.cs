/*
 * Shows a message bar with an optional done button. Each Setup variant only fills the text: a raw
 * string with energy braces replaced, a localization ID with optional format arguments, or IDs
 * whose arguments are themselves IDs. All of them then share FinishSetup, which places the bar
 * vertically, wires the done button and text margins and shows the bar. Close hides the bar and
 * resets the button, while SetMessageBarVisibility separately drives the animator's Visible flag
 * and IsOpen. The disabled flag set by FocusDoneButton decides whether SetButtonInteractability
 * may change the button.
 */
using LANNOLIX.Events;
using LANNOLIX.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CentralMessageBar : MonoBehaviour {

    [Header("Internal References")]
    [SerializeField]
    private TextMeshProUGUI messageText;
    [SerializeField]
    private LocText messageLocText;
    [SerializeField]
    private Button doneButton;
    [SerializeField]
    private RectTransform doneButtonRegion;

    [SerializeField]
    private AnimatedSetActive activeSetter = null;

    [Header("Designer Variables")]
    [SerializeField]
    private bool limitWidth;
    [SerializeField]
    private float maxWidth = 1390f;
    [SerializeField]
    private float defaultMarginPadding = 100f;

    //Private variables
    private Animator mAnim;
    private RectTransform myRect;

    public bool focused;
    public bool disabled;
    public bool tapToDismiss;

    public Transform DoneButtonTransform
    {
        get { return doneButton.transform; }
    }

    /// <summary>
    /// Casts and caches the transform on first read; the assignment inside the return both stores
    /// the value and returns it.
    /// </summary>
    public RectTransform MyRect
    {
        get
        {
            if (myRect == null)
            {
                return myRect = (RectTransform)transform;
            }
            return myRect;
        }
    }

    private void Start()
    {
        RectTransform rect = MyRect;

        // Example: a bar 1600 wide with maxWidth 1390 gets both horizontal anchors at the centre
        // and a fixed width of 1390; narrower bars keep their anchors.
        if (limitWidth)
        {
            if (myRect.rect.width > maxWidth)
            {
                rect.SetAnchorMinX(0.5f);
                rect.SetAnchorMaxX(0.5f);
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxWidth);
            }
        }
    }

    public string CurrText { get { return messageText.text; } }
    public bool IsOpen { get; private set; }

    public void Setup(string text, Button.ButtonClickedEvent doneButtonAction = null, float screenYpercent = 0.5f, bool closeBarOnButtonClick = true, bool tapToDismiss = false)
    {
        messageLocText.SetTextDirect(RichTextReplacementHelper.ReplaceEnergyBraces(text));
        FinishSetup(text, doneButtonAction, screenYpercent, closeBarOnButtonClick, tapToDismiss);
    }

    public void Setup(string textLocID, object[] textArgs, Button.ButtonClickedEvent doneButtonAction, float screenYpercent = 0.5f, bool closeBarOnButtonClick = true, bool tapToDismiss = false)
    {
        // A null argument array loads the string by ID alone; otherwise the arguments are
        // formatted into it.
        if (textArgs == null)
        {
            messageLocText.SetTextByID(textLocID);
        }
        else
        {
            messageLocText.SetTextByIDFormat(textLocID, textArgs);
        }

        FinishSetup(textLocID, doneButtonAction, screenYpercent, closeBarOnButtonClick, tapToDismiss);
    }

    // This is for specialized loc text where the args have their own replacement keys, as seen in account and deck notifications.
    public void SetupForSpecializedLoc(string locID, string[] args, Button.ButtonClickedEvent doneButtonAction, float screenYpercent = 0.5f, bool isMessage = true, bool isLit = false, bool closeBarOnButtonClick = true, bool tapToDismiss = false)
    {
        messageLocText.SetTextByIDFormatIDs(locID, args);
        FinishSetup(locID, doneButtonAction, screenYpercent, closeBarOnButtonClick, tapToDismiss);
    }

    private void FinishSetup(string text, Button.ButtonClickedEvent doneButtonAction, float screenYpercent = 0.5f, bool closeBarOnButtonClick = true, bool tapToDismiss = false)
    {
        if(mAnim == null)
        {
            mAnim = activeSetter.GetComponent<Animator>();
        }

        RectTransform rect = MyRect;
        this.tapToDismiss = tapToDismiss;

        // A negative fraction keeps the current vertical placement. Otherwise anchors and pivot
        // share the fraction and the offset is zeroed, so 0.5 centres the bar and 0.25 puts its
        // quarter-height point at a quarter of the parent's height.
        if (screenYpercent >= 0 )
        {
            rect.SetAnchorMaxY(screenYpercent);
            rect.SetAnchorMinY(screenYpercent);
            rect.SetPivotY(screenYpercent);
            rect.SetAnchoredPosY(0);
        }

        // Without a button the right text margin matches the left padding; with one it equals the
        // button region's width, so text stays clear of the button.
        if (doneButtonAction == null)
        {
            doneButton.gameObject.SetActive(false);
            messageText.margin = new Vector4(defaultMarginPadding, messageText.margin.y, defaultMarginPadding, messageText.margin.w);
        }
        else
        {
            doneButton.gameObject.SetActive(true);
            if (closeBarOnButtonClick)
            {
                // Close is added to the caller's event object itself, which then replaces the
                // button's onClick entirely.
                doneButtonAction.AddListener(Close);
            }
            doneButton.onClick = doneButtonAction;
            RefreshableListenerUtility.RefreshAttachedListeners(doneButton.gameObject);
            messageText.margin = new Vector4(defaultMarginPadding, messageText.margin.y, doneButtonRegion.rect.width, messageText.margin.w);
        }
        activeSetter.Show();
    }

    public void ShowDoneButton(Button.ButtonClickedEvent doneButtonAction, bool closeBarOnClick = true)
    {
        // Does nothing when the button is already active, so an action set earlier is kept.
        if (!doneButton.gameObject.activeSelf)
        {
            doneButton.gameObject.SetActive(true);
            if (closeBarOnClick)
            {
                doneButtonAction.AddListener(Close);
            }
            doneButton.onClick = doneButtonAction;
            RefreshableListenerUtility.RefreshAttachedListeners(doneButton.gameObject);
            messageText.margin = new Vector4(defaultMarginPadding, messageText.margin.y, doneButtonRegion.rect.width, messageText.margin.w);
        }
    }

    public void Close()
    {
        focused = false;
        doneButton.interactable = true;
        activeSetter.Hide();
        doneButton.gameObject.SetActive(false);
        SetButtonInteractability(true);
    }

    public void OnBarTapped()
    {
        // Closes only when the latest setup asked for tap dismissal.
        if (tapToDismiss)
        {
            Close();
        }
    }

    public void SetButtonInteractability(bool canClick)
    {
        // Ignored while FocusDoneButton(false) has the button disabled.
        if (!disabled)
            doneButton.interactable = canClick;
    }

    public void SetMessageBarVisibility(bool isOn)
    {
        // IsOpen reflects only calls to this method, not Setup or Close.
        IsOpen = isOn;
        if (mAnim == null)
        {
            mAnim = activeSetter.GetComponent<Animator>();
        }
        if (isOn)
        {
            // Only showing activates the object; hiding leaves it active and relies on the
            // animator's Visible flag.
            gameObject.SetActive(true);
            mAnim.SetBool("Visible", isOn);
        }
        else
        {
            mAnim.SetBool("Visible", isOn);
        }
    }

    public void FocusDoneButton(bool state)
    {
        if (state)
        {
            focused = true;
            disabled = false;
            doneButton.interactable = true;
        }
        else
        {
            // Setting disabled keeps SetButtonInteractability from re-enabling the button until
            // FocusDoneButton(true) runs.
            focused = false;
            disabled = true;
            doneButton.interactable = false;
        }
    }
}
