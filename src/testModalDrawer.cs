/*
 * Builds sample content for a ModalDrawerBuilder in three forms. The first is a list of
 * placeholder card descriptions under an EFFECTS title. The second is a SETTINGS list taken from
 * the icon entries set in the inspector. The third is a WARNING confirmation with a message, an
 * inspector-set button and a YES button that writes to the log. Each method assembles its option
 * data first and hands it to SetupModalDrawer in one call, in the order the options were added.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class testModalDrawer : MonoBehaviour
{
    [SerializeField]
    private List<IconButtonModalOption.IconButtonSetupData> iconList = new List<IconButtonModalOption.IconButtonSetupData>();

    [SerializeField]
    private List<Texture2D> tempCardAssets = new List<Texture2D>();

    [SerializeField]
    private ModalDrawerBuilder drawerMaker;

    [SerializeField]
    private IconButtonModalOption.IconButtonSetupData validateButton;

    private void SetupFakeCardDataList()
    {
        List<ModalDrawerOption.ModalOptionSetupData> listData = new List<ModalDrawerOption.ModalOptionSetupData>();
        // Adds one entry per texture in tempCardAssets, but uses only the count; the textures
        // themselves are never passed on. Each entry carries its index in its title and
        // description.
        for (int i = 0; i < tempCardAssets.Count; i++)
        {
            listData.Add(new CardDescriptionModalOption.CardDescriptionSetupData(true, "", "sm9_en_001_t", "", string.Format("Card {0}", i), string.Format("This is a Description for element number {0}", i), "fake"));
        }

        ModalDrawerSetupData setupData = new ModalDrawerSetupData(
            "EFFECTS"   // title text
            , new BottomButtonSetup(true, "global_close")    // button setups (bottom buttons or buttons, if null button isn't initializedr (optionals)
            , new AuxiliaryButtonSetup()    // auxiliary button setups
            , ModalElementContainer.BlockerState.BLOCK    // post processing blocker behaviour
            , UIDrawer.ModalDrawerHeaderType.DEFAULT    // header type
            , true
            , false
        );

        drawerMaker.SetupModalDrawer(setupData, listData);
    }

    private void SetupFakeSettingsList()
    {
        // LINQ Cast is lazy, so the entries are converted only when the drawer enumerates the
        // sequence, not at this line.
        IEnumerable<ModalDrawerOption.ModalOptionSetupData> listData = iconList.Cast<ModalDrawerOption.ModalOptionSetupData>();
        drawerMaker.SetupModalDrawer("SETTINGS", listData);
    }

    private void SetupFakeConfirmationDialog()
    {
        // YES is wired to a handler through a ButtonClickedEvent, while NO comes from the bottom
        // button setup below.
        Button.ButtonClickedEvent invalidDeckEvent = new Button.ButtonClickedEvent();
        invalidDeckEvent.AddListener(ExitWithInvalidDeckClicked);

        List<ModalDrawerOption.ModalOptionSetupData> simpleMessageData = new List<ModalDrawerOption.ModalOptionSetupData>();
        simpleMessageData.Add(new SimpleMessageModalOption.SimpleMessageSetupData("THIS DECK IS NOT VALID TO PLAY, ARE YOU SURE YOU WANT TO EXIT?", SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText));
        // The button set in the inspector is placed between the message and the YES button.
        simpleMessageData.Add(validateButton);
        simpleMessageData.Add(new SimpleButtonModalOption.SimpleButtonSetupData("YES", invalidDeckEvent));

        ModalDrawerSetupData setupData = new ModalDrawerSetupData(
            "WARNING!"   // title text
            , new BottomButtonSetup(true, "NO")    // button setups (bottom buttons or buttons, if null button isn't initializedr (optionals)
            , new AuxiliaryButtonSetup()    // auxiliary button setups
            , ModalElementContainer.BlockerState.CLOSE    // post processing blocker behaviour
            , UIDrawer.ModalDrawerHeaderType.DEFAULT    // header type
            , true
            , true
        );

        drawerMaker.SetupModalDrawer(setupData, simpleMessageData);
    }

    private void ExitWithInvalidDeckClicked()
    {
        Debug.Log("YES was clicked!");
    }
}
