/*
 * A singleton that plays the front-end loading animation through three animator triggers: load
 * start, load end, and a warning that first sets a message text.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof (Animator))]
public class FrontEndLoadingAnimManager : MonoSingleton<FrontEndLoadingAnimManager>
{
    public TextMeshProUGUI loadWarningText;
    
    Animator animator;
    
    /// <summary>
    /// The trigger names are hashed once, so each call sets a trigger by its ID.
    /// </summary>
    private static readonly int loadStartAnim = Animator.StringToHash("LoadStart");
    private static readonly int loadEndAnim = Animator.StringToHash("LoadEnd");
    private static readonly int loadWarningAnim = Animator.StringToHash("LoadWarning");

    void Start()
    {
        // Cached in Start, so the trigger methods need Start to have run first.
        animator = GetComponent<Animator>();
    }

    public void StartLoad()
    {
        animator.SetTrigger(loadStartAnim);
    }

    public void EndLoad()
    {
        animator.SetTrigger(loadEndAnim);
    }

    public IEnumerator WarningMessage(string msg, WaitForSeconds duration)
    {
        loadWarningText.text = msg;
        animator.SetTrigger(loadWarningAnim);

        // With a null duration, the warning stays until something else calls EndLoad; otherwise
        // the load-end trigger fires after the wait.
        if (duration != null)
        {
            yield return duration;
            animator.SetTrigger(loadEndAnim);
        }
    }
}
