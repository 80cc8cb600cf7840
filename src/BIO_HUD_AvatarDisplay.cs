/*
 * Controls the in-match avatar frames and the emote button for both players. Showing the emote
 * picker hides the button and brings up the local avatar. A finished emote or a menu change that
 * does not allow the emote panel turns this back. It subscribes to menu history changes in Start
 * and unsubscribes in OnDestroy. When IsAvatarHideable is off, both avatars stay visible through
 * SetAvatarVisibility.
 */
using UnityEngine;
using UnityEngine.UI;
using RainierClientSDK;

public class BIO_HUD_AvatarDisplay : MonoBehaviour
{
    [SerializeField]
    private EmoteListModalOption.EmoteSetupData emoteOptions = new EmoteListModalOption.EmoteSetupData();
    [SerializeField] private Animator emoteButtonVisibilityController = null;

    [SerializeField] private BIO_AvatarView playerAvatarView = null;
    [SerializeField] private BIO_AvatarView opponentAvatarView = null;
	[SerializeField] private Button button = null;
    [SerializeField] private bool IsAvatarHideable = true;

    void Start()
	{
		// During the first-time tutorial the whole display is switched off, though the menu
		// subscription below is still made.
		if (FTUEManager.instance.runFTUE)
        {
            gameObject.SetActive(false);
        }
        else
        {
			if (IsAvatarHideable == false)
			{
				SetAvatarVisibility(PlayerID.LOCAL, true);
				SetAvatarVisibility(PlayerID.OPPONENT, true);
			}				
        }
        MatchManager.instance.MenuNavigation.OnMenuHistoryChange += UpdateEmotePanelVisibility;
    }

    private void OnDestroy()
    {
        // Either object may already be destroyed at teardown, so both are checked before
        // unsubscribing.
        if(MatchManager.instance && MatchManager.instance.MenuNavigation)
        {
            MatchManager.instance.MenuNavigation.OnMenuHistoryChange -= UpdateEmotePanelVisibility;
        }
    }

    private void UpdateEmotePanelVisibility(BattleMenu hideMenu, BattleMenuNavigation.MenuHistoryOperationType historyOperationType, BattleMenu showMenu)
    {
        bool closeEmotePanel = false;
        switch (historyOperationType)
        {
            case BattleMenuNavigation.MenuHistoryOperationType.Clear:
                closeEmotePanel = true;
                break;
            case BattleMenuNavigation.MenuHistoryOperationType.Pop:
                // On a pop the panel closes only if a menu is revealed and it disallows emotes;
                // popping back to no menu leaves it open.
                closeEmotePanel = showMenu != null && !showMenu.AllowEmotePanelWhileOpen;
                break;
            case BattleMenuNavigation.MenuHistoryOperationType.Push:
                // On a push the panel closes if the newly shown menu disallows emotes.
                closeEmotePanel = !showMenu.AllowEmotePanelWhileOpen;
                break;
        }
        if (closeEmotePanel)
        {
            // Closing puts the emote button back and hides the local avatar and the picker.
            SetEmoteButtonVisibility(true);
            SetAvatarVisibility(PlayerID.LOCAL, false);
            SetEmoteSelectionUiVisibility(false);
        }
    }

	public void SetAvatarVisibility(PlayerID whichPlayer, bool isVisible)
	{
		if (IsAvatarHideable == false)
		{
			// Non-hideable avatars ignore hide requests.
			isVisible = true;
		}
		GetAvatarViewForPlayer(whichPlayer).SetVisibility(isVisible);
	}

    public void EmoteButtonClicked()
    {
        // Does nothing while the current menu forbids the emote panel; with no current menu the
        // picker opens.
        if(MatchManager.instance.MenuNavigation.CurrentMenu && !MatchManager.instance.MenuNavigation.CurrentMenu.AllowEmotePanelWhileOpen)
        {
            return;
        }
        SetEmoteButtonVisibility(false);
        SetAvatarVisibility(PlayerID.LOCAL, true);
        SetEmoteSelectionUiVisibility(true);
    }

    public void EmoteFinished(PlayerID whichPlayer)
    {
        SetAvatarVisibility(whichPlayer, false);
        if(whichPlayer == PlayerID.LOCAL)
        {
            // Only the local player gets the emote button back; an opponent's emote just hides
            // their avatar.
            SetEmoteButtonVisibility(true);
        }
    }

    public void ShowEmoteButton(bool isVisible)
    {
        SetEmoteButtonVisibility(isVisible);
    }

    public void HideLocalPlayerEmotePanel()
	{
		EmoteFinished(PlayerID.LOCAL);
	}

	private BIO_AvatarView GetAvatarViewForPlayer(PlayerID whichPlayer)
	{
		return (whichPlayer == PlayerID.LOCAL) ? playerAvatarView : opponentAvatarView;
	}

	private void SetEmoteButtonVisibility(bool isVisible)
	{
		emoteButtonVisibilityController.SetBool("Visible", isVisible);
	}

	public void SetEmoteSelectionUiVisibility(bool isVisible)
    {
        MatchManager.instance.EmoteMenu.SetVisibility(isVisible);
    }
    
	/// <summary>
	/// Calls the views directly, so it hides both avatars even when IsAvatarHideable is off.
	/// </summary>
	public void CloseAvatarUIPanel()
	{
		playerAvatarView.SetVisibility(false);
		opponentAvatarView.SetVisibility(false);
	}

    public void ToggleButton(bool state)
    {
        // Turns the component on or off rather than changing interactable.
        button.enabled = state;
    }
}
