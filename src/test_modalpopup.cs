using System;
using System.Collections.Generic;
using LANNOLIX.Commands;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Test behaviour that opens sample modal popups through popupBuilder, one per number key in
/// Update.
/// </summary>
public class test_modalpopup : MonoBehaviour
{
    [SerializeField]
    private ModalDrawerBuilder popupBuilder;

    [SerializeField]
    private string message = "message!";

    [SerializeField]
    private DynamicButtonStyleSave wheelStyleOverride;

    [SerializeField]
    private int ButtonGridButtonCount = 4;

    [SerializeField]
    private int ButtonGridColumnCount = 2;

    private InfiniteWheelModalOption wheelOption;

    /// <summary>
    /// Only one popup is built per frame: each branch returns, so pressing two keys together opens
    /// only the first matching test.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            TestSetupOneColumn();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            TestSetupTwoColumns();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            TestSetupNoHeader();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            TestSetupInfiniteScrollCount();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            TestButtonGrid();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            TestBuffsDebuffs();
        }
    }

    public void TestSetupOneColumn()
    {
        // make up some fake groups
        List<StatGroupData> groupData = new List<StatGroupData>();

        // UnityEngine.Random.Range with ints excludes the maximum, so this gives 1 to 6 groups and
        // never an empty table.
        int groups = UnityEngine.Random.Range(1, 7);
        for (int i = 0; i < groups; i++)
        {
            // Between 1 and 4 rows per group; values below are 0 to 9 for the same reason.
            int rows = UnityEngine.Random.Range(1, 5);
            List<StatRowData> rowData = new List<StatRowData>(rows);
            for (int r = 0; r < rows; r++)
            {
                // Each row carries one value, matching the single column passed to the stat table
                // below.
                rowData.Add(new StatRowData(string.Format("Row {0}", r), new List<int>() { UnityEngine.Random.Range(0, 10) }));
            }

            groupData.Add(new StatGroupData(string.Format("Group {0}", i), rowData));
        }

        ModalPopupSetupData modalPopupSettings = new ModalPopupSetupData(
            "One Column Name Test"                                                            //text (header title)
            , new List<BottomButtonSetup>() { new BottomButtonSetup(true, "global_close") }  //button setups (bottom buttons or buttons, if null button isn't initialized)
            , new AuxiliaryButtonSetup()                                                      // auxiliary button setups
        );

        // Options appear in the drawer in list order.
        List<ModalDrawerOption.ModalOptionSetupData> content = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            // add the modal options you want in order that you want them to appear
            new StatTableModalOption.StatTableSetupData(
                groupData                                                                     // group data
                , 1                                                                           // num columns
                , true                                                                        // show column names
                , new List<string>() { "Column A" }                                           // column names
            ),
        };


        // The popup content is rebuilt from these lists on every key press.
        popupBuilder.SetupModalDrawer(modalPopupSettings, content);
    }

    /// <summary>
    /// Same as the one column test, except every row carries two values to fill two columns.
    /// </summary>
    public void TestSetupTwoColumns()
    {
        // make up some fake groups
        List<StatGroupData> groupData = new List<StatGroupData>();

        int groups = UnityEngine.Random.Range(1, 7);
        for (int i = 0; i < groups; i++)
        {
            int rows = UnityEngine.Random.Range(1, 5);
            List<StatRowData> rowData = new List<StatRowData>(rows);
            for (int r = 0; r < rows; r++)
            {
                // Two values per row, one for each of the two column names below.
                rowData.Add(new StatRowData(string.Format("Row {0}", r), new List<int>() { UnityEngine.Random.Range(0, 10), UnityEngine.Random.Range(0, 10) }));
            }

            groupData.Add(new StatGroupData(string.Format("Group {0}", i), rowData));
        }

        ModalPopupSetupData modalPopupSettings = new ModalPopupSetupData(
            "Two Column Name Test"                                                            //text (header title); if no header, leave blank
            , new List<BottomButtonSetup>() { new BottomButtonSetup(true, "global_close") }  //button setups (bottom buttons or buttons, if null button isn't initialized)
            , new AuxiliaryButtonSetup()                                                      // auxiliary button setups
        );

        List<ModalDrawerOption.ModalOptionSetupData> content = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            // add the modal options you want in order that you want them to appear
            new StatTableModalOption.StatTableSetupData(
                groupData                                                                     // group data
                , 2                                                                           // num columns
                , true                                                                        // show column names
                , new List<string>() { "Column A", "Column B" }                               // column names
            ),
        };


        popupBuilder.SetupModalDrawer(modalPopupSettings, content);
    }

    /// <summary>
    /// One column with column names hidden, so an empty name list is passed.
    /// </summary>
    public void TestSetupNoHeader()
    {
        // make up some fake groups
        List<StatGroupData> groupData = new List<StatGroupData>();

        int groups = UnityEngine.Random.Range(1, 7);
        for (int i = 0; i < groups; i++)
        {
            int rows = UnityEngine.Random.Range(1, 5);
            List<StatRowData> rowData = new List<StatRowData>(rows);
            for (int r = 0; r < rows; r++)
            {
                rowData.Add(new StatRowData(string.Format("Row {0}", r), new List<int>() { UnityEngine.Random.Range(0, 10) }));
            }

            groupData.Add(new StatGroupData(string.Format("Group {0}", i), rowData));
        }

        ModalPopupSetupData modalPopupSettings = new ModalPopupSetupData(
            "No Column Name Test"                                                             //text (header title); if no header, leave blank
            , new List<BottomButtonSetup>() { new BottomButtonSetup(true, "global_close") }  //button setups (bottom buttons or buttons, if null button isn't initialized)
            , new AuxiliaryButtonSetup()                                                      // auxiliary button setups
        );

        List<ModalDrawerOption.ModalOptionSetupData> content = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            // add the modal options you want in order that you want them to appear
            new StatTableModalOption.StatTableSetupData(
                groupData                                                                     // group data
                , 1                                                                           // num columns
                , false                                                                       // show column names
                , new List<string>()                                                          // column names
            ),
        };


        popupBuilder.SetupModalDrawer(modalPopupSettings, content);
    }

    /// <summary>
    /// Builds a message plus a number wheel whose SELECT button submits the wheel's current value.
    /// </summary>
    public void TestSetupInfiniteScrollCount()
    {
        // The button's listener reads wheelOption, which is only assigned after the drawer is
        // built below, so it cannot be captured here directly.
        Button.ButtonClickedEvent clickEvent = new Button.ButtonClickedEvent();
        clickEvent.AddListener(WheelOptionSubmitted);

        ModalPopupSetupData modalSettings = new ModalPopupSetupData(
            "Num Scroll Test"                                                                 // header title text (leave blank if no header)
            , new List<BottomButtonSetup>() { new BottomButtonSetup(true, "SELECT", false, clickEvent, wheelStyleOverride) }  //button setups (bottom buttons or buttons, if null button isn't initialized)
            , new AuxiliaryButtonSetup()                                                      // auxiliary button setups
            , ModalElementContainer.BlockerState.CLOSE                                        // post processing blocker behaviour
            , 2000f                                                                           // animation duration
        );

        List<ModalDrawerOption.ModalOptionSetupData> content = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            // add the modal options you want in order that you want them to appear
            new SimpleMessageModalOption.SimpleMessageSetupData(message, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText),
            new InfiniteWheelModalOption.InfiniteWheelSetupData(0, 20, (i) => { Debug.Log(string.Format("Option {0} selected.", i)); })
        };

        popupBuilder.SetupModalDrawer(modalSettings, content);
        // Looked up after SetupModalDrawer because the option instance exists only once the drawer
        // has been built.
        wheelOption = popupBuilder.Drawer.GetFirstDrawerOptionOfType<InfiniteWheelModalOption>();
    }

    /// <summary>
    /// wheelOption is null until the wheel test has run, or if no wheel option was found, so the
    /// click does nothing then.
    /// </summary>
    private void WheelOptionSubmitted()
    {
        if (wheelOption)
        {
            wheelOption.SubmitClicked();
        }
    }

    /// <summary>
    /// Shows two random status effect lists side by side; either list may be empty.
    /// </summary>
    public void TestBuffsDebuffs()
    {
        ModalPopupSetupData modalSettings = new ModalPopupSetupData(
            "Buffs/Debuffs Test"                                                              // header title text (leave blank if no header)
            , new List<BottomButtonSetup>() { new BottomButtonSetup(true, "global_close") }  //button setups (bottom buttons or buttons, if null button isn't initialized)
            , new AuxiliaryButtonSetup()                                                      // auxiliary button setups
            , ModalElementContainer.BlockerState.CLOSE                                        // post processing blocker behaviour
            , 3250f                                                                           // animation duration
            , positionMode: ModalPopupSetupData.PositionMode.ANCHORED_POS                     // position mode of the popup which dictates the anchoring to compute the correct rect
        );

        List<ModalDrawerOption.ModalOptionSetupData> content = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            // add the modal options you want in order that you want them to appear
            new StatusEffectScreenModalOption.StatusEffectScreenSetupData(
                GetRandomEffectsData(),
                GetRandomEffectsData())
        };

        popupBuilder.SetupModalDrawer(modalSettings, content);
    }

    /// <summary>
    /// The button list is empty here, so the grid buttons are the only controls besides the
    /// blocker.
    /// </summary>
    public void TestButtonGrid()
    {
        ModalPopupSetupData modalSettings = new ModalPopupSetupData(
            "Button Grid Test"                                                                // header title text (leave blank if no header)
            , new List<BottomButtonSetup>()                                                   // button setups (bottom buttons or buttons, if null button isn't initialized)
            , new AuxiliaryButtonSetup()                                                      // auxiliary button setups
            , ModalElementContainer.BlockerState.CLOSE                                        // post processing blocker behaviour
            , 2000f                                                                           // animation duration
        );

        List<ModalDrawerOption.ModalOptionSetupData> content = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            // add the modal options you want in order that you want them to appear
            new SimpleMessageModalOption.SimpleMessageSetupData(message, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText),
            new ButtonGridModalOption.ButtonGridSetupData(GetFakeButtonList(), ButtonGridColumnCount)
        };

        popupBuilder.SetupModalDrawer(modalSettings, content);
    }

    /// <summary>
    /// Builds ButtonGridButtonCount buttons; zero or a negative count gives an empty grid.
    /// </summary>
    private List<SimpleButtonModalOption.SimpleButtonSetupData> GetFakeButtonList()
    {
        List<SimpleButtonModalOption.SimpleButtonSetupData> fakeOptions = new List<SimpleButtonModalOption.SimpleButtonSetupData>();
        for (int i = 0; i < ButtonGridButtonCount; i++)
        {
            Button.ButtonClickedEvent clickEvent = new Button.ButtonClickedEvent();
            // The index is handed to Command.Obtain rather than captured by the lambda, so each
            // button logs its own number instead of the loop's final value.
            ICommand buttonDown = Command.Obtain(i, (index) => { Debug.Log(string.Format("{0} was clicked!", index)); });
            clickEvent.AddListener(buttonDown.Execute);

            fakeOptions.Add(new SimpleButtonModalOption.SimpleButtonSetupData(string.Format("Button {0}", i), clickEvent));
        }

        return fakeOptions;
    }

    private List<CardDescriptionModalOption.CardDescriptionSetupData> GetRandomEffectsData()
    {
        List<CardDescriptionModalOption.CardDescriptionSetupData> ret = new List<CardDescriptionModalOption.CardDescriptionSetupData>();
        // 0 to 3 entries, so an empty effects list is a normal case to test.
        int upTo = UnityEngine.Random.Range(0, 4);
        for (int i = 0; i < upTo; i++)
        {
            ret.Add(new CardDescriptionModalOption.CardDescriptionSetupData(
                isPositive: UnityEngine.Random.Range(0, 2) == 0
                , entityID: ""
                , cardID: string.Format("sm9_{0:000}", UnityEngine.Random.Range(0, 240))
                , actionSourceID: ""
                , TitleText: string.Format("Card {0}", i)
                , DescriptionText: "This is a card description! Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod temport..."
                , "random"
                )
            );
        }
        return ret;
    }
}
