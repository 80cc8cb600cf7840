/*
 * Gallery overlay for one expansion: ActivateExpansion remembers its set id and fills the
 * expansion header, and each category change queries the card database for that set and category
 * to repopulate the gallery.
 */
using CardDatabase.DataAccess;
using LANNOLIX.Rainier.Client.Overlay;
using LANNOLIX.Rainier.Client.Utility;
using UnityEngine;

 public class ExpansionGalleryOverlayController : BaseGalleryOverlayController
 {
     [SerializeField]
     private ExpansionSelection expansionSelection;
     /// <summary>
     /// Empty until an expansion is activated, which makes OnCategoryChanged skip populating.
     /// </summary>
     private string currentCardSetID = "";
     
     public void ActivateExpansion(ShopPageExpansionData expansionData)
     {
         currentCardSetID = expansionData.expansionId;
         expansionSelection.Initialize(0, expansionData);
         base.Activate();
     }

     protected override void OnCategoryChanged(CardCategory newCategory)
     {
         base.OnCategoryChanged(newCategory);

         if (string.IsNullOrEmpty(currentCardSetID))
         {
             return;
         }
         galleryView.Populate(QueryBuilder.GetQueryBySet(currentCardSetID, currentCategory));
     }
 }
