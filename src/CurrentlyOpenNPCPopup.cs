using UnityEngine;

// Single-instance component used to track the currently open NPC popup
public class CurrentlyOpenNPCPopup : MonoBehaviour
{
    // ---------------------------------------------------------------
    //   Data
    // ---------------------------------------------------------------
    private static CurrentlyOpenNPCPopup currentlyOpenPopup;
    [SerializeField]
    private NPCPopupAutoClose autoCloser;
    
    // ---------------------------------------------------------------
    //   Operations
    // ---------------------------------------------------------------
    // Mark this popup as open, closing any other open NPC popup
    
    public void SetCurrentlyOpen()
    {
        // Unity's null check also treats a destroyed popup as closed.
        if (currentlyOpenPopup)
        {
            // Re-opening the same popup does not close it.
            if ((currentlyOpenPopup != this) && (currentlyOpenPopup.autoCloser))
                currentlyOpenPopup.autoCloser.Close();
        }

        currentlyOpenPopup = this;
    }

    // Close the currently open popup
    public static void CloseCurrentlyOpen()
    {
        if (currentlyOpenPopup)
        {
            if (currentlyOpenPopup.autoCloser)
                currentlyOpenPopup.autoCloser.Close();
        }

        currentlyOpenPopup = null;
    }

    /// <summary>
    /// Forgets the open popup without closing it, for example when that popup is being torn down.
    /// </summary>
    public static void Clear()
    {
        currentlyOpenPopup = null;
    }
}
