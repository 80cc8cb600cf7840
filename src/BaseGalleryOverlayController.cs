using UnityEngine;
using LANNOLIX.Collections.Sorting;

/// <summary>
/// Base for card galleries filtered by category; subclasses extend OnCategoryChanged to refresh the
/// view.
/// </summary>
public abstract class BaseGalleryOverlayController : OverlayScreenGroup
{
    [SerializeField]
    protected ExpansionGalleryView galleryView;
    [SerializeField]
    private BasicCategorySelector categorySelector;

    protected CardCategory currentCategory = CardCategory.All;

    public override void OnActivate()
    {
        base.OnActivate();

        // begin on a reset state
        categorySelector.ResetToDefault(true);

        // show the cards for the initial category
        OnCategoryChanged(categorySelector.CurrentVal);

        var cardOverlay = ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.bigCardOverlay;

        // let the big card controller know where to find adjacent cards
        cardOverlay.SetAdjacentProvider(galleryView);
    }

    private void OnEnable()
    {
        // The callback is tied to enable and disable so a hidden gallery gets no category events.
        categorySelector.AddCategoryChangedCallback(OnCategoryChanged);
    }

    private void OnDisable()
    {
        categorySelector.RemoveCategoryChangedCallback(OnCategoryChanged);
    }

    protected virtual void OnCategoryChanged(CardCategory newCategory)
    {
        currentCategory = newCategory;
    }
}
