/*
 * Lays out tool cards attached to a parent card in one ordered list, placing each under the
 * parent's tool holder along a normalized span direction plus a fixed per-index offset. MoverStart
 * builds an attachment object, adds it with an index equal to the prior list size and animates it;
 * MoverEnd and RemoveItem remove it and re-index and re-animate the tools after it.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Card3DToolAttachmentController : Card3DAttachmentController
{
    /// <summary>
    /// List order is the display order; each tool's _localIndex is kept equal to its position here.
    /// </summary>
    public List<Card3DAttachmentObject> _toolList = new List<Card3DAttachmentObject>();
    
    [SerializeField] private Ease ease = Ease.Linear;

    [SerializeField] private float attachDuration = 0f;
    
    [SerializeField] private Vector3 multiToolFixedOffset = Vector3.zero;
    [SerializeField] private Vector3 multiToolSpanOffset = Vector3.left;

    public override void Initialize()
    {
        _maxNormalCount = 2;
    }

    public override void Reset()
    {
        base.Reset();
        _toolList.Clear();
    }
    
    protected override void MoverStart(CardPositioner positioner)
    {
        // Cards from a stack view or another tool attachment animate instantly; so does every card
        // when attachDuration is 0.
        float animTime = (positioner.LastMoverType == MoverType.StackCardView || positioner.LastMoverType == MoverType.AttachedCardTool) ? 0f : attachDuration;

        Card3DAttachmentObject newObject = new Card3DAttachmentObject(positioner.card, animTime);
        AddItem(newObject);

        newObject._scaleAmount = 5f;
        newObject._curveHeight = 3f;
        newObject._localCard.view.attachments.SetCurrentAttachmentParameters(newObject, Card3DAttachments.AttachmentType.Tool, (positioner.card.view.cardViewMode == CardViewMode.ICON), false);

        base.MoverStart(positioner);
        ApplyAnimation(newObject, this._currentParentCard.view.attachments._toolHolderTM, ease, (animTime == 0), -1);
    }

    public override void MoverEnd(CardPositioner positioner)
    {
        Card3DAttachmentObject toolAttachment = _toolList.Find(tool => tool._localCard == positioner.card);

        if (toolAttachment != null)
        {
            RemoveItem(toolAttachment);
        }
    }

    public override void RefreshAttachments(Card3DAttachmentObject attachmentObject = null, bool forceRefresh = false, bool instant = false) 
    {
        base.RefreshAttachments(attachmentObject, forceRefresh, instant);
        // Only a forced, instant refresh with no moving object re-indexes all tools and snaps them
        // with zero duration.
        if (attachmentObject == null & forceRefresh & instant)
        {
            for (int index = 0; index < _toolList.Count; index++)
            {
                _toolList[index]._localIndex = index;
                ApplyAnimation(_toolList[index], this._currentParentCard.view.attachments._toolHolderTM, ease, true, 0f);
            }
        }
    }

    public override void ConditionalRefreshAttachments(int index)
    {
        for (int i = index; i < _toolList.Count; i++)
        {
            _toolList[i]._localIndex = i;
            ApplyAnimation(_toolList[i], this._currentParentCard.view.attachments._toolHolderTM, ease);
        }
    }

    public override int GetAttachmentCount()
    {
        return _totalListCount;
    }

    public override void AddItem(Card3DAttachmentObject attachmentObject)
    {
        _toolList.Add(attachmentObject);
        base.AddItem(attachmentObject);
        attachmentObject._localIndex = GetOffset(attachmentObject);
    }

    public override void RemoveItem(Card3DAttachmentObject attachmentObject, bool bypassRefresh = false)
    {
        // The index is saved before cleanup so tools from that slot onward can be re-indexed; e.g.
        // removing index 0 of three moves the others to 0 and 1.
        int localIndex = attachmentObject._localIndex;
        attachmentObject.Cleanup();

        _toolList.Remove(attachmentObject);

        base.RemoveItem(attachmentObject, bypassRefresh);
        ConditionalRefreshAttachments(localIndex);
    }

    public override void RemoveAllItems()
    {
        // Backwards because RemoveItem deletes from _toolList; each removal also re-animates the
        // tools after it.
        for (int i = _toolList.Count - 1; i >= 0; i--)
        {
            Card3DAttachmentObject toolAttachment = _toolList[i];
            RemoveItem(toolAttachment, true);
        }
    }

    public override int GetOffset(Card3DAttachmentObject attachmentObject)
    {
        // Read after the add, so the new tool gets count minus one, clamped to 0..100.
        return Mathf.Clamp(_toolList.Count - 1, 0, 100);
    }

    public override Vector3 GetPositionFromOffset(Card3DAttachmentObject attachmentObject)
    {

        // The span direction is normalized in place so that only _toolExtentValue and the parent's
        // lossy scale set spacing.
        if (!Mathf.Approximately(multiToolSpanOffset.sqrMagnitude, 1f))
        {
            multiToolSpanOffset.Normalize();
        }

        // For index 2: distance 2 × _toolExtentValue × 2 × scale along the span, plus twice
        // multiToolFixedOffset.
        float variableSpanDistance = attachmentObject._localIndex * Card3DAttachments._toolExtentValue * 2f * (this._currentParentCard.view.GetLossyScale());
        Vector3 fixedDistance = attachmentObject._localIndex * multiToolFixedOffset;

        return variableSpanDistance * multiToolSpanOffset + fixedDistance;
    }
}
