/*
 * Shop screen controller that hands most work to a ShopBuilder and keeps an optional overlay and
 * the currency displays in step with the screen's activation. Initialize moves the overlay under
 * the main menu HUD and hides it. Activation shows the overlay and turns off currency auto-update,
 * and deactivation reverses both. Navigation checks and product, collection and expansion lookups
 * are forwarded to the builder unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

using RainierClientSDK;
using LANNOLIX.Coroutines;

public class HUBShopScreenController : HUBScreenCollectionController {
    [SerializeField]
    private CurrencyDisplay[] currencyDisplays = new CurrencyDisplay[0];

    [Header("References")]
    public ShopBuilder builder;
    [FormerlySerializedAs("uiOverlay")]
    public Transform    uiOverlayOptional;

    public override ScreenToReopen screenToReopen {
        get { return ScreenToReopen.Shop; }
    }

    public override void Initialize() {
        builder?.Initialize();
	
        if ( uiOverlayOptional != null ) {
            // worldPositionStays is false, so the overlay keeps its local layout under the HUD. It
            // stays hidden until the screen activates.
            uiOverlayOptional.transform.SetParent(RainierManager.instance._mainMenuController.overlays.HUDTransform, false);
            uiOverlayOptional.gameObject.SetActive(false);
        }

		base.Initialize();
    }

    public override void OnActivate( HUBGroupController prevGroup ) {
		base.OnActivate( prevGroup );

        if ( uiOverlayOptional != null ) {
            uiOverlayOptional.gameObject.SetActive(true);
        }

        foreach ( var currencyDisplay in currencyDisplays ) {
            // Auto-update stays off while the shop is open and is switched back on in
            // OnDeactivate.
            currencyDisplay.AllowAutoUpdate = false;
        }

        builder.OnActivate();
    }
    public override void OnDeactivate( HUBGroupController nextGroup ) {
        base.OnDeactivate( nextGroup );

        if ( uiOverlayOptional != null ) {
            uiOverlayOptional.gameObject.SetActive(false);
        }

        foreach ( var currencyDisplay in currencyDisplays ) {
            currencyDisplay.AllowAutoUpdate = true;
        }

        builder.OnDeactivate();
    }

    public override bool CanEnter() {
        return builder.CanEnter();
    }
    /// <summary>
    /// Sealed, so subclasses cannot change the exit rule. The builder decides and receives the
    /// navigation action to run.
    /// </summary>
    public sealed override bool CanExit( MainMenuNavigation navigation, System.Action navigationAction ) {
        return builder.CanExit( navigation, navigationAction );
    }

    public ShopProductController GetProduct( string id, ShopScreenButtonController.ShopScreenElement section ) {
        return builder.GetProduct( id, section );
    }
    public ShopProductCollection GetCollection( FTUEShopProduct.ProductType productType ) {
        return builder.GetCollection( productType );
    }

    public void ResizeCollectionHolder(FTUEShopProduct.ProductType productType) {
        builder.ResizeCollectionHolder( productType );
    }

    public UnityEngine.UI.Button GetExpansionDrawerButton() {
        return builder.GetExpansionDrawerButton();
    }

    public void UpdateCardCollection() {
        ShopPageExpansionsScreen pageExpansionsScreen = builder.GetExpansionScreen();
        if ( pageExpansionsScreen != null ) {
            // The refresh coroutine runs on the shared AnywhereCoroutine runner rather than on
            // this component. Nothing happens when the builder has no expansion screen.
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine( pageExpansionsScreen.RefreshExpansionData() );
        }
    }
}
