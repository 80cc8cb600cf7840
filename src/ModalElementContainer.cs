/*
 * Base class for modal drawers. Open takes a setup object and a list of option components, moves
 * the options into the scroll content, and sets up the header, bottom buttons, portrait and
 * auxiliary buttons and background blocker before starting the show motion. Subclasses supply the
 * animations through CustomShow, CustomHide and CustomCloseImmediate. This class tracks OpenState
 * around them and keeps one MotionCoroutine, which Show, Hide and Close stop before starting
 * another. Close runs the stored onClose callback once, then either animates out and fires
 * OnWindowClosureCleanup at the end, or snaps closed at once when the object is inactive.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;



public abstract class ModalElementContainer : MonoBehaviour
{
	[Header("Shared Inspector References")]
	[SerializeField] protected LayoutGroup layoutGroup = null;
	[SerializeField] protected RectTransform controlledRect = null;
	[SerializeField] protected ScrollRect scroller = null;
	[SerializeField] protected Graphic backgroundBlocker = null;
	[SerializeField] protected Button backgroundBlockerButton = null;
	[SerializeField] protected RectTransform bottomButtonContainer = null;
	/// <summary>
	/// bottomButtons and bottomButtonLabels are matched by index; the label list may be shorter
	/// than the button list, and null label entries are skipped.
	/// </summary>
	[SerializeField] protected List<Button> bottomButtons = null;
	[SerializeField] protected List<LocText> bottomButtonLabels = null;
	[SerializeField] protected GameObject PortraitButtonContainer = null;
	[SerializeField] protected Button portraitButton = null;
	[SerializeField] protected AuxiliaryButton auxButton = null;

	public List<Button> BottomButtons => bottomButtons;

	/// <summary>
	/// Holds the list passed to the latest Open and is null until then. FirstDrawerOption handles
	/// that case, while the loops below expect Open to have run.
	/// </summary>
	private List<ModalDrawerOption> currentOptions;
	public IEnumerable<ModalDrawerOption> CurrentOptions => currentOptions;

	public ModalDrawerOption FirstDrawerOption
	{
		get
		{
			if(currentOptions == null || currentOptions.Count == 0)
			{
				return null;
			}

			return currentOptions[0];
		}
	}
	/// <summary>
	/// Scans in list order, which is also sibling order after SetupOptions, so the earliest
	/// matching option wins; returns null when none matches.
	/// </summary>
	public T GetFirstDrawerOptionOfType<T>() where T : ModalDrawerOption
	{
		for (int i = 0; i < currentOptions.Count; i++)
		{
			if (currentOptions[i] is T option)
			{
				return option;
			}
		}
		return null;
	}

	/// <summary>
	/// Handle of the motion coroutine started last; it is not cleared when the coroutine finishes.
	/// </summary>
	protected Coroutine MotionCoroutine;
	
	protected RectTransform contentParent;

	[SerializeField] protected RectTransform header = null;
	[SerializeField] protected LocText titleText = null;

	/// <summary>
	/// Replaced by each Open with the callback from that call's setup data.
	/// </summary>
	private UnityAction onClose;

	/// <summary>
	/// Blocker mode requested by the last Open; Show restores it, while Close and Hide switch to
	/// CLICKTHROUGH.
	/// </summary>
	private BlockerState backgroundBlockerState;
	private bool auxButtonActive = false;

	public event UnityAction OnWindowClosureCleanup = null;

	public State OpenState
	{
		get; protected set;
	}

	public bool IsClosed => OpenState == State.Closed;
	public bool IsClosing => OpenState == State.Closing;
	public bool IsOpen => OpenState == State.Open;
	
	public enum State
	{
		Closed,
		Closing,
		Open,
		Opening
	}

	/// <summary>
	/// Closes without animation: hides the auxiliary button, lets the subclass snap its visuals,
	/// then fires onClose and OnWindowClosureCleanup in that order. It does not check the current
	/// state, so it also runs on a drawer that is already closed.
	/// </summary>
	public void SnapClosed()
	{
		if (auxButtonActive)
		{
			auxButton.Hide();
		}

		OpenState = State.Closing;
		CustomCloseImmediate();
		OpenState = State.Closed;
		// onClose runs here; Close invokes it itself only when it animates the close.
		onClose?.Invoke();

		OnWindowClosureCleanup?.Invoke();
	}

	public void RemoveAllWindowClosedCallbacks()
	{
		OnWindowClosureCleanup = null;
	}

	private IEnumerator ShowCoroutine()
	{
		if (auxButtonActive)
		{
			auxButton.Show();
		}

		OpenState = State.Opening;
		
		yield return CustomShow();

		OpenState = State.Open;
	}

	/// <summary>
	/// Hide passes false, so only a Close fires OnWindowClosureCleanup; in both cases the state
	/// ends at Closed.
	/// </summary>
	private IEnumerator HideCoroutine(bool triggerOnClose)
	{
		if (auxButtonActive)
		{
			auxButton.Hide();
		}

		OpenState = State.Closing;

		yield return CustomHide();

		OpenState = State.Closed;

		if (triggerOnClose)
		{
			OnWindowClosureCleanup?.Invoke();
		}
	}

	/// <summary>
	/// Hook run during Open after the listeners are reset and onClose is stored, but before the
	/// header, buttons and options are set up.
	/// </summary>
	protected virtual void CustomSetup(ModalContainerSetupData setupDataBase) { }

	/// <summary>
	/// Hook run right after the new options are parented and laid out, before the scroll reset and
	/// Show.
	/// </summary>
	protected virtual void HandleAddedOptions(List<ModalDrawerOption> options) { }

	public RectTransform ControlledRect => controlledRect;

	public void Open(ModalContainerSetupData drawerSetupData, List<ModalDrawerOption> newChildOptions, bool performShowOnlyIfWasClosed = false)
	{
		// Read before the state is set to Opening, otherwise the check for an open drawer would
		// always fail.
		bool wasOpen = IsOpen;
		OpenState = State.Opening;

		// Stops any running show or hide, whose remaining steps would otherwise overwrite the
		// Opening state when it resumes.
		StopRunningCoroutines();

		// Clears the listeners added by the previous Open before SetupBottomButtons adds new ones;
		// without this, a click would also run every earlier callback.
		ResetBottomButtonBehavior();
		this.onClose = drawerSetupData.onContainerClose;

		CustomSetup(drawerSetupData);

		UpdateHeaderText(drawerSetupData.HeaderName, drawerSetupData.HeaderLocID, drawerSetupData.HeaderArgs);

		SetupBottomButtons(drawerSetupData);
		SetupPortraitButton(drawerSetupData.PortraitButton);
		SetupAuxiliaryButton(drawerSetupData.AuxButtonSetup);

		backgroundBlockerState = drawerSetupData.BlockerState;
		SetBackgroundInteractionMode(backgroundBlockerState);

		SetupOptions(newChildOptions);
		HandleAddedOptions(newChildOptions);

		// 1 is the top of a ScrollRect's normalized range, so a reused drawer starts scrolled to
		// the top.
		scroller.verticalNormalizedPosition = 1f;
		((RectTransform)layoutGroup.transform).SetAnchoredPosY(0f);
		if (performShowOnlyIfWasClosed && wasOpen)
		{
			// An open drawer stays open without replaying the show; an interrupted motion is rerun.
			OpenState = State.Open;
		}
		else
		{
			Show();
		}
	}

	private void SetupAuxiliaryButton(AuxiliaryButtonSetup auxiliaryButtonSetup)
	{
		// Remembered so that ShowCoroutine, HideCoroutine and SnapClosed know whether to show or
		// hide the button; Setup runs whether or not the button is shown.
		auxButtonActive = auxiliaryButtonSetup.Show;
		auxButton.Setup(auxiliaryButtonSetup);
	}

	private void SetupPortraitButton(BottomButtonSetup buttonSetupData)
	{
		// When Show is false, the container's active state is left as it was.
		if (buttonSetupData.Show)
		{
			PortraitButtonContainer.gameObject.SetActive(buttonSetupData.Show);

			DynamicButtonAnimStates animState = portraitButton.GetComponent<DynamicButtonAnimStates>();
			if (animState)
			{
				if (buttonSetupData.StyleOverride != null)
				{
					animState.SetStyle(buttonSetupData.StyleOverride);
				}
				else
				{
					animState.SetToDefaultStyle();
				}
			}

			// The portrait button's listeners are not reset by ResetBottomButtonBehavior, so
			// they are cleared here before new ones are added.
			portraitButton.onClick.RemoveAllListeners();
			RefreshableListenerUtility.RefreshAttachedListeners(portraitButton.gameObject);
			SetupBottomButtonBehavior(portraitButton, buttonSetupData.OnClick, buttonSetupData.Close);
		}
	}

	private void SetupBottomButtons(ModalContainerSetupData containerSetupData)
	{
		// If the setupData wants the bottom buttons, the button list is not a waste of space, and there are bottom buttons to render...
		bool turnOnBottomContainer = containerSetupData.ShowBottomButtonRegion;
		bottomButtonContainer.gameObject.SetActive(turnOnBottomContainer);

		if (turnOnBottomContainer)
		{
			// Example: 3 setups and 2 buttons configures 2 buttons and logs an error; 1 setup and
			// 3 buttons configures one, and the second loop hides the other two.
			int numBottomButtonSetupToDo = Mathf.Min(containerSetupData.BottomButtonSetupList.Count, bottomButtons.Count);
			int buttonIndex = 0;

			if(containerSetupData.BottomButtonSetupList.Count > bottomButtons.Count)
			{
				Debug.LogError("On Drawer " + this.name + ", you are trying to set up more buttons than are present in the BottomButtonRegion!", bottomButtonContainer);
			}

			for (; buttonIndex < numBottomButtonSetupToDo; ++buttonIndex)
			{
				// An entry with Show false still gets its label, style and listeners; only its
				// button is inactive.
				bottomButtons[buttonIndex].gameObject.SetActive(containerSetupData.BottomButtonSetupList[buttonIndex].Show);

				// Bottom buttons do not need to be surrounded by text - if the setupData doesn't include a matching string label set...
				if (buttonIndex < bottomButtonLabels.Count && bottomButtonLabels[buttonIndex] != null)
				{
					bottomButtonLabels[buttonIndex].SetTextByID(containerSetupData.BottomButtonSetupList[buttonIndex].LabelLocID);
				}

				DynamicButtonAnimStates animState = bottomButtons[buttonIndex].GetComponent<DynamicButtonAnimStates>();
				if (animState)
				{
					if(containerSetupData.BottomButtonSetupList[buttonIndex].StyleOverride != null)
					{
						animState.SetStyle(containerSetupData.BottomButtonSetupList[buttonIndex].StyleOverride);
					}
					else
					{
						animState.SetToDefaultStyle();
					}
				}

				// Apply setup-dependent click behavior.
				SetupBottomButtonBehavior(bottomButtons[buttonIndex], containerSetupData.BottomButtonSetupList[buttonIndex].OnClick, containerSetupData.BottomButtonSetupList[buttonIndex].Close);
			}

			// buttonIndex carries over from the first loop, so only buttons without a setup entry
			// are hidden.
			for (; buttonIndex < bottomButtons.Count; ++buttonIndex)
			{
				bottomButtons[buttonIndex].gameObject.SetActive(false);
			}
		}
	}

	public void Close()
	{
		// Repeat calls while closing or closed do nothing, so onClose cannot fire twice for one
		// close.
		if(IsClosing || IsClosed)
		{
			return;
		}

		StopRunningCoroutines();
		// Background clicks pass through during the closing animation.
		SetBackgroundInteractionMode(BlockerState.CLICKTHROUGH);

		// For an inactive object, onClose is left to SnapClosed, so the callback runs once in
		// either branch.
		if (gameObject.activeSelf)
		{
			onClose?.Invoke();
		}

		// Coroutines cannot start on an inactive GameObject, so the instant close is used there.
		if(!gameObject.activeSelf)
		{
			SnapClosed();
		} 
		else
		{
			MotionCoroutine = StartCoroutine(HideCoroutine(true));
		}
	}
	
	public void Show()
	{
		StopRunningCoroutines();
		SetBackgroundInteractionMode(backgroundBlockerState);
		// Enables the container before StartCoroutine, which needs an active GameObject.
		TurnOnContainerIfDisabled();
		MotionCoroutine = StartCoroutine(ShowCoroutine());
	}

	public void Hide()
	{
		StopRunningCoroutines();
		SetBackgroundInteractionMode(BlockerState.CLICKTHROUGH);
		// Unlike Close, this invokes neither onClose nor OnWindowClosureCleanup, though OpenState
		// still ends at Closed.
		MotionCoroutine = StartCoroutine(HideCoroutine(false));
	}
	// Show/hide functions use coroutines to perform on-screen transitions, and each coroutine will stop any existing instances of the other's coroutine.
	// The inheritor of this base should implement it's own specific versions of the coroutines.

	protected abstract void TurnOnContainerIfDisabled();

	protected abstract IEnumerator CustomShow();

	protected abstract IEnumerator CustomHide();

	protected abstract void CustomCloseImmediate();

	public abstract void SetVisibility(bool visible);

	protected virtual void Awake()
	{
		// Cached once; SetupOptions parents every option under it.
		contentParent = scroller.content;
		UpdateHeaderText("", "", new object[] { });
	}

	protected virtual void StopRunningCoroutines()
	{
		// Stops the coroutine only while the object is active, and keeps the handle afterwards.
		if(MotionCoroutine != null)
		{
			if(gameObject.activeSelf)
			{
				StopCoroutine(MotionCoroutine);
			}
		}
	}

	public abstract bool IsFinalHeightCalculated { get; protected set; }
	public abstract float FinalHeight { get; }

	private void SetupOptions(List<ModalDrawerOption> newOptions)
	{
		int childCount = newOptions.Count;

		currentOptions = newOptions;

		// All options are parented first and ordered in a second pass, so each one ends at the
		// sibling index equal to its list position, even if some were already children.
		for (int i = 0; i < childCount; i++)
		{
			newOptions[i].transform.SetParent(contentParent);
		}

		for (int i = 0; i < childCount; i++)
		{
			newOptions[i].transform.SetSiblingIndex(i);
		}

		// Forces the layout now, so sizes are current before HandleAddedOptions and the scroll
		// reset run.
		LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.transform as RectTransform);
		layoutGroup.CalculateLayoutInputVertical();
	}

	public void UpdateHeaderText(string txt, string locID, object[] locIDArgs)
	{
		if(!titleText)
		{
			return;
		}

		// A non-empty locID takes priority over txt, and locIDArgs are formatted into the
		// localized string.
		if (string.IsNullOrEmpty(locID))
		{
			titleText.SetTextDirect(txt);
		}
		else
		{
			titleText.SetTextByIDFormat(locID, locIDArgs);
		}
	}
	
	/// <summary>
	/// Runs the first bottom button's listeners as a click would, including Close if that button
	/// was set up to close.
	/// </summary>
	public void InvokeBottomButtonEvent()
	{
		bottomButtons[0].onClick.Invoke();
	}
	
	/// <summary>
	/// Listener order is the setup callback, then the button sound, then Close, so the caller's
	/// handler runs before the drawer starts closing. interactable is reset to true, which undoes
	/// any SetBottomButtonInteractability call from an earlier open.
	/// </summary>
	public void SetupBottomButtonBehavior(Button setupButton, Button.ButtonClickedEvent onClick, bool close)
	{
		if (onClick != null)
		{
			setupButton.onClick.AddListener(onClick.Invoke);
		}

		setupButton.interactable = true;

		setupButton.onClick.AddListener(() => {
			if(MatchAudioCollection.instance)
			{
				MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.defaultButtonAudio);
			}
		});

		if (close)
		{
			setupButton.onClick.AddListener(Close);
		}
	}

	private void ResetBottomButtonBehavior()
	{
		foreach (Button button in bottomButtons)
		{
			// RemoveAllListeners clears only listeners added from code, such as those from
			// SetupBottomButtonBehavior; persistent Inspector listeners remain.
			button.onClick.RemoveAllListeners();
			RefreshableListenerUtility.RefreshAttachedListeners(button.gameObject);
		}
	}

	public enum BlockerState
	{
		CLOSE,
		BLOCK,
		CLICKTHROUGH
	}

	/// <summary>
	/// CLOSE makes the blocker catch clicks with its button usable, and BLOCK catches clicks while
	/// its button ignores them. CLICKTHROUGH stops raycasts so clicks reach what lies behind, and
	/// leaves the button's interactable flag unchanged.
	/// </summary>
	public void SetBackgroundInteractionMode(BlockerState state)
	{
		switch (state)
		{
			case BlockerState.CLOSE:
				{
					backgroundBlocker.raycastTarget = true;
					backgroundBlockerButton.interactable = true;
					return;
				}
			case BlockerState.BLOCK:
				{
					backgroundBlocker.raycastTarget = true;
					backgroundBlockerButton.interactable = false;
					return;
				}
			case BlockerState.CLICKTHROUGH:
				{
					backgroundBlocker.raycastTarget = false;
					return;
				}
		}
	}

	/// <summary>
	/// choice -1 focuses the close button and unfocuses every option; any option index focuses only
	/// that option and disables the close button. Example: choice 2 with four options focuses only
	/// the third option.
	/// </summary>
	public void FocusOnButton(int choice)
	{
		ToggleCloseFocus(choice == -1);

		for (int i = 0; i < currentOptions.Count; i++)
		{
			currentOptions[i].ToggleFocus(i == choice);
		}
	}

	public void SetBottomButtonInteractability(int buttonIndex, bool canInteract)
	{
		// Indices past the end of the list are ignored.
		if(BottomButtons.Count > buttonIndex)
		{
			BottomButtons[buttonIndex].interactable = canInteract;
		}
	}
	
	/// <summary>
	/// Applies one state to the close button, every option and the blocker mode together.
	/// </summary>
	public void ToggleAllButtons(bool state)
	{
		ToggleCloseFocus(state);
		for (int i = 0; i < currentOptions.Count; i++)
		{
			currentOptions[i].ToggleFocus(state);
		}
	}
	
	private void ToggleCloseFocus(bool state)
	{
		if (BottomButtons.Count > 0)
		{
			// Disabling the Button component stops clicks without changing its interactable flag.
			BottomButtons[0].enabled = state; // close button
			if(state)
			{
				FTUEMatchManager.Instance.SetFocusPosOnUI(BottomButtons[0].transform);
			}
		}
		// A closed drawer keeps its blocker mode, so focus changes cannot make the background
		// catch clicks after closing.
		if (!IsClosed)
			SetBackgroundInteractionMode(state ? BlockerState.CLOSE : BlockerState.BLOCK);
	}

}

/// <summary>
/// Header and blocker settings fixed at construction, plus button setups and the close callback,
/// all read by ModalElementContainer.Open.
/// </summary>
public class ModalContainerSetupData
{
	public readonly string HeaderName = "";
	public readonly string HeaderLocID = "";
	public readonly object[] HeaderArgs;
	public readonly bool IsCloseableViaAutomation;
	public readonly ModalElementContainer.BlockerState BlockerState;

	public List<BottomButtonSetup> BottomButtonSetupList = new List<BottomButtonSetup>();
	public AuxiliaryButtonSetup AuxButtonSetup;
	public BottomButtonSetup PortraitButton;
	public UnityAction onContainerClose;

	/// <summary>
	/// Only this constructor sets HeaderName; the other two set HeaderLocID and HeaderArgs instead.
	/// </summary>
	protected ModalContainerSetupData(string headerName, List<BottomButtonSetup> bottomButtonSetup, AuxiliaryButtonSetup auxButtonSetup, ModalElementContainer.BlockerState bgTapMode, UnityAction onContainerClosedCallback, bool isClosableViaAutomation)
	{
		HeaderName = headerName;
		BottomButtonSetupList = bottomButtonSetup;
		AuxButtonSetup = auxButtonSetup;
		BlockerState = bgTapMode;
		onContainerClose = onContainerClosedCallback;
		IsCloseableViaAutomation = isClosableViaAutomation;
	}
	
	protected ModalContainerSetupData(string headerLocID, object[] headerArgs, List<BottomButtonSetup> bottomButtonSetup, AuxiliaryButtonSetup auxButtonSetup, ModalElementContainer.BlockerState bgTapMode, UnityAction onContainerClosedCallback, bool isClosableViaAutomation)
	{
		HeaderLocID = headerLocID;
		HeaderArgs = headerArgs;
		BottomButtonSetupList = bottomButtonSetup;
		AuxButtonSetup = auxButtonSetup;
		BlockerState = bgTapMode;
		onContainerClose = onContainerClosedCallback;
		IsCloseableViaAutomation = isClosableViaAutomation;
	}

	/// <summary>
	/// Only this constructor sets PortraitButton.
	/// </summary>
	protected ModalContainerSetupData(string headerLocID, object[] headerArgs, List<BottomButtonSetup> bottomButtonSetup, BottomButtonSetup portraitButton, AuxiliaryButtonSetup auxButtonSetup, ModalElementContainer.BlockerState bgTapMode, UnityAction onContainerClosedCallback, bool isClosableViaAutomation)
	{
		HeaderLocID = headerLocID;
		HeaderArgs = headerArgs;
		BottomButtonSetupList = bottomButtonSetup;
		AuxButtonSetup = auxButtonSetup;
		PortraitButton = portraitButton;
		BlockerState = bgTapMode;
		onContainerClose = onContainerClosedCallback;
		IsCloseableViaAutomation = isClosableViaAutomation;
	}

	/// <summary>
	/// True only when the list holds at least one entry with Show set; an empty list hides the
	/// region.
	/// </summary>
	public bool ShowBottomButtonRegion
	{
		get
		{
			if(BottomButtonSetupList.Count > 0)
			{
				return BottomButtonSetupList.Any(button => button.Show);
			}
			return false;
		}
	}
}
