using LANNOLIXAssetBundleSystem;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX_Canvas;
using LANNOLIX.TipSystem;

public class NameEntryConfirmButtonActions : MonoBehaviour
{
    // These hashes are just the names of animation states in our Animator component,
    // assigned to static variables for the sake of efficiency.
    private static readonly int disableAnim = Animator.StringToHash("Disabled");
    private static readonly int normalAnim = Animator.StringToHash("Normal");
    private static readonly int lobbyUpAnim = Animator.StringToHash("LobbyUp");
    /// <summary>
    /// Cached so the coroutine does not allocate a new wait object each time.
    /// </summary>
    private static readonly WaitForSeconds connectingWaitTime = new WaitForSeconds(10.0f);
    private static readonly WaitForSeconds loadWarningDuration = new WaitForSeconds(3.0f);

    // Serialized GameObject references.
    public TMP_InputField inputText;
    public TextMeshProUGUI confirmText;
    public TMP_Dropdown restDropdown;
    public TMP_InputField restAddressText;
    public TMP_InputField wsAddressText;
    private Animator thisAnim;

    // Has the name entry completed?
    private bool nameEntryFinished;

    // The Coroutine started on confirm, stopped once the name entry completes.
    private Coroutine connectingWaitTimeCo;

    void Start() {
        thisAnim = GetComponent<Animator>();
        // Restores the last server choice, name and addresses; each defaults to index 0 or an
        // empty string on first launch.
        restDropdown.value = PlayerPrefs.GetInt("restDropdown", 0);
        inputText.text = PlayerPrefs.GetString("playerName", "");
        restAddressText.text = PlayerPrefs.GetString("restAddr", "");
        wsAddressText.text = PlayerPrefs.GetString("wsAddr", "");
    }

    /// <summary>
    /// Callers must not invoke this again while a wait coroutine runs, or the earlier Coroutine
    /// handle is overwritten and can no longer be stopped.
    /// </summary>
    public void Confirm()
    {
        // Prevent more ConfirmNamesPage button clicks until a response or timeout
        thisAnim.SetTrigger(disableAnim);
        FrontEndLoadingAnimManager.instance.StartLoad();
        // Start the wait Coroutine.
        connectingWaitTimeCo = StartCoroutine(ConnectingWaitTime());
    }

    public void OnDropDownChange()
    {
        // Dropdown index 1 is the only choice that shows the custom REST and WebSocket address
        // fields.
        if(restDropdown.value == 1) {
            restAddressText.gameObject.SetActive(true);
            wsAddressText.gameObject.SetActive(true);
        }
        else {
            restAddressText.gameObject.SetActive(false);
            wsAddressText.gameObject.SetActive(false);
        }
    }

    public void Update()
    {
        // nameEntryFinished latches so the lobby trigger fires once, even though receivedPlayers
        // stays true on later frames.
        if (FrontEndMenuManager.instance.receivedPlayers && !nameEntryFinished)
        {
            // Set the screen state back to normal.
            FrontEndMenuManager.instance.FrontEndAnimator.SetTrigger(lobbyUpAnim);
            nameEntryFinished = true;

            // We don't need the wait Coroutine if the name entry was successful, so we stop it.
            if (connectingWaitTimeCo != null) StopCoroutine(connectingWaitTimeCo);
        }
    }

    private IEnumerator ConnectingWaitTime()
    {
        yield return null;
    }
}
