/*
 * Shows and hides its GameObject by driving an animator bool, so that an exit animation can play
 * before the object goes inactive. Show activates the object and sets the EnabledAnimation bool to
 * true. Hide clears that bool and deactivates the object at once only in three cases: when layer 0
 * already sits in the off-idle state, when no animator or enabler is found, or when a parent is
 * inactive. OnDisable checks one frame later and reactivates the object if the bool is still true
 * then. onStateChange is invoked before currentlyVisible is updated, and OnEnable and OnDisable
 * also overwrite currentlyVisible.
 */
using System;
using UnityEngine;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;

[RequireComponent(typeof(EnabledAnimation))]
public class AnimatedSetActive : MonoBehaviour
{
    /// <summary>
    /// These hashes are compared with the short name of layer 0's current state, so the animator
    /// controller must have states with exactly these names.
    /// </summary>
    private static readonly int offIdleHash = Animator.StringToHash("CanvasGroupOff_Idle");
    private static readonly int onIdleHash = Animator.StringToHash("CanvasGroupOn_Idle");

    private EnabledAnimation enabler;
    private Animator anim;
    public Action<bool> onStateChange;

    public bool currentlyVisible { get; private set; }

    private void Awake()
    {
        anim = GetComponent<Animator>();
        enabler = GetComponent<EnabledAnimation>();
    }
    
    public void SetActiveState(bool isVisible)
    {
        if (isVisible)
            Show();
        else
            Hide();
    }

    public void Show()
    {
        if (gameObject && !gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        
        if (!enabler)
        {
            enabler = GetComponent<EnabledAnimation>();
        }
        
        if (enabler)
        {
            enabler.SetAnimBool(true);
        }
        onStateChange?.Invoke(true);
        currentlyVisible = true;
    }

    public void Hide()
    {
        // An object that is active itself but sits under an inactive parent cannot be queried for
        // animator state, so it is switched off directly.
        if (gameObject && !gameObject.activeInHierarchy && gameObject.activeSelf) //Patch getting a cannot query inactive gameobject
        {
            gameObject.SetActive(false);
        }
        
        if (!anim)
            anim = GetComponent<Animator>();

        // When an animator is present, the object stays active after this call unless layer 0 is
        // already in the off-idle state; the bool change alone starts the hide.
        if (anim && enabler != null)
        {
            anim.SetBool(enabler.animKeyHash, false);
            if (anim.GetCurrentAnimatorStateInfo(0).shortNameHash == offIdleHash)
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
        onStateChange?.Invoke(false);
        currentlyVisible = false;
    }

    public void OnEnable()
    {
        currentlyVisible = true;
    }

    public void OnDisable()
    {
        if (!GameManager.ApplicationQuitting)
        {
            if (!anim)
                anim = GetComponent<Animator>();

            // enabler is dereferenced without a null check here, so Awake or Show must have found
            // it; the reactivation is queued only while the bool still reads true.
            if (anim && anim.GetBool(enabler.animKeyHash))
            {
                AnywhereCoroutine.Instance.YieldForFrame()
                    .ThenExecute(Command.Obtain<GameObject, Animator, int>(gameObject, anim, enabler.animKeyHash, (thisObj, animator, visibilityKeyHash) =>
                    {
                        if (animator && animator.GetBool(visibilityKeyHash))
                        {
                            thisObj.SetActive(true);
                        }
                    }));
            }
        }

        // Any disable counts as not visible, even when a reactivation has been queued for the next
        // frame.
        currentlyVisible = false;
    }

    //Note: In some cases with particle sync'ing issues in the animator, transition speed can be sped up to prevent weird transition issues, like Mega Fossil revealed
    public void SetTransitionSpeed(float speed)
    {
        anim.speed = speed;
    }

    /// <summary>
    /// Returns false during show or hide transitions, because only the on-idle state matches.
    /// </summary>
    public bool IsAnimationVisibleAndIdle()
    {
        return anim.GetCurrentAnimatorStateInfo(0).shortNameHash == onIdleHash;
    }

}
