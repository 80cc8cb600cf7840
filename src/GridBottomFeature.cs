using UnityEngine;

/// <summary>
/// Grid collection in which the last product display goes to a separate bottom feature holder.
/// </summary>
public class GridBottomFeature : ShopProductCollection {
    [Header("GridBottomFeature")]
    public int 					bottomFeatureTemplateIndex;
	public ShopProductController bottomFeatureTemplate;
	public Transform			bottomFeatureHolder;

	private ShopProductController bottomProduct;

    /// <summary>
    /// Loads the item graphics andd associated data for each product display within the Product Collection.
    /// If the Product Collection has no product displays this game object will set itself to inactive.
    /// Products created by this method will be saved by the ShopProductCollection base class.
    /// </summary>
    public override void LoadProductGraphics() {
        if (data == null || data.productDisplays == null || data.productDisplays.Length == 0 ) {
            gameObject.SetActive(false);
            return;
        }

        SetComponents( true ); // To Inherit: Creates the templates and holders for products in this specific collection type

        bool collectionLoaded = false;

        for (int i = 0; i < data.productDisplays.Length; i++) {
            if ( IsValidProductDisplay( data.productDisplays[i] ) ) {
                // Only the display at the last index becomes the bottom product. If that display
                // is invalid, the bottom feature stays empty.
                if ( i == data.productDisplays.Length - 1) {
                    bottomProduct = CreateProduct( data.productDisplays[i], bottomFeatureTemplateIndex, bottomFeatureHolder );
                }
                else {
                    CreateProduct(data.productDisplays[i]);
                }
                collectionLoaded = true;
            }
        }

        // The collection stays hidden when no display was valid.
        gameObject.SetActive(collectionLoaded);
    }

	public override void ClearTestProducts () {
		base.ClearTestProducts();

		// Destroy bottomFeatureProduct
		if ( bottomProduct != null ) {
			bottomProduct.Destroy ();
			bottomProduct = null;
		}
	}
}
