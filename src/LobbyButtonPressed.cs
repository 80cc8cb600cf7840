/*
 * Fires the Pressed trigger on this object's Animator when a pointer goes down on it. The Animator
 * is fetched once in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Animator))]
public class LobbyButtonPressed : MonoBehaviour, IPointerDownHandler
{
    private Animator buttonAnim;
    /// <summary>
    /// The trigger's hash is computed once and shared by all instances.
    /// </summary>
    private static readonly int pressedAnim = Animator.StringToHash("Pressed");

    public void Start()
    {
        this.buttonAnim = (Animator)gameObject.GetComponent(typeof(Animator));
    }

    public void OnPointerDown(PointerEventData ped)
    {
        buttonAnim.SetTrigger(pressedAnim);
    }
}
