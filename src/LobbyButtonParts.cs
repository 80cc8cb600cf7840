/*
 * Holds a lobby entry's name label, animators and fade flag, and reports this entry to
 * FrontEndMenuManager as the selected lobby button when it is clicked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LobbyButtonParts : MonoBehaviour
{
    public TextMeshProUGUI playerName;
    public Animator buttonAnimator;
    public Animator buttonStateAnimator;
    public FadeOutFinishedFlag fadeOutFinishedFlag;

    public void LobbyButtonClicked()
    {
        FrontEndMenuManager.instance.UpdateLobbyButtonSelection(this);
    }
}
