using RainierClientSDK.source.MapTiles;
using LANNOLIX.Coroutines;
using TMPro;
using LANNOLIX.Commands;
using LANNOLIX.Commands.Sequence;
using LANNOLIX.Localization;
using UnityEngine;

namespace LANNOLIX.UI.Screens.ShopScreen
{
    public class ShopPageOverlay : OverlayScreenGroup
    {
        [SerializeField]
        private ShopPageSubScreen shopPage;
        [SerializeField]
        private HUBShopScreenController controller;
        [SerializeField,Tooltip("This is the Parent LetterboxObject")]
        private RectTransform screenResizeReference;
        [SerializeField,Tooltip("The parent transform for the shop page")]
        private Transform pageParent;
        [SerializeField,Tooltip("The text box to display the currency needed text to the user")]
        private TMP_Text currencyNeededText;
        
        private ShopPageSubScreen screen = null;
   

        /// <summary>
        /// Gets or creates the currency shop page, to be re-initialized with the new details of the requested currency.
        /// FlyUps will be able to re-use this screen to show different currency offers based on what the user needs. 
        /// </summary>
        /// <param name="coinsNeeded">The amount of coins to display</param>
        /// <param name="crystalsNeeded">The amount of crystals needed right now</param>
        public void Open(int coinsNeeded = 0, int crystalsNeeded = 0)
        {
            // Builds the message from whichever amounts are positive, e.g. 50 coins and 3 crystals
            // gives "You need 50 more coins and 3 more crystals.". Zero or negative amounts are
            // left out.
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            text.Append("You need");
            if (coinsNeeded > 0)
            {
                text.Append($" {coinsNeeded} more coins");
            }

            if (coinsNeeded > 0 && crystalsNeeded > 0)
            {
                text.Append(" and");
            }
            if (crystalsNeeded > 0)
            {
                text.Append($" {crystalsNeeded} more crystals");
            }
            text.Append(".");

            // When neither amount is positive the partial "You need." is discarded and the text is
            // cleared.
            currencyNeededText.text = (crystalsNeeded + coinsNeeded) > 0
                ? text.ToString()
                : "";

            ShopPageCurrencyData currencyPageData =
                ConfigManager.GetDataFromCachedConfig<ShopPageCurrencyData>(ConfigManager.ConfigDocumentType
                    .shop_layout_pages,
                    "Currency");

            // The page is instantiated only on the first open and reused afterwards. Initialize
            // runs on every open so the offers reflect the current config.
            if (screen == null)
            {
                //this is the first time you've open the page, let's initialize the info it'll need first
                screen = Instantiate(shopPage, pageParent);
                screen.transform.localPosition = new Vector3(0, 0, 0);
                screen.Initialize(controller, currencyPageData);
            }
            screen.Initialize(controller, currencyPageData);
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(screen.LoadContent());
        }


        public void Close()
        {
            ManagerSingleton<OverlayManager>.instance.CloseOverlay();
        }
    }
}
