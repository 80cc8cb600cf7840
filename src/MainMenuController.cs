/*
 * Central controller for the main menu: it registers itself with the RainierManager singleton on
 * Awake, hands every HUBScreenController under it to the navigation component on Start, and offers
 * Open methods that either route through the top controller in landscape or activate the screen,
 * which in turn asks navigation to go to it. It also manages the click blockers and tutorial
 * pointers, and a named lock set through SetBusy that, with navigation's canNavigate, makes
 * navBusy true and blocks screen activation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Coroutines;
using UnityEngine;

public class MainMenuController : MonoBehaviour
{
	public MainMenuGlobalController globalObjects;
	public MainMenuNavigation_P navigation;
	public OverlayManager overlays;

	public HUBExpansionChallengeScreenController expansionChallengeScreen;
	public HUBRankedController rankedController;
	public HUBPlayScreenController playScreenController;
	public HUBDeckSelectController deckSelectController;
	public HUBProfileScreenController profileScreenController;
	public HUBShopScreenController shopScreenController;
	public HUBEditDeckController editDeckController;
	public LANNOLIX.UI.Screens.SocialHUBScreenController socialScreenController;
	public FriendsHUBScreenController friendsScreenController;
	public HUBProfileController profileController;
	public HUBLeagueTowerController leagueTowerController;
	public HUBGameModeController gameModeController;

	public PlayScreenButtonController playScreenButtonController;
	public DeckScreenButtonController deckScreenButtonController;
	public SocialScreenButtonController socialScreenbuttonController;
	public ShopScreenButtonController shopScreenButtonController;
	public ChallengeScreenButtonController challengeScreenButtonController;
	public DeckEditorScreenButtonController deckEditorScreenButtonController;

	public ClickBlocker blocker;
	public ClickBlocker overlayBlocker;

	public HUBTopController_L topController;
	public ClickBlocker topBlocker;

	MainMenuOperationLock navLock = new MainMenuOperationLock();
	/// <summary>
	/// Busy when any lock id is held or navigation reports it cannot navigate; the lock
	/// force-clears itself after ten seconds without a change.
	/// </summary>
	public bool navBusy => navLock.IsLocked() || !navigation.canNavigate;

	HUBScreenController[] _hubScreens;
	public bool isInitialized { get; private set; }

	public void Awake()
	{
		try
		{
			// Any exception, such as one from a missing singleton, is swallowed so the controller
			// still starts without registering.
			ManagerSingleton<RainierManager>.instance._mainMenuController = this;
		}
		catch (Exception)
		{
		}
	}

	public void Start()
	{
		_hubScreens = gameObject.GetComponentsInChildren<HUBScreenController>();
		navigation.Initialize(this, _hubScreens);
		isInitialized = true;
	}
	
	public void ToggleOverlay(bool state, bool isOverlay)
	{
		blocker.ToggleSelf(state);
		// The overlay blocker is shown only when both state and isOverlay are true, and it is
		// hidden whenever state is false.
		overlayBlocker.ToggleSelf(isOverlay && state);
		if (GameManager.IsLandscapeAspectRatio() && topBlocker)
			ToggleTopBlocker(state);
	}

	public void ToggleTopBlocker(bool state)
	{
		if (GameManager.IsLandscapeAspectRatio() && topBlocker && topController)
		{
			topBlocker.ToggleSelf(state);
			// Turning on moves the top controller's overflow under the top blocker; turning off
			// passes null.
			topController.ReparentOverflow(state ? topBlocker.transform : null);
		}
	}

	public void TogglePopupOverlay(bool state)
	{
		ManagerSingleton<RainierManager>.instance.popupBlocker.ToggleSelf(state);
	}

	public void DisablePointers()
	{
		blocker.DisablePointers();
		ManagerSingleton<RainierManager>.instance.popupBlocker.DisablePointers();
		overlayBlocker.DisablePointers();
	}

	public void SetPointer(FTUEGuidanceImage guide, Vector3 pos, bool isOverlay = false, bool isPopup = false)
	{
		// Guides with no image type are ignored; otherwise isOverlay takes precedence over isPopup
		// when choosing the blocker.
		if (guide.guidanceImage == FTUEGuidanceImage.FTUEGuidanceImageTypes.NONE)
			return;

		if (isOverlay)
		{
			overlayBlocker.SetPointerPos(guide, pos);
		}
		else if (isPopup)
		{
			ManagerSingleton<RainierManager>.instance.popupBlocker.SetPointerPos(guide, pos);
		}
		else
		{
			blocker.SetPointerPos(guide, pos);
		}
	}

	public void ClearBlockersAndPointers()
	{
		DisablePointers();
		TogglePopupOverlay(false);
		blocker.ToggleSelf(false);
		overlayBlocker.ToggleSelf(false);
		if (topBlocker)
			ToggleTopBlocker(false);
	}

	private void OpenScreen(HUBScreenController screen)
	{
		// Reopening the screen already shown does nothing.
		if (navigation.currentScreen == screen)
			return;

		if (GameManager.IsLandscapeAspectRatio())
		{
			// In landscape the top controller's persistent nav opens the screen instead of a
			// direct Activate call.
			AllowTopController(true);
			topController.UpdatePersistentNav(screen);
		}
		else
			screen.Activate();
	}

	public void OpenDeckSelect()
	{
		OpenScreen(deckSelectController);
	}

	public void OpenDeckEditor()
	{
		AnywhereCoroutine.Instance.StartCoroutine(OpenDeckEditorToRecent());
	}

	private IEnumerator OpenDeckEditorToRecent()
	{
		OpenDeckSelect();

		// Waits frame by frame while navigation is busy, then asks deck select to open the editor.
		while (navBusy)
			yield return null;

		deckSelectController.SelectRecentAndOpenEditor();
	}

	public void OpenShop()
	{
		OpenScreen(shopScreenController);
	}

	public void OpenSocial()
	{
		if (GameManager.IsLandscapeAspectRatio())
		{
			AllowTopController(true);
			topController.UpdatePersistentNav(profileScreenController);
		}
		else
		{
			socialScreenController.Activate();
		}

		// Friends startup runs in both layouts, after the social screen or the profile nav entry
		// is opened.
		friendsScreenController.Startup();
	}

	public void OpenPlayScreen()
	{
		if (GameManager.IsLandscapeAspectRatio())
		{
			AllowTopController(true);
			topController.UpdatePersistentNav(playScreenController);
		}
		else
			navigation.GoToHomeScreen();
	}

	public void OpenLeagueTower()
	{
		OpenScreen(leagueTowerController);			
	}

	public void OpenExpansionChallenge()
	{
		OpenScreen(expansionChallengeScreen);
	}

	public void AllowTopController(bool state)
	{
		if (topController)
			topController.allow = state;
	}

	public bool IsTopBarAllowed()
	{
		// With no top controller assigned, the top bar counts as allowed.
		return topController == null || topController.allow;
	}

	public void SetBusy(bool state, string id)
	{
		// Each call adds one entry for id, so a lock taken twice needs two releases with the same
		// id.
		if (state)
			navLock.AddMenuLock(id);
		else
			navLock.RemoveMenuLock(id);
	}

	public void OpenPreviousScreen(HUBScreenController.ScreenToReopen previousScreen)
	{
		switch (previousScreen)
		{
			case HUBScreenController.ScreenToReopen.ExpansionChallenge:
				OpenExpansionChallenge();
				break;
			case HUBScreenController.ScreenToReopen.Social:
				OpenSocial();
				break;
			case HUBScreenController.ScreenToReopen.DeckSelect:
				OpenDeckSelect();
				break;
			case HUBScreenController.ScreenToReopen.Shop:
				OpenShop();
				break;
			case HUBScreenController.ScreenToReopen.DeckEditor:
				OpenDeckEditor();
				break;
			case HUBScreenController.ScreenToReopen.LeagueTower:
				OpenLeagueTower();
				break;
			case HUBScreenController.ScreenToReopen.Play:
			// Play, None and any unlisted value open the play screen.
			default:
				OpenPlayScreen();
				break;
		}
	}

	public void SetTopController(bool turnOn)
	{
		if (topController)
		{
			topController.gameObject.SetActive(turnOn);
		}
	}
}
