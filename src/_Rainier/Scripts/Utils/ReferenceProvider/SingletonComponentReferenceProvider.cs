/*
 * Registers scene-wide singletons: the modal popup and drawer components, the overlay and
 * localization managers, the main menu controller, the game settings endpoint and the FTUE
 * manager. Each reference is keyed by the static type of the expression passed. The result starts
 * true and each &= check clears it when a checked instance is null. A false return makes the base
 * class run registration again on the next lookup.
 */
namespace _Rainier.Scripts.Utils.ReferenceProvider
{
    public class SingletonComponentReferenceProvider : ComponentReferenceProvider
    {
        protected override bool Register()
        {
            //anything singleton related that needs to prewarm should be done here.
            bool set = true;
            
            set &= RainierManager.instance.genericModalPopup != null;
            RegisterReference(RainierManager.instance.genericModalPopup.GetComponent<ModalPopup>());
            
            set &= OverlayManager.instance != null;
            RegisterReference(RainierManager.instance.genericModalDrawer.GetComponent<ModalDrawer>());

            set &= OverlayManager.instance != null;
            RegisterReference(OverlayManager.instance);
            
            set &= LANNOLIX.Localization.LocalizationManager.Instance != null;
            RegisterReference(LANNOLIX.Localization.LocalizationManager.Instance);

            set &= RainierManager.instance._mainMenuController != null;
            RegisterReference(RainierManager.instance._mainMenuController);
            
            set &= GameSettingsEndpoint.instance != null;
            RegisterReference(GameSettingsEndpoint.instance);

            set &= FTUEManager.instance != null;
            RegisterReference(FTUEManager.instance);
            return set;
        }
    }
}
