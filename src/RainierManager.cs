/*
 * A singleton keeps scene references to the card spawner, interaction manager, modal drawer and
 * popup builders and related UI, and drives modal UI from them. Awake sets the frame rate from a
 * stored preference, turns off multi-touch, resets the viewport fields and starts two coroutines.
 * One coroutine checks a static queue of server messages every second and shows the next one in
 * the drawer only while that drawer is closed, so queued messages appear one at a time.
 * SetLastOpenedScreen records the current menu screen, and the ShowLastOpenedScreen coroutine
 * waits until the menu is ready before reopening it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using _Rainier.Scripts.Localization;
using static UnityEngine.ScreenOrientation;

public class RainierManager : ManagerSingleton<RainierManager>
{
    public CardSpawner cardSpawner;
    public InteractionManager interaction;
    public ModalDrawerBuilder genericModalDrawer;
    public ModalDrawerBuilder genericModalPopup;
    public PopupButtonController _popupButtonController;
    public ClickBlocker popupBlocker;
    public Canvas poorConnection;

    /// <summary>
    /// Only LandscapeLeft gets the popup builder; every other orientation, including Portrait and
    /// LandscapeRight, gets the drawer builder.
    /// </summary>
    public ModalDrawerBuilder GetModalBuilderForOrientation(ScreenOrientation orientation)
    {
        if (orientation != LandscapeLeft)
        {
            return genericModalDrawer;
        }

        return genericModalPopup;
    }

    /// <summary>
    /// Static, so any code can enqueue without a reference to the instance; the polling coroutine
    /// is the consumer here.
    /// </summary>
    public static Queue<ServerModalMessage> ServerMessageQueue = new Queue<ServerModalMessage>();

    private HUBScreenController.ScreenToReopen lastOpenedScreen;

    /// <summary>
    /// Awake sets these to width and height 1 at position 0,0 with the modified flag false; only
    /// this class can assign them.
    /// </summary>
    public float _width { get; private set; }

    public float _height { get; private set; }

    public float _x { get; private set; }

    public float _y { get; private set; }

    public bool _modifiedCamViewport { get; private set; }

    public MainMenuController _mainMenuController { get; set; }

    /// <summary>
    /// Builds and returns a new list on each read, naming the localization config manager as the
    /// single declared dependency.
    /// </summary>
    public override List<System.Type> Dependencies
    {
        get
        {
            return new List<System.Type>
                   {
                       typeof(LocalizationConfigManager),
                   };
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Uses the "TestFps" preference when it is set and 60 when it is absent.
        Application.targetFrameRate = PlayerPrefs.GetInt("TestFps", 60);
        // With multi-touch off, Unity reports at most one touch.
        Input.multiTouchEnabled = false;

        _width = 1f;
        _height = 1f;
        _x = 0f;
        _y = 0f;
        _modifiedCamViewport = false;

        // Both coroutines run on this component, so they stop when it is destroyed or its object
        // is deactivated.
        StartCoroutine(CheckForServerModalMessages());
        StartCoroutine(AddDebugOptions());
    }

    /// <summary>
    /// Snap-closes whichever of the two builders still has an open drawer; the nested checks skip
    /// builders or drawers that are unassigned or destroyed.
    /// </summary>
    public override void CleanUp()
    {
        base.CleanUp();

        if (genericModalDrawer)
        {
            if (genericModalDrawer.Drawer)
            {
                if (!genericModalDrawer.Drawer.IsClosed)
                {
                    genericModalDrawer.SnapCloseDrawer();
                }
            }
        }

        if (genericModalPopup)
        {
            if (genericModalPopup.Drawer)
            {
                if (!genericModalPopup.Drawer.IsClosed)
                {
                    genericModalPopup.SnapCloseDrawer();
                }
            }
        }
    }

    /// <summary>
    /// Yields once per frame until a DebugManager instance exists, then ends.
    /// </summary>
    IEnumerator AddDebugOptions()
    {
        while (!ManagerSingleton<DebugManager>.instance)
        {
            yield return null;
        }
    }

    private IEnumerator CheckForServerModalMessages()
    {
        // One WaitForSeconds is cached and reused, so the loop does not allocate a new one on
        // every pass.
        WaitForSeconds check_delay = new WaitForSeconds(1f);

        while (true)
        {
            // At most one message is dequeued per second, and never while the drawer is open. With
            // three messages queued, the first shows at the next check and each later one shows at
            // the first check after the drawer closes again.
            if (ServerMessageQueue.Count > 0 && genericModalDrawer.Drawer.IsClosed)
            {
                genericModalDrawer.PopulateFromServerMessage(ServerMessageQueue.Dequeue());
            }

            yield return check_delay;
        }
        // Never breaks because the coroutine is stopped when the object is destroyed
    }

    /// <summary>
    /// Queues three sample messages, one long-text, one short-text and one mixing short text with a
    /// banner image, so the polling coroutine shows them one after another.
    /// </summary>
    private void TestServerMessages()
    {
        ServerMessageQueue.Enqueue(new ServerModalMessage("Long Message Test",
                                                          new List<ServerModalEntry>
                                                          {
                                                              new ServerModalEntry(
                                                                   ServerModalEntryType.LONG_TEXT,
                                                                   "a\nb\nc\nd\ne\n<align=\"center\">Centered Text\nThis is centered!</align>\n<align=\"right\">This is right aligned!</align>\n\n\n\n\nThere's some padding above this line.")
                                                          }));
        ServerMessageQueue.Enqueue(new ServerModalMessage("Short Message Test",
                                                          new List<ServerModalEntry>
                                                          {
                                                              new ServerModalEntry(
                                                                   ServerModalEntryType.SHORT_TEXT,
                                                                   "Just a quick little message.")
                                                          }));
        ServerMessageQueue.Enqueue(new ServerModalMessage("Banner Image Test",
                                                          new List<ServerModalEntry>
                                                          {
                                                              new ServerModalEntry(
                                                                   ServerModalEntryType.SHORT_TEXT,
                                                                   "Check out this card!\nI think it's pretty neat."),
                                                              new ServerModalEntry(
                                                                   ServerModalEntryType.BANNER_IMAGE,
                                                                   "sm9_en_001_t")
                                                          }));
    }

    /// <summary>
    /// Shows the popup builder's modal, regardless of orientation, with a localized title, a
    /// localized message and one OK button.
    /// </summary>
    public void DisplayMessage(string titleLocID, string messageLocID, UnityEngine.Events.UnityAction OnClose = null)
    {
        Button.ButtonClickedEvent closeButtonClick = new Button.ButtonClickedEvent();
        // The listener is added even when OnClose is null. The event is passed to the button only
        // when a callback was given, so a null OnClose leaves the button without a click event.
        closeButtonClick.AddListener(OnClose);
        ModalPopupSetupData popUpData = new ModalPopupSetupData(titleLocID, null, new List<BottomButtonSetup>
                                                                                  {
                                                                                      new BottomButtonSetup(true,
                                                                                                            "global_ok",
                                                                                                            true,
                                                                                                            OnClose == null
                                                                                                                ? null
                                                                                                                : closeButtonClick)
                                                                                  });
        // LocId makes the popup treat messageLocID as a localization key, not as literal text.
        List<ModalDrawerOption.ModalOptionSetupData> popUp_options = new List<ModalDrawerOption.ModalOptionSetupData>
                                                                     {
                                                                         new SimpleMessageModalOption.SimpleMessageSetupData(messageLocID,
                                                                          SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId)
                                                                     };
        genericModalPopup.SetupModalDrawer(popUpData, popUp_options);
    }

    /// <summary>
    /// When the controller or its navigation is missing, nothing is recorded and the earlier value
    /// stays.
    /// </summary>
    public void SetLastOpenedScreen()
    {
        if(_mainMenuController && _mainMenuController.navigation)
        {
            lastOpenedScreen = _mainMenuController.navigation.currentScreen.screenToReopen;
        }
    }

    /// <summary>
    /// Meant to run as a coroutine. It waits for an initialized menu controller, then an overlay
    /// blocker, then idle navigation, before reopening the saved screen.
    /// </summary>
    public IEnumerator ShowLastOpenedScreen()
    {
        // A stored value of None makes the coroutine end at once without waiting.
        if (lastOpenedScreen != HUBScreenController.ScreenToReopen.None)
        {
            while (_mainMenuController == null || !_mainMenuController.isInitialized)
            {
                yield return null;
            }

            // Waits until the overlay manager reports a blocker before reopening, however long
            // that takes.
            while(!OverlayManager.instance.HasBlocker())
            {
                yield return null;
            }
            
            while (_mainMenuController.navBusy)
            {
                yield return null;
            }

            _mainMenuController.OpenPreviousScreen(lastOpenedScreen);
            //reset the state
            lastOpenedScreen = HUBScreenController.ScreenToReopen.Play;
            // Waits for the reopen navigation to finish, so a caller yielding on this coroutine
            // resumes only after the screen is open.
            while(_mainMenuController.navBusy)
            {
                yield return null;
            }
        }
    }

    #region SUBCLASSES

    /// <summary>
    /// Debug command "ShowNumberWheel" opens a number wheel in the drawer, with one slider
    /// parameter for its maximum.
    /// </summary>
    public class NumberWheelTestCommand : DebugCommandDefinition
    {
        /// <summary>
        /// The command name fills {0} in this path.
        /// </summary>
        protected override string LayoverPathFormat => "Debug MatchCommands/UI/NumberWheel/{0}";

        /// <summary>
        /// Slider limited to 1 through 100.
        /// </summary>
        private static ParamDefinition WheelValueParam =
            new ParamDefinition("MaxVal", ParamDefinition.Constraints.ForSlider(new Vector2(1, 100)));

        /// <summary>
        /// Used when the MaxVal parameter is not supplied.
        /// </summary>
        private static float FallbackWheelValue = 10;

        public override IEnumerable<ParamDefinition> Parameters
        {
            get { yield return WheelValueParam; }
        }

        public NumberWheelTestCommand() : base("ShowNumberWheel")
        {
        }

        protected override ResultCode RunCommand()
        {
            // Fails with an invalid-context result instead of throwing when the manager or its
            // drawer builder is missing.
            if (!(RainierManager.instance) || !(RainierManager.instance.genericModalDrawer))
            {
                return ResultCode.FAILURE_INVALID_CONTEXT;
            }

            ModalDrawerSetupData setup_data =
                new ModalDrawerSetupData("Sample Number Wheel", new BottomButtonSetup(false, "global_close"),
                                         headerType: UIDrawer.ModalDrawerHeaderType.DEFAULT);

            // A slider value of 37.6 becomes a wheel from 0 to 38 after rounding. With no value
            // the wheel runs from 0 to 10, and picking an entry logs its index.
            var max_val = GetOptFloat(WheelValueParam) ?? FallbackWheelValue;
            RainierManager.instance.genericModalDrawer.SetupModalDrawer(setup_data,
                                                                        new List<ModalDrawerOption.
                                                                             ModalOptionSetupData>
                                                                        {
                                                                            new InfiniteWheelModalOption.
                                                                                InfiniteWheelSetupData(0,
                                                                                                       Mathf.RoundToInt(max_val),
                                                                                                       (i) =>
                                                                                                           Debug.Log($"Index {i} selected!"))
                                                                        });
            return ResultCode.SUCCESS;
        }
    }

    #endregion
}
