/*
 * Fills a title and a body from localization IDs and hides whichever part has no text. An option
 * with no title hides its whole header group.
 */
using LANNOLIX.Localization;
using UnityEngine;

public class TitleBodyModalOption : ModalDrawerOption
{
    [SerializeField]
    private Transform headerGroup;
    [SerializeField]
    private LocText babyHeaderLoc;
    
    [SerializeField]
    private LocText bodyLoc;

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        if(setupData is TitleBodyOptionSetupData titleBodyInfo)
        {
            SetLocText(babyHeaderLoc, titleBodyInfo.TitleText, headerGroup.gameObject);
            // The title shows or hides headerGroup, but the body shows or hides only its own text
            // object.
            SetLocText(bodyLoc, titleBodyInfo.BodyText, bodyLoc.gameObject);
        }
    }

    private void SetLocText(LocText locTextComp, string locId, GameObject hideIfNoText = null)
    {
        // Null, empty and LocText.Blank all count as no text. In that case the text keeps its old
        // value and the target object, if one is given, is deactivated.
        if (!locId.IsNullOrEmpty() && locId != LocText.Blank)
        {
            locTextComp.SetTextByID(locId);

            if(hideIfNoText)
            {
                hideIfNoText.SetActive(true);
            }
        }
        
        else if(hideIfNoText)
        {
            hideIfNoText.SetActive(false);
        }
    }

    //TitleBody Info
    public class TitleBodyOptionSetupData : ModalOptionSetupData
    {
        public string TitleText = "";
        public string BodyText = "";

        public TitleBodyOptionSetupData(string titleText, string bodyText)
        {
            this.TitleText = titleText;
            this.BodyText = bodyText;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.TitleBody;
        }
    }
}
