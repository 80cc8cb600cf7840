/*
 * Runs a scripted sequence of localized dialogue lines, each shown in one of three chatbox
 * layouts, optionally with a professor avatar that is loaded on first use. StartDialogue stores
 * the list and calls SetSpeaker, which picks the chatbox widgets, positions the avatar and
 * chatbox, builds the text and starts the word-by-word AnimateText coroutine. NextSpeaker handles
 * taps: the first tap completes the running text, the next advances pos, and past the last entry
 * an exit-driven sequence restores menu input, fires the animator trigger and hides. With
 * exitCondition false the tap target and arrow are disabled and a scene load closes the dialogue
 * instead. All widget fields come from the portrait or landscape parts chosen in SetManagerParts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using LANNOLIX.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DialogueManager : ManagerSingleton<DialogueManager>
{
    /// <summary>
    /// Two widget sets, one per orientation; SetManagerParts activates one and copies its
    /// references into the private fields below.
    /// </summary>
    [SerializeField] private DialogueManagerParts portraitParts;
    [SerializeField] private DialogueManagerParts landscapeParts;
    /// <summary>
    /// Instantiated under this object on the first PlaySFX call with a non-empty name.
    /// </summary>
    [SerializeField] private DialogueManagerAudioCollection audioCollectionPrefab;
    /// <summary>
    /// Sound names passed to the audio collection; a null or empty name makes PlaySFX skip
    /// playback.
    /// </summary>
    [SerializeField] private string showDialogueSfx;
    [SerializeField] private string nextDialogueSfx;
    [SerializeField] private string hideDialogueSfx;

    private DialogueManagerAudioCollection audioCollection;

    private GameObject canvas;
    private GameObject floatingChatbox;
    private LocText floatingText;
    private GameObject floatingArrow;
    private GameObject avatarUpBox;
    private LocText avatarUpText;
    private GameObject avatarUpArrow;
    private GameObject avatarDownBox;
    private LocText avatarDownText;
    private GameObject avatarDownArrow;
    private BIO_AvatarView professor;
    private RectTransform professorRect;
    private InvisibleUIRaycastTarget invisibleTarget;
    private GameObject overflowButton;

    /// <summary>
    /// Point at the widgets of the current entry's layout, chosen by SetSpeaker; all are null for
    /// Chatbox.None.
    /// </summary>
    private GameObject chatbox;
    private RectTransform chatboxRect;
    private LocText chatText;
    private GameObject tapArrow;

    /// <summary>
    /// Non-null while text is still being revealed, which makes NextSpeaker and CloseDialogue
    /// complete the text instead of advancing.
    /// </summary>
    private IEnumerator textCoroutine;
    /// <summary>
    /// Running professor reveal, kept so a newer reveal or a forced hide can stop it.
    /// </summary>
    private IEnumerator showCoroutine;
    /// <summary>
    /// Optional animator that receives the NextState trigger when an exit-driven sequence ends.
    /// </summary>
    private Animator fsm;
    private int pos;
    private Dialogue currentDialogue;
    /// <summary>
    /// Entry hidden by PauseDialogue(true), restored on resume.
    /// </summary>
    private Dialogue pausedDialogue;
    private bool isLandscape;
    /// <summary>
    /// Gates NextSpeaker; HideDialogue clears it, and StartDialogue or a resume sets it again.
    /// </summary>
    private bool canClick;
    private bool paused;

    private const string richTextTagOpener = "<";
    private const string richTextTagCloser = ">";
    /// <summary>
    /// Appended after each revealed word, so the animated text carries a trailing space until it is
    /// replaced by the full currentText.
    /// </summary>
    private const string dialogueSpacer = " ";

    /// <summary>
    /// Set once an avatar load succeeds, so later Professor entries show the avatar without
    /// reloading it.
    /// </summary>
    private bool professorLoaded;
    private float professorDefaultPos = 0.6775f;
    private List<Dialogue> dialogues = new List<Dialogue>();
    private bool hasExitCondition = true;
    /// <summary>
    /// Fully localized text of the current entry; AnimateText reveals it and an early tap or close
    /// writes it in full.
    /// </summary>
    private string currentText = "";
    private string professorAsset = "npc_m_001";

    /// <summary>
    /// Hash of the trigger name, computed once for fsm.SetTrigger.
    /// </summary>
    private static readonly int nextHash = Animator.StringToHash("NextState");

    public override List<Type> Dependencies
    {
        get
        {
            return new List<Type>
            {
                typeof(_Rainier.Scripts.Localization.LocalizationConfigManager),
                typeof(RainierManager),
                typeof(AvatarManager)
            };
        }
    }

    /// <summary>
    /// Only selects the widget set; the yield break lets initialization finish without waiting a
    /// frame.
    /// </summary>
    protected override IEnumerator Initialize()
    {
        SetManagerParts();
        yield break;
    }

    /// <summary>
    /// The load runs on an unmanaged coroutine; on success the opponent camera is set to head view
    /// and resumed, and onComplete gets the result whether or not the load worked.
    /// </summary>
    public void LoadProfessor(Action<bool> onComplete = null)
    {
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(ManagerSingleton<AvatarManager>.instance.LoadNpcAvatar(professorAsset, AvatarLighting.Match, avatarLoadSucceeded =>
        {
            if (avatarLoadSucceeded)
            {
                ManagerSingleton<AvatarManager>.instance.SetOpponentViewMode(AvatarCameraViewMode.Head);
                ManagerSingleton<AvatarManager>.instance.ResumeOpponentCamera();
                professorLoaded = true;
            }
            onComplete?.Invoke(avatarLoadSucceeded);
        }));
    }

    public void StartDialogue(Dialogue dialogue)
    {
        StartDialogue(new List<Dialogue> { dialogue }, null, true);
    }

    /// <summary>
    /// dialogueList must hold at least one entry, because dialogues[0] is read. With exitCondition
    /// true, other menu input is blocked here and restored in NextSpeaker's final branch; with
    /// false, OnSceneLoaded is hooked so a scene change closes the dialogue.
    /// </summary>
    public void StartDialogue(List<Dialogue> dialogueList, Animator animator = null, bool exitCondition = true)
    {
        hasExitCondition = exitCondition;
        if (hasExitCondition)
        {
            // The main menu controller is reached only when an OverlayManager exists.
            if (ManagerSingleton<OverlayManager>.instance != null)
            {
                ManagerSingleton<OverlayManager>.instance.BlockInput(true);
                MainMenuController mainMenuController = ManagerSingleton<RainierManager>.instance._mainMenuController;
                mainMenuController.ToggleTopBlocker(true);
                mainMenuController.shopScreenButtonController.DragDetection.enabled = false;
            }
        }
        else
        {
            SceneLoad.Instance.AddOnSceneLoad(OnSceneLoaded);
        }

        // The caller's list is kept by reference, so changing it later changes the running
        // sequence.
        dialogues = dialogueList;
        pos = 0;
        fsm = animator;
        // Must be set before SetSpeaker, which reads every setting from currentDialogue.
        currentDialogue = dialogues[0];
        canvas.SetActive(true);
        SetSpeaker();
        canClick = true;
        PlaySFX(showDialogueSfx);
    }

    /// <summary>
    /// Clears the text, waits one frame, then appends one word per frame. A word that opens a rich
    /// text tag without closing it makes the following words appear in the same frame until a word
    /// with '&gt;' arrives; for words "a&lt;b" and "c&gt;d", "a&lt;b " and "c&gt;d " are added in
    /// one frame, so no partial tag is left on screen for a frame.
    /// </summary>
    private IEnumerator AnimateText()
    {
        if (!chatText)
        {
            yield break;
        }

        chatText.ClearText();
        yield return null;

        // Split on single spaces only; two spaces in a row give an empty word that still adds a
        // spacer and a frame.
        string[] words = currentText.Split(' ');
        string shownText = string.Empty;
        bool printWordsImmediately = false;
        foreach (string word in words)
        {
            shownText = shownText + word + dialogueSpacer;
            chatText.SetTextDirect(shownText);

            // Words inside an open rich text tag are printed without waiting a frame
            int index = 0;
            // Scans the word tag by tag: a complete "<...>" is skipped, an unmatched '<' sets the
            // flag, and any '>' clears it. For "x>y<z", the '>' clears the flag, then the scan
            // from index 2 finds '<' with no '>' and sets it.
            while (index >= 0 && index < word.Length)
            {
                int openerIndex = word.IndexOf(richTextTagOpener, index);
                int closerIndex = word.IndexOf(richTextTagCloser, index);
                bool hasOpener = openerIndex >= 0;
                bool hasCloser = closerIndex >= 0;
                // False whenever '>' is missing, because closerIndex is then -1.
                bool openerFirst = openerIndex < closerIndex;
                if (hasOpener && hasCloser && openerFirst)
                {
                    index = closerIndex + 1;
                }
                else if (hasOpener && !hasCloser)
                {
                    printWordsImmediately = true;
                    break;
                }
                else if (hasCloser)
                {
                    printWordsImmediately = false;
                    index = closerIndex + 1;
                }
                else
                {
                    index = -1;
                }
            }

            if (!printWordsImmediately)
            {
                yield return null;
            }
        }

        // Clearing it marks the text as complete, so the next tap advances.
        textCoroutine = null;
    }

    /// <summary>
    /// Order matters: widgets are chosen first, then the avatar and chatbox are placed, the text is
    /// built, and only then is the animation started on the chosen text field.
    /// </summary>
    private void SetSpeaker()
    {
        switch (currentDialogue.chatboxType)
        {
            case Chatbox.Floating:
                avatarUpBox.SetActive(false);
                avatarDownBox.SetActive(false);
                chatbox = floatingChatbox;
                chatText = floatingText;
                tapArrow = floatingArrow;
                break;
            case Chatbox.AvatarUp:
                avatarDownBox.SetActive(false);
                floatingChatbox.SetActive(false);
                chatbox = avatarUpBox;
                chatText = avatarUpText;
                tapArrow = avatarUpArrow;
                break;
            case Chatbox.AvatarDown:
                avatarUpBox.SetActive(false);
                floatingChatbox.SetActive(false);
                chatbox = avatarDownBox;
                chatText = avatarDownText;
                tapArrow = avatarDownArrow;
                break;
            // With no chatbox, chatText is null, so AnimateText exits at once and NextSpeaker
            // skips its text-completing branch.
            case Chatbox.None:
                avatarUpBox.SetActive(false);
                avatarDownBox.SetActive(false);
                floatingChatbox.SetActive(false);
                chatbox = null;
                chatText = null;
                tapArrow = null;
                break;
        }

        switch (currentDialogue.speaker)
        {
            case Speaker.None:
                professor.SetVisibility(false);
                break;
            // The first Professor entry loads the avatar and shows it from the load callback; a
            // failed load leaves it hidden.
            case Speaker.Professor:
                if (!professorLoaded)
                {
                    LoadProfessor(ShowProfessor);
                }
                else
                {
                    ShowProfessor(true);
                }
                break;
        }

        MoveSpeaker();

        // The rect is fetched again for each entry because the chosen chatbox can change between
        // entries.
        if (currentDialogue.chatboxType != Chatbox.None && chatbox)
        {
            chatboxRect = chatbox.GetComponent<RectTransform>();
            chatbox.SetActive(true);
            MoveChatbox();
        }

        // Each locArgs item is itself a localization key, resolved before formatting: if locID
        // gives "Hi {0}" and locArgs is ["k"], the text is "Hi " plus the string for "k".
        // string.Format throws if a placeholder index is beyond the argument count.
        object[] args = new object[currentDialogue.locArgs.Count];
        for (int i = 0; i < currentDialogue.locArgs.Count; i++)
        {
            args[i] = LocalizationManager.Instance.GetString(currentDialogue.locArgs[i]);
        }
        currentText = string.Format(LocalizationManager.Instance.GetString(currentDialogue.locID), args);
        if (currentText.Contains("<player_name>"))
        {
            currentText = currentText.Replace("<player_name>", NetworkProfile.GetPlayerName());
        }

        // Without an exit condition the invisible tap target and the arrow are off, so taps there
        // cannot advance.
        invisibleTarget.raycastTarget = hasExitCondition;
        if (tapArrow)
        {
            tapArrow.SetActive(hasExitCondition);
        }

        // Kept in textCoroutine so it can be stopped when a tap or close completes the text.
        textCoroutine = AnimateText();
        StartCoroutine(textCoroutine);

        // Mirrors the overlay's overflow button state; left unchanged when there is no overlay.
        if (ManagerSingleton<OverlayManager>.instance)
        {
            overflowButton.SetActive(ManagerSingleton<OverlayManager>.instance.OverflowButtonIsVisible);
        }
    }

    /// <summary>
    /// With two entries: a tap during entry 0's animation completes it, the next shows entry 1, and
    /// a tap after entry 1 ends the sequence.
    /// </summary>
    public void NextSpeaker()
    {
        if (!canClick)
        {
            return;
        }

        if (textCoroutine != null && chatText)
        {
            StopCoroutine(textCoroutine);
            chatText.SetTextDirect(currentText);
            textCoroutine = null;
            return;
        }

        // pos is advanced before the bounds check, so reaching the end leaves pos equal to the
        // entry count.
        pos++;
        if (pos < dialogues.Count)
        {
            currentDialogue = dialogues[pos];
            SetSpeaker();
            PlaySFX(nextDialogueSfx);
            return;
        }

        // Without an exit condition the last entry stays up until CloseDialogue, a scene load or a
        // pause hides it.
        if (hasExitCondition)
        {
            // Input is restored and the trigger fired only when an animator was passed to
            // StartDialogue.
            if (fsm != null)
            {
                if (ManagerSingleton<OverlayManager>.instance != null)
                {
                    ManagerSingleton<OverlayManager>.instance.BlockInput(false);
                    MainMenuController mainMenuController = ManagerSingleton<RainierManager>.instance._mainMenuController;
                    mainMenuController.ToggleTopBlocker(false);
                    mainMenuController.shopScreenButtonController.DragDetection.enabled = true;
                }
                fsm.SetTrigger(nextHash);
            }
            HideDialogue(false);
        }
    }

    /// <summary>
    /// The text is completed first so a stopped animation never leaves partial text; forceHide also
    /// hides the professor.
    /// </summary>
    public void CloseDialogue(bool forceHide = false)
    {
        if (textCoroutine != null && chatText)
        {
            StopCoroutine(textCoroutine);
            chatText.SetTextDirect(currentText);
            textCoroutine = null;
        }
        HideDialogue(forceHide);
    }

    /// <summary>
    /// Hides the professor and cancels its reveal when forced or when the entry asks for it;
    /// otherwise the avatar chatboxes are hidden and the professor stays.
    /// </summary>
    private void HideDialogue(bool forceHide = false)
    {
        if (forceHide || (currentDialogue != null && currentDialogue.hideProfessorWhenDone))
        {
            professor.SetVisibility(false);
            if (showCoroutine != null)
            {
                StopCoroutine(showCoroutine);
                showCoroutine = null;
            }
        }
        else
        {
            avatarUpBox.SetActive(false);
            avatarDownBox.SetActive(false);
        }

        floatingChatbox.SetActive(false);

        // Undoes the scene-load hook that StartDialogue or a resume adds for sequences without an
        // exit condition.
        if (!hasExitCondition)
        {
            SceneLoad.Instance.RemoveOnSceneLoad(OnSceneLoaded);
        }

        canClick = false;
        invisibleTarget.raycastTarget = false;
        overflowButton.SetActive(false);
        // Cleared before WaitForHideSFX runs, which checks it a frame later so the hide sound is
        // skipped if a new entry starts in between.
        currentDialogue = null;
        StartCoroutine(WaitForHideSFX());
    }

    private IEnumerator WaitForHideSFX()
    {
        yield return null;
        if (currentDialogue == null)
        {
            PlaySFX(hideDialogueSfx);
        }
    }

    /// <summary>
    /// Repeating the same state does nothing. Pausing force-hides and keeps the entry; resuming
    /// restores it, re-hooks scene loads and rebuilds it through SetSpeaker, so its text animates
    /// again from the start. Pausing with no active entry leaves nothing to resume.
    /// </summary>
    public void PauseDialogue(bool state)
    {
        if (paused == state)
        {
            return;
        }

        paused = state;
        if (paused && currentDialogue != null)
        {
            pausedDialogue = currentDialogue;
            HideDialogue(true);
        }
        else if (!paused && pausedDialogue != null)
        {
            currentDialogue = pausedDialogue;
            pausedDialogue = null;
            if (!hasExitCondition)
            {
                SceneLoad.Instance.AddOnSceneLoad(OnSceneLoaded);
            }
            canClick = true;
            SetSpeaker();
        }
    }

    /// <summary>
    /// Anchors and pivot share the value (0, y), so the avatar's left edge meets the parent's left
    /// edge and the point y up the avatar sits y up the parent; y = 0.6775 puts 67.75% of the
    /// avatar's height at 67.75% of the parent's. Only Professor entries move a rect.
    /// </summary>
    private void MoveSpeaker()
    {
        Vector2 anchor = new Vector2(0f, currentDialogue.GetSpeakerY(isLandscape));
        RectTransform speakerRect = null;
        if (currentDialogue.speaker == Speaker.Professor)
        {
            speakerRect = professorRect;
        }

        if (speakerRect != null)
        {
            speakerRect.anchorMin = anchor;
            speakerRect.anchorMax = anchor;
            speakerRect.pivot = anchor;
            speakerRect.anchoredPosition = Vector2.zero;
        }
    }

    /// <summary>
    /// Only the floating chatbox is placed from entry data, in the same way as the avatar; (0.5,
    /// 0.5) centres it. The avatar layouts keep their own positions.
    /// </summary>
    private void MoveChatbox()
    {
        if (currentDialogue.chatboxType == Chatbox.Floating)
        {
            Vector2 anchor = currentDialogue.GetChatboxPosition(isLandscape);
            chatboxRect.anchorMin = anchor;
            chatboxRect.anchorMax = anchor;
            chatboxRect.pivot = anchor;
            chatboxRect.anchoredPosition = Vector2.zero;
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        CloseDialogue(true);
    }

    /// <summary>
    /// Starts a fresh reveal so the current entry's emote plays; a failed load does nothing.
    /// </summary>
    private void ShowProfessor(bool loaded)
    {
        if (loaded)
        {
            if (showCoroutine != null)
            {
                StopCoroutine(showCoroutine);
            }
            showCoroutine = WaitForVisible();
            StartCoroutine(showCoroutine);
        }
    }

    /// <summary>
    /// A hidden avatar is shown and the emote waits 0.5 seconds; an already visible one plays the
    /// emote at once. currentDialogue is read after the wait, so a hide in between skips the emote.
    /// </summary>
    private IEnumerator WaitForVisible()
    {
        if (!professor.currentlyVisible)
        {
            professor.SetVisibility(true);
            yield return new WaitForSeconds(0.5f);
        }

        if (currentDialogue != null && currentDialogue.emote != Emote.None)
        {
            // The enum member's name, such as Idle_Fidget_1, is the string passed, so renaming a
            // member changes what is requested.
            ManagerSingleton<AvatarManager>.instance.PlayNpcEmote(currentDialogue.emote.ToString());
        }

        showCoroutine = null;
    }

    /// <summary>
    /// Force-closes the dialogue, deactivates both widget sets and destroys the audio collection if
    /// one was created.
    /// </summary>
    public void DisableDialogueManager()
    {
        CloseDialogue(true);
        landscapeParts.gameObject.SetActive(false);
        portraitParts.gameObject.SetActive(false);
        if (audioCollection)
        {
            Destroy(audioCollection);
        }
    }

    /// <summary>
    /// The aspect ratio is sampled when this runs; isLandscape then selects the positions read from
    /// every Dialogue entry.
    /// </summary>
    private void SetManagerParts()
    {
        isLandscape = GameManager.IsLandscapeAspectRatio();
        DialogueManagerParts activeParts = isLandscape ? landscapeParts : portraitParts;
        DialogueManagerParts inactiveParts = !isLandscape ? landscapeParts : portraitParts;
        activeParts.gameObject.SetActive(true);
        inactiveParts.gameObject.SetActive(false);

        canvas = activeParts.canvas;
        floatingChatbox = activeParts.floatingChatbox;
        floatingText = activeParts.floatingText;
        floatingArrow = activeParts.floatingArrow;
        avatarUpBox = activeParts.avatarUpBox;
        avatarUpText = activeParts.avatarUpText;
        avatarUpArrow = activeParts.avatarUpArrow;
        avatarDownBox = activeParts.avatarDownBox;
        avatarDownText = activeParts.avatarDownText;
        avatarDownArrow = activeParts.avatarDownArrow;
        professor = activeParts.professor;
        // This rect is what MoveSpeaker positions.
        professorRect = professor.GetComponent<RectTransform>();
        invisibleTarget = activeParts.invisibleTarget;
        overflowButton = activeParts.overflowButton;
    }

    /// <summary>
    /// Shows the overflow menu and pauses, which hides the dialogue until PauseDialogue(false)
    /// restores it.
    /// </summary>
    public void OpenSettings()
    {
        if (ManagerSingleton<OverlayManager>.instance)
        {
            ManagerSingleton<OverlayManager>.instance.overflowMenu.Show();
            PauseDialogue(true);
        }
    }

    private void PlaySFX(string sfx)
    {
        if (string.IsNullOrEmpty(sfx))
        {
            return;
        }

        if (!audioCollection)
        {
            audioCollection = Instantiate(audioCollectionPrefab, transform);
        }
        audioCollection.sfx.Play(sfx);
    }

    /// <summary>
    /// Only activates the canvas, the upper avatar box and the professor view; no avatar load or
    /// text is involved.
    /// </summary>
    [ContextMenu("Start Test Dialogue")]
    private void StartTestDialogue()
    {
        canvas.SetActive(true);
        avatarUpBox.SetActive(true);
        professor.SetVisibility(true);
    }

    [ContextMenu("Stop Test Dialogue")]
    private void StopTestDialogue()
    {
        professor.SetVisibility(false);
    }

    /// <summary>
    /// One entry in a sequence. Position fields are fractions of the parent, with (0, 0) at the
    /// bottom left, and a separate set is kept for each orientation.
    /// </summary>
    [Serializable]
    public class Dialogue
    {
        public Speaker speaker;

        [DrawIf("speaker", Speaker.Professor, DrawIfAttribute.GUIType.Default, DrawIfAttribute.DisablingType.DontDraw)]
        public Emote emote;

        [DrawIf("speaker", Speaker.Professor, DrawIfAttribute.GUIType.Default, DrawIfAttribute.DisablingType.DontDraw)]
        public bool hideProfessorWhenDone;

        public Chatbox chatboxType;
        /// <summary>
        /// Localization key whose string may use {0}, {1} placeholders filled from locArgs.
        /// </summary>
        public string locID;
        public List<string> locArgs = new List<string>();

        [Header("Portrait Settings")]
        [Header("Professor default: 0.6775")]
        [DrawIf("speaker", Speaker.Professor, DrawIfAttribute.GUIType.Slider, DrawIfAttribute.DisablingType.DontDraw)]
        public float portraitAvatarY = 0.6775f;

        [Header("Bottom Left = (0,0)")]
        [DrawIf("chatboxType", Chatbox.Floating, DrawIfAttribute.GUIType.Slider, DrawIfAttribute.DisablingType.DontDraw)]
        public float portraitChatboxX = 0.5f;

        [DrawIf("chatboxType", Chatbox.Floating, DrawIfAttribute.GUIType.Slider, DrawIfAttribute.DisablingType.DontDraw)]
        public float portraitChatboxY = 0.5f;

        [Header("Landscape Settings")]
        [Header("Professor default: 0.7045")]
        [DrawIf("speaker", Speaker.Professor, DrawIfAttribute.GUIType.Slider, DrawIfAttribute.DisablingType.DontDraw)]
        public float landscapeAvatarY = 0.7045f;

        [Header("Bottom Left = (0,0)")]
        [DrawIf("chatboxType", Chatbox.Floating, DrawIfAttribute.GUIType.Slider, DrawIfAttribute.DisablingType.DontDraw)]
        public float landscapeChatboxX = 0.5f;

        [DrawIf("chatboxType", Chatbox.Floating, DrawIfAttribute.GUIType.Slider, DrawIfAttribute.DisablingType.DontDraw)]
        public float landscapeChatboxY = 0.5f;

        public float GetSpeakerY(bool isLandscape)
        {
            return isLandscape ? landscapeAvatarY : portraitAvatarY;
        }

        public Vector2 GetChatboxPosition(bool isLandscape)
        {
            return isLandscape
                ? new Vector2(landscapeChatboxX, landscapeChatboxY)
                : new Vector2(portraitChatboxX, portraitChatboxY);
        }
    }

    /// <summary>
    /// Unity stores enum fields as their numbers, so changing these values would change what saved
    /// entries mean.
    /// </summary>
    public enum Chatbox
    {
        Floating = 0,
        AvatarUp = 1,
        AvatarDown = 2,
        None = 3
    }

    /// <summary>
    /// Member names are sent to AvatarManager as emote names; None means no emote.
    /// </summary>
    public enum Emote
    {
        None = 0,
        Approve = 1,
        Disapprove = 2,
        Happy = 3,
        Sad = 4,
        Confused = 5,
        Frustrated = 6,
        Idle_Fidget_1 = 7,
        Idle_Fidget_2 = 8,
        Idle_Fidget_3 = 9,
        Idle_Customization_Reaction_1 = 10
    }

    public enum Speaker
    {
        None = 0,
        Professor = 1
    }
}
