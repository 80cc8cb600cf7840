using LANNOLIX.Tracing;
using UnityEngine;

// Class that will allow a prefab to open a Prize Card Selection menu
public class PrizeCardSelectionOpener : MonoBehaviour 
{
    /// <summary>
    /// BeginSelection has no body, so these fields are not used by any code in this class.
    /// </summary>
    [SerializeField] private PrizeCardSelectionMenu selectionMenu;
    [SerializeField] private PrizeController prizeOwner;

    public void BeginSelection()
    {
    }
}
