/*
 * Flips a local open flag on each call and copies it into the animator's isOpen parameter.
 */
using UnityEngine;

public class EvoChainButton : MonoBehaviour
{
    [SerializeField]
    Animator anim;

    bool isOpen = false;

    public void ToggleOpenState()
    {
        isOpen = !isOpen;
        anim.SetBool("isOpen", isOpen);
    }
}
