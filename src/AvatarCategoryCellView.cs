/*
 * Lays out one category cell in the customization scroller: it shows the category's icon and a
 * selection marker. A click marks the bound CategoryData as selected and hands the cell back to
 * the owning scroller through the callback supplied in SetData. The scroller then clears the old
 * selection and redraws the visible cells through RefreshCellView.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AvatarCategoryCellView : EnhancedScrollerCellView
{
    #region Properties
    public CustomizationCategoryScroller.CategoryData storedData { get; private set; }
    #endregion

	#region Fields
	[SerializeField]
	private RawImage icon = null;
	[SerializeField]
	private Button button = null;
	[SerializeField]
	private GameObject selectedIndicator = null;
	[SerializeField]
	private AspectRatioFitter iconARFitter = null;

	private UnityAction<AvatarCategoryCellView> onTypeSelected = null;
	#endregion

	#region Methods
	public void SetData(CustomizationCategoryScroller.CategoryData categoryData,
							UnityAction<AvatarCategoryCellView> typeSelectCallback)
	{
		icon.texture = categoryData.icon;
		// Keeps the icon's own proportions, e.g. a 200×100 texture gives an aspect ratio of 2.
		iconARFitter.aspectRatio = (float)categoryData.icon.width / categoryData.icon.height;

		// CategoryData is a class, so this holds the scroller's list entry itself, and selection
		// changes made here show up there.
		storedData = categoryData;

		onTypeSelected = typeSelectCallback;

		selectedIndicator.gameObject.SetActive(categoryData.isSelected);
	}

	public void CategoryClicked()
	{
		// Clicking an already selected category does nothing and fires no callback.
		if (storedData.isSelected == false)
		{
			storedData.isSelected = true;

			onTypeSelected?.Invoke(this);
		}
	}

	public override void RefreshCellView()
	{
		selectedIndicator.gameObject.SetActive(storedData.isSelected);
	}
	#endregion
}
