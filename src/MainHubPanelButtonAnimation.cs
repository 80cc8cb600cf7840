/*
 * Drives an Animator from UI pointer events: entering sets the Highlighted trigger, leaving sets
 * Normal, and pressing sets Pressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// This script triggers the animation in the Main Hub fullscreen
/// panel buttons. 
/// </summary>
[RequireComponent(typeof(Animator))]
public class MainHubPanelButtonAnimation : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    private Animator animator;

    /// <summary>
    /// Hashing the trigger names once in static fields avoids hashing strings on each pointer
    /// event; the Animator must define triggers with exactly these names.
    /// </summary>
    private static int highlightedAnim = Animator.StringToHash("Highlighted");
    private static int normalAnim = Animator.StringToHash("Normal");
    private static int pressedAnim = Animator.StringToHash("Pressed");


    private void Start()
    {
        animator = GetComponent<Animator>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        animator.SetTrigger(highlightedAnim);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        animator.SetTrigger(normalAnim);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        animator.SetTrigger(pressedAnim);
    }
}
