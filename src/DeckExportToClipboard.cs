/*
 * Copies a deck's text export to the clipboard on a coroutine, then shows a success popup for one
 * second. The stored coroutine handle works as a busy flag: a new request is ignored until the
 * handle is cleared, either at the end of the run or when the export throws.
 */
using SharedSDKUtils;
using System.Collections;
using LANNOLIX.Coroutines;
using UnityEngine;

public class DeckExportToClipboard : MonoBehaviour
{
    private Coroutine exportDeckCo;

    public void BeginExportDeckToClipboard(DeckInfo currentDeck)
    {
        if (exportDeckCo == null)
        {
            exportDeckCo = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(ExportDeckToClipboard(currentDeck));
        }
    }

    private IEnumerator ExportDeckToClipboard(DeckInfo currentDeck)
    {
        // The import data is loaded first because ExportDeckToText is read from DeckImportInfo on
        // the same manager.
        yield return DeckImportDataManager.instance.RequestDeckImportData();
        try
        {
            LannoLixExtensions.CopyToClipboard(DeckImportDataManager.instance.DeckImportInfo.ExportDeckToText(currentDeck));
        }
        catch
        {
            // Cleared before rethrowing so that a failed export does not block every later export.
            exportDeckCo = null;
            throw;
        }
        var infoOverlay = OverlayManager.instance.pendingPopupOverlay;
        OverlayManager.instance.OpenOverlay(infoOverlay);
        infoOverlay.SetDisplayText("ui_deck_export_success");
        yield return new WaitForSeconds(1.0f);
        OverlayManager.instance.CloseOverlay(infoOverlay);
        exportDeckCo = null;
    }
}
