/*
 * Opens a modal container with pooled option objects built from setup data. For each setup entry,
 * GetDrawerOption reuses an inactive instance from that entry type's slot or instantiates the
 * prefab in the same slot, and the container is then opened with the resulting list. The pools are
 * two arrays of lists indexed by the integer value of ModalDrawerEntryType. They are created in
 * Init, and didInit guards Init so a setup call made before Awake still finds them. If the
 * container is open, SetupModalDrawer stores the request and spawns it only after the container's
 * closure cleanup event, one frame later. The confirmation, simple-message and server-message
 * methods each build setup data and pass it to SetupModalDrawer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;

/// <summary>
/// This helper class adds different functionality to help build a modal drawer pop-up window.
/// </summary>
public class ModalDrawerBuilder : MonoBehaviour
{
	//---------------------------------------------
	//	Variables
	//---------------------------------------------

	[Header("ModalDrawerEntryType enum determines slot assignments")]
	[SerializeField]
	private ModalDrawerOption[]						optionPrefabs = new ModalDrawerOption[(int)ModalDrawerEntryType.Count];

	/// <summary>
	/// Newly instantiated options are created under this transform, and released options are
	/// reparented back to it before being deactivated.
	/// </summary>
	[SerializeField]
	private RectTransform							temporaryParent;
	[SerializeField]
	private ModalElementContainer						drawer;

	[SerializeField]
	private DynamicButtonStyleSave cancelStyle;
	[SerializeField]
	private DynamicButtonStyleSave confirmStyle;

	/// <summary>
	/// Both arrays are indexed by (int)ModalDrawerEntryType, the same slots as optionPrefabs, and
	/// each slot stays null until Init puts an empty list in it. GetDrawerOption moves an option
	/// from inactiveOptions into activeOptions, and ReleaseAllOptions moves it back.
	/// </summary>
	private List<ModalDrawerOption>[] inactiveOptions = new List<ModalDrawerOption>[(int)ModalDrawerEntryType.Count];
	private List<ModalDrawerOption>[] activeOptions = new List<ModalDrawerOption>[(int)ModalDrawerEntryType.Count];
	
	// For transitioning to new drawer setup
	private IEnumerable<ModalDrawerOption.ModalOptionSetupData> savedOptionData;
	/// <summary>
	/// These hold the request made while the container was open, and SetupSavedModalDrawer reads
	/// them after the close. A later call before then overwrites both fields, so the deferred spawn
	/// uses the most recent data.
	/// </summary>
	private ModalContainerSetupData savedContainerSetupData;
	
	/// <summary>
	/// Init sets this flag. SetupModalDrawer can then build the pools itself before Awake, and
	/// Awake will not replace lists that already hold pooled options.
	/// </summary>
	private bool didInit = false;

	//---------------------------------------------
	//	Properties
	//---------------------------------------------

	public ModalElementContainer	Drawer				{ get { return drawer; } }
	

	//---------------------------------------------
	//	Methods
	//---------------------------------------------


	private void Awake()
	{
		if (!didInit)
		{
			Init();
		}
	}
	
	private void Init()
	{
		// Each entry type gets one active list and one inactive list. ModalDrawerEntryType.Count
		// is used as the number of slots.
		for (int i = 0; i < (int)ModalDrawerEntryType.Count; ++i)
		{
			inactiveOptions[i] = new List<ModalDrawerOption>();
			activeOptions[i] = new List<ModalDrawerOption>();
		}
		
		didInit = true;
	}
	
	/// <summary>
	/// This replaces the content in place. If the container is open, its current options go
	/// straight back to the pools without a close, and the new ones spawn at once. SetupModalDrawer
	/// instead waits for a close. This overload passes false for performShowAnimationOnlyIfClosed.
	/// </summary>
	public void UpdateModalDrawer(ModalDrawerSetupData drawerSetupData, IEnumerable<ModalDrawerOption.ModalOptionSetupData> optionsData)
	{
		// Release our options to go back to cache before we spawn new options to resume without closing
		if (!drawer.IsClosed)
		{
			ReleaseAllOptions();
		}
		
		SpawnElementsAndOpenDrawer(drawerSetupData, optionsData);
	}

	/// <summary>
	/// This works like the overload above, but it passes true for performShowAnimationOnlyIfClosed
	/// to drawer.Open.
	/// </summary>
	public void UpdateModalDrawer(ModalContainerSetupData drawerSetupData, IEnumerable<ModalDrawerOption.ModalOptionSetupData> optionData)
	{
		if (!drawer.IsClosed)
		{
			ReleaseAllOptions();
		}
		
		SpawnElementsAndOpenDrawer(drawerSetupData, optionData, true);
	}

	/// <summary>
	/// These convenience overloads give a visible bottom button labelled "global_close" with no
	/// click events, a hidden auxiliary button, and BlockerState.CLOSE.
	/// </summary>
	public void SetupModalDrawer(string title, IEnumerable<ModalDrawerOption.ModalOptionSetupData> options)
	{
		ModalDrawerSetupData drawerSetupData = new ModalDrawerSetupData(   title, 
																		new BottomButtonSetup(true, "global_close", true, null, null), 
																		new AuxiliaryButtonSetup(false, null, null, null),
																		ModalElementContainer.BlockerState.CLOSE);
		SetupModalDrawer(drawerSetupData, options);
	}

	public void SetupModalDrawer(string titleLocID, object[] titleArgs, IEnumerable<ModalDrawerOption.ModalOptionSetupData> options)
	{
		ModalDrawerSetupData drawerSetupData = new ModalDrawerSetupData(titleLocID,
																		titleArgs,
																		new BottomButtonSetup(true, "global_close", true, null, null), 
																		new AuxiliaryButtonSetup(false, null, null, null),
																		ModalElementContainer.BlockerState.CLOSE);
		SetupModalDrawer(drawerSetupData, options);
	}

	/// <summary>
	/// Here the caller supplies the bottom button, and the title gets no format arguments.
	/// </summary>
	public void SetupModalDrawer(string titleLocID, BottomButtonSetup buttonSetup, IEnumerable<ModalDrawerOption.ModalOptionSetupData> options)
	{
		ModalDrawerSetupData drawerSetupData = new ModalDrawerSetupData(titleLocID,
																		null,
																		buttonSetup, 
																		new AuxiliaryButtonSetup(false, null, null, null),
																		ModalElementContainer.BlockerState.CLOSE);
		SetupModalDrawer(drawerSetupData, options);
	}

	/// <summary>
	/// If the container is closed, options spawn and open immediately. If it is open, nothing is
	/// shown until its closure cleanup event fires, so callers such as ConfirmDestructiveAction
	/// close it first.
	/// </summary>
	public void SetupModalDrawer(ModalContainerSetupData drawerSetupData, IEnumerable<ModalDrawerOption.ModalOptionSetupData> contentSetupData)
	{
		if (!didInit)
		{
			Init();
		}
		
        // RemoveAllWindowClosedCallbacks clears the container's closed callbacks first.
        // ReleaseAllOptions is then subscribed to OnWindowClosureCleanup, so whatever options are
        // open at the next close return to the pools.
        PrepareOnClosedCallbackForNewContent();
                
		// The drawer is currently closed, so we are overriding and opening again
		if (Drawer.IsClosed)
		{
			// Do this immediately, calling SetupSavedModalDrawer will cause one extra frame to pass before opening
			SpawnElementsAndOpenDrawer(drawerSetupData, contentSetupData);
		}
		else
		{
			// We will spawn new elements once the drawer is closed, rather than immediately opening again
			savedOptionData = contentSetupData;
			savedContainerSetupData = drawerSetupData;
			// This is subscribed after ReleaseAllOptions, so on close the old options are pooled
			// before the respawn is scheduled.
			drawer.OnWindowClosureCleanup += SetupSavedModalDrawer;
		}
	}
    
    /// <summary>
    /// The blur opens only when a provider is given; a null provider just skips it before the
    /// normal setup.
    /// </summary>
    public void SetupModalDrawerBlur(IOverlayBlurProvider overlayAnimations, ModalContainerSetupData drawerSetupData, IEnumerable<ModalDrawerOption.ModalOptionSetupData> optionData)
    {
        if (overlayAnimations != null)
        {
            overlayAnimations.OpenBlur();
        }
        SetupModalDrawer(drawerSetupData, optionData);
    }

	private void SpawnElementsAndOpenDrawer(ModalContainerSetupData drawerSetupData, IEnumerable<ModalDrawerOption.ModalOptionSetupData> setupData)
	{
		SpawnElementsAndOpenDrawer(drawerSetupData, setupData, false);
	}
	
	/// <summary>
	/// Options are fetched one per setup entry, in input order, and Open receives them as a list.
	/// PostOpenSetup runs on each option only after Open has returned. An empty sequence opens the
	/// container with no options.
	/// </summary>
	private void SpawnElementsAndOpenDrawer(ModalContainerSetupData drawerSetupData, IEnumerable<ModalDrawerOption.ModalOptionSetupData> setupData, bool performShowAnimationOnlyIfClosed)
	{
		// CurrentOptions may be null, and the null-conditional makes that case count as empty.
		if (drawer.CurrentOptions?.Any() == true)
		{
			// Release all of the prior options back to their inactive pools
			ReleaseAllOptions();
		}
		
		// Get options
		List<ModalDrawerOption> options = new List<ModalDrawerOption>();
		foreach (ModalDrawerOption.ModalOptionSetupData optionData in setupData)
		{
			options.Add(GetDrawerOption(optionData));
		}
									
		// Setup container
		drawer.Open(drawerSetupData, options, performShowAnimationOnlyIfClosed);

		foreach (ModalDrawerOption option in options)
		{
			option.PostOpenSetup();
		}
	}
	
	// Callback
	private void SetupSavedModalDrawer()
	{
        // We must wait for the current items to be released/disabled first
        AnywhereCoroutine.Instance.YieldForFrame(true).ThenExecute(Command.Obtain<ModalDrawerBuilder, ModalContainerSetupData, IEnumerable<ModalDrawerOption.ModalOptionSetupData>>(this, savedContainerSetupData, savedOptionData, (thisBuilder, savedSetup, savedOptions) =>
        {
            // The saved fields and the builder are passed to Command.Obtain when the command is
            // scheduled. The spawn therefore uses the data as it stood at closure time.
            thisBuilder.SpawnElementsAndOpenDrawer(savedSetup, savedOptions);
        }));
        
		// Unsubscribing makes this a one-shot handler, so later closes do not respawn the saved
		// content.
		drawer.OnWindowClosureCleanup -= SetupSavedModalDrawer;
	}
		
	/// <summary>
	/// Displays destructive action confirmation and message to the player.
	/// This is automatically setup as a simple "message"-styled modal options (text-based window with 2 buttons).
	/// </summary>
	/// <param name="onConfirm">Callback when player selects the confirmation button.</param>
	/// <param name="onCancel">Optional. Callback when player chooses not to proceed.</param>
	/// <param name="confirmButtonStringLocID">A short desription of what the action is. Examples: "Buy" "Sell" etc.</param>
	/// <param name="confirmMessageLocID">Confirmation message "e.g. Are you sure you want to buy ____?"</param>
	/// <param name="dismissalKey">Optional. If not null, this will show the toggle for the message to be supressed.</param>
	public void ConfirmDestructiveAction(UnityAction onConfirm, UnityAction onCancel, string confirmHeaderLocID, string confirmMessageLocID,
		string confirmButtonStringLocID, string cancelButtonLocID, UnityAction onClose = null, string dismissalKey = null)
	{
		// This forwards with null message arguments.
		ConfirmDestructiveAction(onConfirm, onCancel, confirmHeaderLocID, confirmMessageLocID, null, confirmButtonStringLocID, cancelButtonLocID, onClose, dismissalKey);
	}

	/// <summary>
	/// The layout depends on the concrete container type. A UIDrawer puts cancel on its bottom
	/// button and confirm as a button option under the message. A ModalPopup uses two styled bottom
	/// buttons, cancel first, with only the message as content. Any open container is closed first,
	/// so SetupModalDrawer either opens immediately or waits for that close, depending on IsClosed.
	/// </summary>
	public void ConfirmDestructiveAction(UnityAction onConfirm, UnityAction onCancel, string confirmHeaderLocID, string confirmMessageLocID, 
        object[] messageArgs, string confirmButtonStringLocID, string cancelButtonLocID, UnityAction onClose = null, string dismissalKey = null)
	{
		Button.ButtonClickedEvent confirmButtonEvents = new Button.ButtonClickedEvent();
		confirmButtonEvents.AddListener(onConfirm);
		
		// This stays null when onCancel is null, so the cancel button gets no click events.
		Button.ButtonClickedEvent cancelButtonEvents = null;
		if (onCancel != null)
		{
			cancelButtonEvents = new Button.ButtonClickedEvent();
			cancelButtonEvents.AddListener(onCancel);
		}

		// Clean up previous drawer and switch to drawer with new content and values
		if (!Drawer.IsClosed)
		{
			CloseDrawer();
		}

		ModalContainerSetupData drawerSetup = null;
		List<ModalDrawerOption.ModalOptionSetupData> options = null;

		//UIDrawer
		if (Drawer is UIDrawer)
		{
			drawerSetup = new ModalDrawerSetupData(confirmHeaderLocID, null, 
				new BottomButtonSetup(true, cancelButtonLocID, true, cancelButtonEvents, null), 
				new AuxiliaryButtonSetup(false, null, null, null),
				ModalElementContainer.BlockerState.CLOSE,
				UIDrawer.ModalDrawerHeaderType.DEFAULT,
				true,
				true,
				onClose);
			
			options = new List<ModalDrawerOption.ModalOptionSetupData>()
			{
				new SimpleMessageModalOption.SimpleMessageSetupData(confirmMessageLocID, messageArgs),
				new SimpleButtonModalOption.SimpleButtonSetupData(confirmButtonStringLocID, confirmButtonEvents, true)
			};

			if (dismissalKey != null)
			{
				// Inserting at index 1 places the dismissal toggle between the message and the
				// confirm button, for example message, toggle, confirm.
				options.Insert(1, new PlayerPrefToggleModalOption.PlayerPrefToggleSetupData(false, dismissalKey, "toggle_message_dismissal", false));
			}
		}
		else if (Drawer is ModalPopup)
		{
			drawerSetup = new ModalPopupSetupData(confirmHeaderLocID, null, 
				new List<BottomButtonSetup>()
				{
					new BottomButtonSetup(true, cancelButtonLocID, true, cancelButtonEvents, cancelStyle),
					new BottomButtonSetup(true, confirmButtonStringLocID, true, confirmButtonEvents, confirmStyle)
				},
				new AuxiliaryButtonSetup(false, null, null, null),
				ModalElementContainer.BlockerState.CLOSE,
				CommonPopupSettings.PopupWidth,
				Vector2.zero,
				ModalPopupSetupData.PositionMode.ANCHORED_POS,
				onClose);

			options = new List<ModalDrawerOption.ModalOptionSetupData>()
			{
				new SimpleMessageModalOption.SimpleMessageSetupData(confirmMessageLocID, messageArgs),
			};

			if (dismissalKey != null)
			{
				// Popup content is only the message, so the toggle is appended after it.
				options.Add(new PlayerPrefToggleModalOption.PlayerPrefToggleSetupData(false, dismissalKey, "toggle_message_dismissal", false));
			}
		}

		SetupModalDrawer(drawerSetup, options);
	}

        /// <summary>
        /// This matches ConfirmDestructiveAction except in the ModalPopup branch. There it takes
        /// blockerState from the caller and uses the constructor with a separate portrait button,
        /// built from the cancel events with no label or style. The UIDrawer branch still passes
        /// BlockerState.CLOSE.
        /// </summary>
        public void ConfirmDestructiveAction_Portrait(UnityAction onConfirm, UnityAction onCancel, string confirmHeaderLocID, string confirmMessageLocID,
	    object[] messageArgs, string confirmButtonStringLocID, string cancelButtonLocID, UnityAction onClose = null, ModalElementContainer.BlockerState blockerState = ModalElementContainer.BlockerState.CLOSE, string dismissalKey = null)
	{
		Button.ButtonClickedEvent confirmButtonEvents = new Button.ButtonClickedEvent();
		confirmButtonEvents.AddListener(onConfirm);
		
		Button.ButtonClickedEvent cancelButtonEvents = null;
		if (onCancel != null)
		{
			cancelButtonEvents = new Button.ButtonClickedEvent();
			cancelButtonEvents.AddListener(onCancel);
		}

		// Clean up previous drawer and switch to drawer with new content and values
		if (!Drawer.IsClosed)
		{
			CloseDrawer();
		}

		ModalContainerSetupData drawerSetup = null;
		List<ModalDrawerOption.ModalOptionSetupData> options = null;

		//UIDrawer
		if (Drawer is UIDrawer)
		{
			drawerSetup = new ModalDrawerSetupData(confirmHeaderLocID, null,
				new BottomButtonSetup(true, cancelButtonLocID, true, cancelButtonEvents, null),
				new AuxiliaryButtonSetup(false, null, null, null),
				ModalElementContainer.BlockerState.CLOSE,
				UIDrawer.ModalDrawerHeaderType.DEFAULT,
				true,
				true,
				onClose);

			options = new List<ModalDrawerOption.ModalOptionSetupData>()
			{
				new SimpleMessageModalOption.SimpleMessageSetupData(confirmMessageLocID, messageArgs),
				new SimpleButtonModalOption.SimpleButtonSetupData(confirmButtonStringLocID, confirmButtonEvents, true)
			};

			if (dismissalKey != null)
			{
				options.Insert(1, new PlayerPrefToggleModalOption.PlayerPrefToggleSetupData(false, dismissalKey, "toggle_message_dismissal", false));
			}
		}
		else if (Drawer is ModalPopup)
		{
			drawerSetup = new ModalPopupSetupData(confirmHeaderLocID, null,
				new List<BottomButtonSetup>()
				{
					new BottomButtonSetup(true, cancelButtonLocID, true, cancelButtonEvents, cancelStyle),
					new BottomButtonSetup(true, confirmButtonStringLocID, true, confirmButtonEvents, confirmStyle)
				},
				new BottomButtonSetup(true, null, true, cancelButtonEvents, null),
				new AuxiliaryButtonSetup(false, null, null, null),
				blockerState,
				CommonPopupSettings.PopupWidth,
				Vector2.zero,
				ModalPopupSetupData.PositionMode.ANCHORED_POS,
				onClose);

			options = new List<ModalDrawerOption.ModalOptionSetupData>()
			{
				new SimpleMessageModalOption.SimpleMessageSetupData(confirmMessageLocID, messageArgs),
			};

			if (dismissalKey != null)
			{
				options.Add(new PlayerPrefToggleModalOption.PlayerPrefToggleSetupData(false, dismissalKey, "toggle_message_dismissal", false));
			}
		}

		SetupModalDrawer(drawerSetup, options);
	}

	/// <summary>
	/// This opens the blur when a provider is given, then shows the standard confirmation.
	/// </summary>
	public void ConfirmDestructiveActionBlur(IOverlayBlurProvider overlayAnimations, 
		UnityAction onConfirm, 
		UnityAction onCancel, 
		string confirmHeaderLocID, 
		string confirmMessageLocID,
		object[] messageArgs,
		string confirmButtonStringLocID,
		string cancelButtonLocID,
		UnityAction onClose = null,
		string dismissalKey = null)
	{
		if (overlayAnimations != null)
		{
			overlayAnimations.OpenBlur();
		}
		ConfirmDestructiveAction(onConfirm, onCancel, confirmHeaderLocID, confirmMessageLocID, messageArgs, confirmButtonStringLocID, cancelButtonLocID, onClose, dismissalKey);
	}

	/// <summary>
	/// This opens the blur when a provider is given, then shows the portrait confirmation with the
	/// caller's blocker state.
	/// </summary>
	public void ConfirmDestructiveActionBlur_Portait(IOverlayBlurProvider overlayAnimations,
		UnityAction onConfirm,
		UnityAction onCancel,
		string confirmHeaderLocID,
		string confirmMessageLocID,
		object[] messageArgs,
		string confirmButtonStringLocID,
		string cancelButtonLocID,
		UnityAction onClose = null,
		ModalElementContainer.BlockerState blockerState = ModalElementContainer.BlockerState.CLOSE,
		string dismissalKey = null)
	{
		if (overlayAnimations != null)
		{
			overlayAnimations.OpenBlur();
		}
		ConfirmDestructiveAction_Portrait(onConfirm, onCancel, confirmHeaderLocID, confirmMessageLocID, messageArgs, confirmButtonStringLocID, cancelButtonLocID, onClose, blockerState, dismissalKey);
	}

	/// <summary>
	/// The content is a single message read as a loc ID, under a close button.
	/// </summary>
	public void SetupSimpleMessage(string titleLocID, string messageLocID)
	{
		ModalDrawerSetupData drawerSetupData = new ModalDrawerSetupData(titleLocID, 
																		null,
																		new BottomButtonSetup(true, "global_close", true, null, null), 
																		new AuxiliaryButtonSetup(false, null, null, null),
																		ModalElementContainer.BlockerState.CLOSE);
		
		List<ModalDrawerOption.ModalOptionSetupData> options = new List<ModalDrawerOption.ModalOptionSetupData>()
		{
			new SimpleMessageModalOption.SimpleMessageSetupData(messageLocID, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId)
		};
		
		SetupModalDrawer(drawerSetupData, options);
	}

	/// <summary>
	/// This uses an empty title and default(BottomButtonSetup) instead of the close button, and
	/// passes false after the header type.
	/// </summary>
	public void SetupSimpleMessage(string messageLocID)
	{
		ModalDrawerSetupData drawerSetupData = new ModalDrawerSetupData("",
																		null,
																		default(BottomButtonSetup),
																		new AuxiliaryButtonSetup(false, null, null, null),
																		ModalElementContainer.BlockerState.CLOSE,
																		UIDrawer.ModalDrawerHeaderType.DEFAULT,
																		false);
		
		List<ModalDrawerOption.ModalOptionSetupData> options = new List<ModalDrawerOption.ModalOptionSetupData>()
		{
			new SimpleMessageModalOption.SimpleMessageSetupData(messageLocID, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId)
		};
		
		SetupModalDrawer(drawerSetupData, options);
	}	

	/// <summary>
	/// Spawns and/or enables a drawer option prefab for the associated entry type
	/// </summary>
	private ModalDrawerOption GetDrawerOption(ModalDrawerOption.ModalOptionSetupData setupData)
	{
		ModalDrawerOption option;
		
		// check for inactive item of type, otherwise instantiate
		int slot = (int)setupData.EntryType();

		// Cache
		if (inactiveOptions[slot].Count == 0)
		{
			// Nothing is pooled for this slot, so the prefab at the same index is instantiated.
			// Setup data types must override EntryType, because the base value Count is one past
			// the last slot.
			option = Instantiate(optionPrefabs[slot], temporaryParent);
			activeOptions[slot].Add(option);
		}
		// prepare reused element
		else
		{
			// The first pooled instance is reused. It was deactivated on release, so it is
			// reactivated before Setup.
			option = inactiveOptions[slot][0];
			inactiveOptions[slot].RemoveAt(0);
			activeOptions[slot].Add(option);

			option.gameObject.SetActive(true);
		}

		// Setup runs on both new and reused instances, so any per-use state has to be applied
		// there.
		option.Setup(drawer, setupData);
		
		return option;
	}

	/// <summary>
	/// This is called directly and is also subscribed to the container's closure cleanup. Each
	/// active option is cleaned up, reparented to temporaryParent, pooled and deactivated. The null
	/// check covers calls made before Init. A second call finds the active lists empty and does
	/// nothing.
	/// </summary>
	public void ReleaseAllOptions()
	{
		// Move all open elements back into inactive queue
		for (int i = 0; i < (int)ModalDrawerEntryType.Count; ++i)
		{
			if (activeOptions[i] == null)
			{
				continue;
			}
			
			foreach (ModalDrawerOption option in activeOptions[i])
			{
				option.Cleanup();
				option.transform.SetParent(temporaryParent);

				inactiveOptions[i].Add(option);
				option.gameObject.SetActive(false);
			}

			// The list is cleared after the loop because removing items during the foreach would
			// throw.
			activeOptions[i].Clear();
		}
	}

	/// <summary>
	/// Closes modal drawer, ensuring all cached elements are put into their proper pools
	/// </summary>
	public void CloseDrawer()
	{
		// Options are pooled immediately rather than at the closure cleanup event. If
		// ReleaseAllOptions is also subscribed there, that later call finds nothing active.
		drawer.Close();
		ReleaseAllOptions();
	}
	
	/// <summary>
	/// Only the container is snapped shut here. Options go back to the pools only through the
	/// closure cleanup subscription.
	/// </summary>
	public void SnapCloseDrawer()
	{
		drawer.SnapClosed();
	}

	/// <summary>
	/// The title comes from smm.title, and entries become options in order. LONG_TEXT becomes
	/// top-left long text, SHORT_TEXT a loc-ID message, and BANNER_IMAGE a banner built from
	/// entryData; any other entry type is skipped.
	/// </summary>
	public void PopulateFromServerMessage(ServerModalMessage smm)
	{
		// Clean up previous drawer and switch to drawer with new content and values
		if (!Drawer.IsClosed)
		{
			CloseDrawer();
		}
		
		ModalDrawerSetupData drawerSetupData = new ModalDrawerSetupData(smm.title,
																		null,
																		new BottomButtonSetup(true, "global_close", true, null, null), 
																		new AuxiliaryButtonSetup(false, null, null, null),
																		ModalElementContainer.BlockerState.CLOSE,
																		UIDrawer.ModalDrawerHeaderType.DEFAULT,
																		true,
																		true,
																		null,
																		PlayerID.UNKNOWN,
																		null,
																		true);
		
		List<ModalDrawerOption.ModalOptionSetupData> options = new List<ModalDrawerOption.ModalOptionSetupData>();

		foreach (ServerModalEntry entry in smm.entries)
		{
			switch (entry.entryType)
			{
				case ServerModalEntryType.LONG_TEXT:
					options.Add(new LongTextModalOption.LongTextOptionSetupData(entry.entryData, TextAlignmentOptions.TopLeft));
					break;
				
				case ServerModalEntryType.SHORT_TEXT:
					options.Add(new SimpleMessageModalOption.SimpleMessageSetupData(entry.entryData, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId));
					break;
				
				case ServerModalEntryType.BANNER_IMAGE:
					options.Add(new BannerImageModalOption.BannerImageSetupData(entry.entryData));
					break;
			}
		}
		
		SetupModalDrawer(drawerSetupData, options);
	}

	public void SetVisibility(bool visible)
	{
		// The null check allows calls when no container is assigned.
		if (drawer != null)
		{
			drawer.SetVisibility(visible);
		}
	}

    private void PrepareOnClosedCallbackForNewContent()
    {
        drawer.RemoveAllWindowClosedCallbacks();
        drawer.OnWindowClosureCleanup += ReleaseAllOptions;
    }
}
