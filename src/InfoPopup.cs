/*
 * Runs a popup overlay with a localized header and body. It hides itself in Start, and each
 * activate variant fills both texts before showing the popup. The variants differ only in how the
 * body text is resolved: by ID, by ID with format arguments, by ID with IDs as arguments, or as
 * raw strings.
 */
using LANNOLIX.Localization;

public class InfoPopup : OverlayScreenGroup
{

    public LocText headerText;
    public LocText bodyText;

    protected override void Start()
    {
        // Overrides Start without calling base.Start and only deactivates, so the popup starts
        // hidden.
        this.Deactivate();
    }

    public void ActivateWithText(string headerID, string bodyID)
    {
        this.headerText.SetTextByID(headerID);
        this.bodyText.SetTextByID(bodyID);
        this.Activate();
    }

    public void ActivateWithTextFormat(string headerID, string bodyID, params object[] bodyArgs)
    {
        this.headerText.SetTextByID(headerID);
        this.bodyText.SetTextByIDFormat(bodyID, bodyArgs);
        this.Activate();
    }

    public void ActivateWithTextFormatIDs(string headerID, string bodyID, string[] bodyArgs)
    {
        this.headerText.SetTextByID(headerID);
        this.bodyText.SetTextByIDFormatIDs(bodyID, bodyArgs);
        this.Activate();
    }

    public void ActivateWithTextDirect(string header, string body)
    {
        // Raw strings skip any ID lookup, so they are shown exactly as given.
        this.headerText.SetTextDirect(header);
        this.bodyText.SetTextDirect(body);
        this.Activate();
    }
}
