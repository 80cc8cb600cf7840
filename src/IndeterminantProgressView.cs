using UnityEngine;

/// <summary>
/// A reusable progress view that does not indicate a default progress 
/// </summary>
public class IndeterminantProgressView : MonoBehaviour
{

    [SerializeField]
    private LANNOLIX.Localization.LocText _headerLocText;
    public string headerLocId
    {
        get
        {
            // Returns null when no text is assigned; the setter then does nothing.
            if (!_headerLocText)
                return null;
            return _headerLocText.resourceId;
        }
        set
        {
            if (_headerLocText)
                _headerLocText.SetTextByID(value);
        }
    }
}
