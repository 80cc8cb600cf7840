/*
 * Gallery overlay for a single deck. ActivateDeck stores the DeckRecipe and titles the screen,
 * category changes repopulate the gallery from that deck, and the export button copies the deck's
 * text form to the clipboard while a short overlay is shown.
 */
using System.Collections;
using CardDatabase.DataAccess;
using SharedLogicUtils.source.DataTypes;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine;

public class DeckGalleryOverlayController : BaseGalleryOverlayController
{
    [Header("Deck Gallery References")]

    [SerializeField]
    private LocText deckHeader;
    [SerializeField]
    private CanvasGroup exportOverlay;
	[SerializeField]
	private float overlayDuration = 1f;
    private DeckRecipe deckData;
    private Coroutine exportDeckCo;

    public void ActivateDeck(DeckRecipe deckData)
    {
        this.deckData = deckData;
        deckHeader.SetTextByID(deckData.id);

        // Hidden on each activation; only the export coroutine shows it.
        exportOverlay.gameObject.SetActive(false);

        base.Activate();
    }


    public void OnDeckExportClicked()
    {
        if (deckData.cards == null)
        {
            Debug.LogError("Can't do deck export; local DeckRecipe is missing.");
            return;
        }

        // exportDeckCo stays set while an export runs, so repeated clicks start only one export.
        if (exportOverlay && exportDeckCo == null)
        {
            exportDeckCo = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(ExportDeckToClipboard(deckData));
        }
    }

    private IEnumerator ExportDeckToClipboard(DeckRecipe currentDeck)
    {
        exportOverlay.gameObject.SetActive(true);

        // Waits for the import data that the converter needs before converting.
        yield return DeckImportDataManager.instance.RequestDeckImportData();

        string data = null;
        // On failure the error is logged and the overlay hidden, but the coroutine carries on:
        // data stays null so nothing is copied, and it still waits overlayDuration before hiding
        // the overlay again.
        try
        {
            data = DeckImportDataManager.instance.DeckImportInfo.ExportDeckToText(currentDeck);
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
            exportOverlay.gameObject.SetActive(false);
            exportDeckCo = null;
        }

        if (!data.IsNullOrEmpty())
        {
            LannoLixExtensions.CopyToClipboard(data);
        }

        yield return new WaitForSeconds(overlayDuration);

        exportOverlay.gameObject.SetActive(false);
        exportDeckCo = null;
    }

    protected override void OnCategoryChanged(CardCategory newCategory)
    {
        base.OnCategoryChanged(newCategory);
        // Nothing is populated for a deck with no cards.
        if (deckData.cards == null || deckData.cards.Count == 0)
        {
            return;
        }
        galleryView.PopulateFromDeck(deckData, currentCategory);
    }
}
