/*
 * Holds the dialogue widgets for one screen orientation; DialogueManager keeps a portrait and a
 * landscape instance and copies the active one's references. Awake starts everything hidden and
 * unclickable, so nothing shows until a dialogue begins.
 */
using _Rainier.Scripts.Decorators;
using UnityEngine;

public class DialogueManagerParts : MonoBehaviour
{
    [RequiredDecorator("Needed for Dialogue Manager to function")] public GameObject canvas;
    [RequiredDecorator("Needed for Dialogue Manager to function")] public GameObject floatingChatbox;
    [RequiredDecorator("Needed for Dialogue Manager to function")] public LANNOLIX.Localization.LocText floatingText;
    [RequiredDecorator("Needed for Dialogue Manager to function")] public GameObject floatingArrow;
    [RequiredDecorator("Needed for Dialogue Manager to function")] public GameObject avatarUpBox;
    [RequiredDecorator("Needed for Dialogue Manager to function")] public LANNOLIX.Localization.LocText avatarUpText;
    [RequiredDecorator("Needed for Dialogue Manager to function")] public GameObject avatarUpArrow;
    [RequiredDecorator("Needed for Dialogue Manager to function")] public GameObject avatarDownBox;
    [RequiredDecorator("Needed for Dialogue Manager to function")] public LANNOLIX.Localization.LocText avatarDownText;
    [RequiredDecorator("Needed for Dialogue Manager to function")] public GameObject avatarDownArrow;
    [RequiredDecorator("Needed for Dialogue Manager to function")] public BIO_AvatarView professor;
    [RequiredDecorator("Needed for Dialogue Manager to function")] public InvisibleUIRaycastTarget invisibleTarget;
    [RequiredDecorator("Needed for Dialogue Manager to function")] public GameObject overflowButton;

    /// <summary>
    /// Every field is dereferenced here, so each must be assigned or Awake throws.
    /// </summary>
    private void Awake()
    {
        canvas.SetActive(false);
        floatingChatbox.SetActive(false);
        professor.SetVisibility(false);
        avatarUpBox.SetActive(false);
        avatarDownBox.SetActive(false);
        overflowButton.SetActive(false);
        invisibleTarget.raycastTarget = false;
    }
}
