/*
 * A scroller cell that shows a row of card stubs, one per entry in ScrollerData.cardStackData, and
 * opens an overlay when a stub is clicked. Awake gives each stub a right-click trigger, while
 * SetData wires left clicks through pooled commands plus drag support, and then a coroutine hides
 * the stubs left without data at the end of the frame. Click commands live in clickCommands and
 * are recycled on each SetData and on destroy. Subclasses override ClickBehavior to change what a
 * click opens.
 */
using EnhancedUI.EnhancedScroller;
using PathologicalGames;
using SharedSDKUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

/// <summary>
/// Creates the collection container and allows for swapping datasource and settings for customizing card previews.
/// </summary>
public class CardThumbnailCellView : EnhancedScrollerCellView
{
    public List<CardStubParts> images = new List<CardStubParts>();
    public List<Button> buttons = new List<Button>();

    /// <summary>
    /// Static so every cell reuses the same yield instruction.
    /// </summary>
    private static WaitForEndOfFrame wfeof = new WaitForEndOfFrame();
    private List<ICommand> clickCommands = new List<ICommand>();
    public HorizontalOrVerticalLayoutGroup layoutGroup;

    private List<Texture> cachedImages;
    /// <summary>
    /// Kept so right clicks and the end-of-frame pass can map a stub index back to its card stack.
    /// </summary>
    private ScrollerData scrollerData;

    protected void Awake()
    {
        foreach (var comp in images) {
            // The trigger's index is filled in by SetData; OnRightClick uses it to look up the
            // stack.
            var trigger = comp.gameObject.AddComponent<CustomClickTrigger>();
            trigger.inputType = PointerEventData.InputButton.Right;
            trigger.OnClick.AddListener(OnRightClick);
        }
    }

    void OnDestroy()
    {
        ClearClickCommands();
    }

    void ClearClickCommands()
    {
        foreach (ICommand command in clickCommands) command.Recycle();
        clickCommands.Clear();
    }

    /// <summary>
    /// Set up cell.
    /// </summary>
    public void SetData(ScrollerData data, Transform dragParent,
    CardDropTarget cardDropTarget, HUBEditDeckController deckController,
     CardStubParts.QuantityDisplayMode countMode = CardStubParts.QuantityDisplayMode.DECK_COLLECTION)
    {
        scrollerData = data;

        // Cells are reused for different rows, so listeners and commands from the previous data
        // are dropped before new ones are attached.
        foreach (var btn in buttons) btn.onClick.RemoveAllListeners();
        foreach (var btn in buttons) btn.gameObject.RefreshAttachedListeners();
        ClearClickCommands();

        for (int idx = 0; idx < images.Count; ++idx)
        {
            if (!images[idx]) continue;
            // Every stub is activated, even those past the data count, so the layout pass sees
            // them; DisableLayoutAfterAFrame hides the extras.
            images[idx].gameObject.SetActive(true);
            // With 3 stubs and 2 stacks, stub 2 gets no click, drag or index here and is hidden at
            // the end of the frame.
            if (idx >= data.cardStackData.Count) continue;
            var cardStack = data.cardStackData[idx];
            var clickCommand = Command.Obtain<ArchetypeDBCards>(cardStack, ClickBehavior);
            // The cell keeps ownership of the command and recycles it itself in
            // ClearClickCommands.
            clickCommand.AutoRecycle = false;
            clickCommands.Add(clickCommand);
            images[idx].SetupStub(cardStack, clickCommand.Execute, countMode);

            images[idx].SetupDrag(true, cardStack, dragParent,
              cardDropTarget, CardEditorDrag.CardDropAction.Add, deckController);

            images[idx].gameObject.GetComponent<CustomClickTrigger>().index = idx;
        }

        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(DisableLayoutAfterAFrame());
    }

    IEnumerator DisableLayoutAfterAFrame()
    {
        // Wait until the frame ends to disable layout group to avoid generating shader warning.
        // Need to disable, this way we don't see the item when textures are being updated.

        yield return wfeof;

        if (layoutGroup) layoutGroup.enabled = false;
        for (int idx = 0; idx < images.Count; ++idx)
        {
            if (!images[idx]) continue;
            // Only stubs with a matching stack stay visible, e.g. 2 stacks leave stubs 0 and 1
            // shown.
            images[idx].gameObject.SetActive(idx < scrollerData.cardStackData.Count);
        }
    }

    protected virtual void ClickBehavior(ArchetypeDBCards clickedStack)
    {
        // Does nothing when the add-card overlay is unassigned or while the deck editor is
        // dragging.
        if (!ManagerSingleton<OverlayManager>.instance.addCardOverlay) return;
        if (HUBEditDeckController.IsEditorDragging) return;
        ManagerSingleton<OverlayManager>.instance.addCardOverlay.Setup(clickedStack, AddCardOverlayManager.CardLocation.COLLECTION);
    }

    public void OnRightClick(CustomClickTrigger clickedTarget)
    {
        // Ignores triggers whose index is outside the current data, such as stubs hidden for a
        // short row.
        if (clickedTarget.index < 0 || (clickedTarget.index >= scrollerData.cardStackData.Count)) return;
        ClickBehavior(scrollerData.cardStackData[clickedTarget.index]);
    }

    public override void RefreshCellView()
    {
        // Refreshes counts on every stub, including hidden ones.
        foreach (var image in images) image.RefreshCardCount();
    }
}
