/*
 * Feeds a list of customization categories to an EnhancedScroller as its delegate. It supplies the
 * count, size and recycled cell view for each entry. It also tracks one selected category. A cell
 * click reports back to CategorySelected, which passes the category type to the profile
 * controller. It then clears the old selection and redraws the visible cells.
 */
using EnhancedUI.EnhancedScroller;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CustomizationCategoryScroller : MonoBehaviour, IEnhancedScrollerDelegate
{
    #region Nested structure
    [Serializable]
    public class CategoryData
    {
        public string Name;
        public Texture icon;
        public bool isSelected;
		public SharedSDKUtils.AvatarCustomizationType type = SharedSDKUtils.AvatarCustomizationType.Avatar_Empty;
        /// <summary>
        /// Height or width of this entry's cell in the scroller, in scroller units.
        /// </summary>
        public float cellSize = 300f;
    }
    #endregion

	#region Fields
	[SerializeField]
	private HUBProfileController profileController = null;
	[SerializeField]
	private List<CategoryData> categoryData = null;
	[SerializeField]
	private AvatarCategoryCellView cellViewPrefab = null;

	private EnhancedScroller myScroller = null;

	private CategoryData currSelectedData = null;
	#endregion

	#region Methods
	public void InitializeScroller()
	{
		// The scroller on the same object is fetched and given this delegate once; every call
		// clears and reloads the cells.
		if (!myScroller)
		{
			myScroller = GetComponent<EnhancedScroller>();
			myScroller.Delegate = this;
		}
		myScroller.ClearAll();
		myScroller.ReloadData();
	}

	public int GetNumberOfCells(EnhancedScroller scroller)
	{
		return categoryData.Count;
	}

	public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
	{
		return categoryData[dataIndex].cellSize;
	}

    public void DeSelectAllItems()
    {
        for (int i = 0; i < categoryData.Count; i++)
        {
            categoryData[i].isSelected = false;
        }

        // Only cells on screen are redrawn; recycled cells pick up the flags when SetData binds
        // them.
        myScroller.RefreshActiveCellViews();
    }

	public void CategorySelected(AvatarCategoryCellView category)
	{
        if (profileController._purchaseConfirmIsOpen)
        {
            // The cell marked itself selected before calling here, so this undoes that while the
            // purchase confirmation is open.
            category.storedData.isSelected = false;
            return;
        }

		// The category type's integer value is used both to choose the category and to set the
		// controller's state.
		profileController.SelectCategory((int)category.storedData.type);
		profileController.SetState((int)category.storedData.type);

		// The new data is already flagged by the cell, so only the previous selection needs
		// clearing.
		if (category.storedData.isSelected && currSelectedData != null)
		{
			currSelectedData.isSelected = false;
		}

		currSelectedData = category.storedData;

		myScroller.RefreshActiveCellViews();
	}

	public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		// Takes a recycled instance of the prefab and binds it to this entry with CategorySelected
		// as its click callback.
		AvatarCategoryCellView cell = (AvatarCategoryCellView)scroller.GetCellView(cellViewPrefab);
		if (cell)
		{
			cell.SetData(categoryData[dataIndex], CategorySelected);
		}
		return cell;
	}

	public void ResetListPosition()
	{
		myScroller.ScrollPosition = 0f;
	}
	#endregion
}
