/*
 * Exposes a serialized CardInteractions reference through a read-only property.
 */
using UnityEngine;

public class CardInteractionRouter : MonoBehaviour
{
    [SerializeField] private CardInteractions cardInteractions;

    public CardInteractions Interactable => cardInteractions;
}
