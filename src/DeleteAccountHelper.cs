/*
 * Shows a delete-account confirmation modal when the delete button is pressed, and on confirm
 * hands off to LoginManager.ConfirmDeleteAccount. Start builds the popup data once, with cancel
 * and confirm buttons and a body text key, and DeleteAccount reuses it each time. Both buttons
 * close the overlay blur through this IOverlayBlurProvider.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIXEventDispatchAPI;

public class DeleteAccountHelper : MonoBehaviour, IOverlayBlurProvider
{
    [SerializeField] private Button deleteAccountButton;
    [SerializeField] private ModalDrawerBuilder deleteAccountMessage;
    [SerializeField] private ModalElementContainer.BlockerState deleteMessageBlockerState;

    private ModalPopupSetupData _deleteAccountPopupData;
    private List<ModalDrawerOption.ModalOptionSetupData> _deleteAccountMessageDatas;

    [field: SerializeField]
    public OverlayAnimations OverlayAnimationsProvider { get; set; }

    void Start()
    {
        // With no access token the object is hidden, but Start continues and still wires the
        // button and builds the popup data.
        if (string.IsNullOrEmpty(ManagerSingleton<LoginManager>.instance.loginData.TokenData.access_token))
        {
            gameObject.SetActive(false);
        }

        if (deleteAccountButton)
        {
            deleteAccountButton.onClick.AddListener(DeleteAccount);
        }

        _deleteAccountPopupData = GetDeleteAccountPopupData();
        _deleteAccountMessageDatas = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            new SimpleMessageModalOption.SimpleMessageSetupData("overflow_delete_account_popup_body")
        };
    }

    private ModalPopupSetupData GetDeleteAccountPopupData()
    {
        //Confirm Account Delete
        var deleteButtonAction = new Button.ButtonClickedEvent();
        deleteButtonAction.AddListener(ConfirmAccountDelete);
        var deleteButtonSetup = new BottomButtonSetup(true, "Global_Confirm", true, deleteButtonAction);

        //Close Blur
        var closeButtonAction = new Button.ButtonClickedEvent();
        closeButtonAction.AddListener(CloseBlur);
        var cancelButtonSetup = new BottomButtonSetup(true,"global_cancel",true,closeButtonAction);

        var auxSetupButtons = new AuxiliaryButtonSetup(false);
        // Buttons are listed cancel first, then confirm. The auxiliary buttons are turned off.
        return new ModalPopupSetupData("overflow_delete_account_popup_header",null,new List<BottomButtonSetup>(new BottomButtonSetup[]{cancelButtonSetup,deleteButtonSetup }), auxSetupButtons,deleteMessageBlockerState,CommonPopupSettings.PopupWidth);
    }

    private void DeleteAccount()
    {
        // A drawer that is still animating closed is snapped shut before being set up again.
        if (deleteAccountMessage.Drawer.IsClosing)
        {
            deleteAccountMessage.SnapCloseDrawer();
        }
        deleteAccountMessage.SetupModalDrawerBlur(this, _deleteAccountPopupData, _deleteAccountMessageDatas);
    }

    private void ConfirmAccountDelete()
    {
        // The blur is closed before the delete is handed to LoginManager.
        CloseBlur();
        ManagerSingleton<LoginManager>.instance.ConfirmDeleteAccount();
    }

    public void OpenBlur()
    {
        if (OverlayAnimationsProvider)
        {
            OverlayAnimationsProvider.AnimateOverlayBlur(true);
        }
    }

    public void CloseBlur()
    {
        if (OverlayAnimationsProvider)
        {
            OverlayAnimationsProvider.AnimateOverlayBlur(false);
        }
    }
}
