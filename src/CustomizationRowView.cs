/*
 * Shows one row of a scrolling customization grid. Each row holds a fixed set of item slots,
 * created once from a shared prefab. The scroller fills the slots with offerings or hides the
 * unused ones. Selection highlights are recomputed against the controller whenever the cell is
 * refreshed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using RainierClientSDK.Inventory;

public class CustomizationRowView : EnhancedScrollerCellView
{
   [SerializeField] private GridLayoutGroup gridLayoutGroup;

   public float RowHeight => gridLayoutGroup.cellSize.y;

   private List<CustomizationItem> items = new List<CustomizationItem>();

   private bool initialized = false;

   private HUBDeckCustomizationController controller;

   /// <summary>
   /// Counts the cells that fit in the row, where the last cell needs no trailing spacing. Example
   /// with cellSize.x 100 and spacing.x 10: a width of 655 gives 5 full steps of 110 plus a
   /// remainder of 105, and 105 &gt; 100 adds one, for 6. A width of 650 leaves exactly 100, which
   /// is not greater, so it returns 5.
   /// </summary>
   public int CalculateNumItems(float rowWidth)
   {
      var itemWidth = gridLayoutGroup.cellSize.x + gridLayoutGroup.spacing.x;
      var numItems = (int)(rowWidth / itemWidth);
      var remainder = rowWidth % itemWidth;
      return numItems + (remainder > gridLayoutGroup.cellSize.x ? 1 : 0);
   }

   public void Initialize(HUBDeckCustomizationController controller, int numItems)
   {
      // Runs only once per row view, so a recycled cell keeps the slots it already has and ignores
      // any new numItems.
      if (initialized) return;
      this.controller = controller;
      initialized = true;

      if (ManagerSingleton<ResourceManager>.instance._itemCustomizationPrefab)
      {
         for (var i = 0; i < numItems; i++)
         {
            // Slots are parented under this cell's transform. A null prefab leaves the row with no
            // slots.
            var item = Instantiate(ManagerSingleton<ResourceManager>.instance._itemCustomizationPrefab, transform);
            if (item)
            {
               item.Initialize(controller);
               items.Add(item);
            }
         }
      }
   }

   /// <summary>
   /// rowIndex is the slot within this row, while offeringIndex is the value compared with
   /// controller.SelectedItem. Indices out of range are ignored.
   /// </summary>
   public void SetOfferingForIndex(int rowIndex, int offeringIndex, string shopOfferingId)
   {
      if (rowIndex < items.Count && items[rowIndex] != null)
      {
         items[rowIndex].Setup(shopOfferingId, offeringIndex);
         items[rowIndex].SetOwned(InventoryService.GetDeckCustomizationCount(shopOfferingId) > 0);
         items[rowIndex].SetSelection(controller.SelectedItem == offeringIndex);

         // Undoes HideIndex, so a slot reused after being hidden becomes visible and clickable
         // again.
         if (!items[rowIndex].CanvasGroup.interactable)
         {
            items[rowIndex].CanvasGroup.alpha = 1;
            items[rowIndex].CanvasGroup.interactable = true;
         }
      }
   }

   public void HideIndex(int rowIndex)
   {
      if (rowIndex < items.Count && items[rowIndex] != null)
      {
         items[rowIndex].CanvasGroup.alpha = 0;
         items[rowIndex].CanvasGroup.interactable = false;
      }
   }

   public override void RefreshCellView()
   {
      base.RefreshCellView();

      for (var i = 0; i < items.Count; i++)
      {
         if (items[i] != null)
         {
            items[i].SetSelection(controller.SelectedItem == items[i].Index);
         }
      }
   }
}
