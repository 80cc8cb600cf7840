/*
 * Gives the game one place to read and change the display resolution by forwarding each call to an
 * IResolutionController that Initialize gets from ResolutionControllerFactory. Before that
 * controller exists, the forwarding members return selection 0, an empty list and not windowed.
 * ConfirmResolutionDialog is a coroutine that shows a timed confirm or cancel popup and hands the
 * old selection to onRevert unless the player confirms. The status field keeps two dialogs from
 * running at once. Update polls the screen mode every frame and tells fullScreenChangeListener
 * when fullscreen turns on or off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Commands;

public class ResolutionManager : ManagerSingleton<ResolutionManager> {
	[Serializable]
	public class Res
	{
		[SerializeField]
		private Vector2Int dimensions;

		public Res()
		{
		}

		public Res(int w, int h)
		{
			dimensions = new Vector2Int(w, h);
		}

		/// <summary>
		/// Height is derived from width, so aspectRatio means height over width: 1920 with 0.5625
		/// gives RoundToInt(1080.0) = 1080.
		/// </summary>
		public Res(int w, float aspectRatio)
		{
			dimensions = new Vector2Int(w, Mathf.RoundToInt(w * aspectRatio));
		}

		public int width => dimensions.x;
		public int height => dimensions.y;

		/// <summary>
		/// Landscape returns the height and portrait the width, so 1920 x 1080 gives 1080 in
		/// landscape and 1920 in portrait.
		/// </summary>
		public int GetMainDimensionForOrientation(bool isPortrait)
		{
			if (!isPortrait)
			{
				return dimensions.y;
			}

			return dimensions.x;
		}

		/// <summary>
		/// Matches on width and height only and ignores the refresh rate of the Unity Resolution.
		/// </summary>
		public bool Compare(Resolution resolution)
		{
			return resolution.width == width && resolution.height == height;
		}

		public override string ToString()
		{
			return width + " x " + height;
		}
	}

	[SerializeField, Range(0, 30)] private int _resolutionCountdownSeconds = 10; // 10 secs default for new gam

	public int selectedResolution => resolutionController?.selectedResolution ?? 0;

	public Res[] supportedResolutions => resolutionController?.supportedResolutions ?? new Res[0];

	public bool isWindowed => resolutionController?.isWindowed ?? false;

	/// <summary>
	/// Only ConfirmResolutionDialog and its button actions change this field, and the actions end
	/// the countdown loop by moving it off AwaitingConfirmation.
	/// </summary>
	private Status status = Status.None;

	private IResolutionController resolutionController = null;
	private bool wasFullscreenLastUpdate;
	public IFullScreenChangeListener fullScreenChangeListener = null;

	protected void Start()
	{
		this.wasFullscreenLastUpdate = Screen.fullScreen;
	}

	public void SetResolution(int selection, bool windowed, bool portrait = false, 
		bool requireConfirmation = true, IParamCommand<int> onRevert = null)
	{
		resolutionController?.SetResolution(selection, windowed, portrait, requireConfirmation, onRevert);
	}

	private enum Status
	{
		None,
		AwaitingConfirmation,
		ConfirmResolution,
		CancelResolution,
		Reverting
	}

	private UnityEngine.Events.UnityAction CreateConfirmResolutionAction()
	{
		return () => status = Status.ConfirmResolution;
	}

	private UnityEngine.Events.UnityAction CreateRevertResolutionAction()
	{
		return () => status = Status.CancelResolution;
	}

	public IEnumerator ConfirmResolutionDialog(int oldSelection, bool oldWindowed, bool portrait,
		IParamCommand<int> onRevert)
	{
		// While a dialog is in progress it owns status, so a second call returns at once and shows
		// nothing.
		if (status != Status.None)
		{
			// shouldn't happen
			yield break;
		}

		status = Status.AwaitingConfirmation;

		var onConfirmClicked = new Button.ButtonClickedEvent();
		onConfirmClicked.AddListener(this.CreateConfirmResolutionAction());
		var onRevertClicked = new Button.ButtonClickedEvent();
		onRevertClicked.AddListener(this.CreateRevertResolutionAction());

		new WaitForSeconds(1);

		// With the default of 10, lastCiel starts at 9, and 9 is the first number the message
		// shows.
		float timer = _resolutionCountdownSeconds;
		int lastCiel = Mathf.CeilToInt(timer) - 1; // subtract 1 for zero ordered indices

		var bottomButtons = new List<BottomButtonSetup>();
		bottomButtons.Add(new BottomButtonSetup(true, "global_cancel", true, onRevertClicked));
		bottomButtons.Add(new BottomButtonSetup(true, "Global_Confirm", true, onConfirmClicked));

		var auxButton = new AuxiliaryButtonSetup(false, null, null, null);

		var dataDrawer = new ModalPopupSetupData(
			"confirm_resolution_change", 
			null,
			bottomButtons, 
			auxButton);

		var msgData = new SimpleMessageModalOption.SimpleMessageSetupData(
			"overflow_confirm_resolution", 
			new object[] { lastCiel });

		RainierManager.instance.genericModalPopup.SetupModalDrawer(
			dataDrawer,
			new List<ModalDrawerOption.ModalOptionSetupData>() { msgData });

		var popup = RainierManager.instance.genericModalPopup.Drawer;

		// The coroutine waits frame by frame until the drawer holds a SimpleMessageModalOption,
		// because it needs that option to rewrite the countdown text.
		while (!popup.CurrentOptions.Any() || !popup.CurrentOptions.Any(drawerOption => drawerOption is SimpleMessageModalOption))
		{
			yield return null;
		}

		var option = popup.CurrentOptions.FirstOrDefault(drawerOption => drawerOption is SimpleMessageModalOption) as SimpleMessageModalOption;
		// The loop ends when time runs out or a button changes status. The text is rewritten only
		// when the whole-second value changes: a timer of 8.99 gives CeilToInt 9 minus 1 = 8,
		// which replaces the 9 shown since the start.
		while (timer >= 0 && status == Status.AwaitingConfirmation)
		{
			// must wait at least 1 frame for modal loading.
			yield return null;

			timer -= Time.deltaTime;

			int curCiel = Mathf.CeilToInt(timer) - 1;

			if (curCiel != lastCiel && option != null)
			{
				option.SetupForLoc("overflow_confirm_resolution", new object[] { curCiel });
			}
			lastCiel = curCiel;
		}

		// Both a timeout and the cancel button reach this branch, because only the confirm button
		// sets ConfirmResolution.
		if (status != Status.ConfirmResolution)
		{
			RainierManager.instance.genericModalPopup.CloseDrawer();

			status = Status.Reverting;
			if (onRevert != null)
			{
				onRevert.Execute(oldSelection);
			}
		}
		else
		{
			onConfirmClicked.Invoke();
		}

		// Status is reset last so that a later resolution change can open a new dialog.
		status = Status.None;
	}

	public void GetResolution(out int selection, out bool windowed)
	{
		// Defaults are assigned first because out parameters must be set even when there is no
		// controller.
		selection = 0;
		windowed = false;
		this.resolutionController?.GetResolution(out selection, out windowed);
	}

	protected override IEnumerator Initialize()
	{
		// Until this runs, resolutionController is null and the forwarding members return their
		// defaults.
		this.resolutionController = ResolutionControllerFactory.Create();
		this.resolutionController.Setup();
		yield break;
	}

	public void AddDebugCommands(DebugLayover debugLayover)
	{
		resolutionController?.AddDebugCommands(debugLayover);
	}

	public void Update()
	{
		bool shouldUpdateFullscreen = false;
		// MaximizedWindow counts as fullscreen here, so moving between it and the other fullscreen
		// modes raises no event.
		bool isFullScreen = Screen.fullScreenMode == FullScreenMode.FullScreenWindow
			|| Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen ||
			Screen.fullScreenMode == FullScreenMode.MaximizedWindow;
		if (wasFullscreenLastUpdate && !isFullScreen)
		{
			shouldUpdateFullscreen = true;
		}
		else if(!wasFullscreenLastUpdate && isFullScreen)
		{
			shouldUpdateFullscreen = true;
		}


		// The listener hears only transitions. wasFullscreenLastUpdate is updated either way, so a
		// change that happens while no listener is set is never reported later.
		if (shouldUpdateFullscreen && fullScreenChangeListener != null)
		{
            Debug.Log("Fullscreen Changed Last Update");
			if (isFullScreen)
			{
                fullScreenChangeListener.OnEnteredFullScreenMode();
			}
            else 
			{
				fullScreenChangeListener.OnEnteredWindowedMode();
			}
		}
		this.wasFullscreenLastUpdate = isFullScreen;
	}
}
