/*
 * Component reference kinds with explicit values spaced by tens, where ModalPopup 20 and
 * ModalDrawer 21 share a decade and None is 0.
 */
namespace _Rainier.Scripts.Utils.ReferenceProvider
{
    public enum ComponentReferenceType
    {
        None = 0,
        OverlayManager = 10,
        ModalPopup = 20,
        ModalDrawer = 21,
        FriendService = 30,
        LocalizationManager = 40,
        MainMenuController = 50,
        GameSettingsEndpoint = 60
    }
}
