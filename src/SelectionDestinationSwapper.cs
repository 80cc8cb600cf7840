/*
 * Switches which of two card selection destinations is active by using the enum value as an index
 * into a serialized array, so the array order must match the enum.
 */
using UnityEngine;

public class SelectionDestinationSwapper : MonoBehaviour
{
    public enum SelectionDestinationType
    {
        Linear,
        Carousel,

        /// <summary>
        /// This sentinel gives the number of types and is used for both the array size and the loop
        /// bound.
        /// </summary>
        NumTypes
    }

    [SerializeField]
    CardSelectionDestination[] destinations = new CardSelectionDestination[(int)SelectionDestinationType.NumTypes];

    public SelectionDestinationType CurrentType { get; private set; }
    public CardSelectionDestination CurrentDestination => destinations[(int)CurrentType];

    public CardSelectionDestination SetDestinationType(SelectionDestinationType type)
    {
        CurrentType = type;
        for (int i = 0; i < (int)SelectionDestinationType.NumTypes; i++)
        {
            destinations[i].gameObject.SetActive(i == (int)type);
        }

        return destinations[(int)type];
    }
}
