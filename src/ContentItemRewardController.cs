/*
 * Drives one granted reward on screen through a small state machine. Init stores the item, the
 * render rig and the completion callback, starts a 7-second fallback timer, and wires
 * ContentItemSequenceAnimation so that the end of its intro calls OnAnimateInComplete and the end
 * of its outro calls Complete. Loading finishes through OnLoadComplete or the timer, and either
 * one starts AnimateIn. A click moves the state from IDLE or ANIMATE_IN to ANIMATE_OUT, and a
 * click during ANIMATE_OUT jumps straight to Complete. Subclasses override Init and
 * OnLoadComplete3D to start their own graphic loads and report back through OnLoadComplete.
 */
using System;
using DG.Tweening;
using LANNOLIX.Extensions;
using UnityEngine;

[RequireComponent(typeof(RectTransform), typeof(ContentItemSequenceAnimation))]
public class ContentItemRewardController : MonoBehaviour
{
    public enum STATE
    {
        NONE,
        ANIMATE_IN,
        IDLE,
        ANIMATE_OUT
    }

    [Header("References")]
    public ContentItem3DAsset assetTemplate;

    public Transform _attachmentTransform { get; private set; }
    /// <summary>
    /// True only while the override flag allows it and the reward is IDLE or still animating in, so
    /// a click can cut the intro short but nothing reacts before AnimateIn or after the outro
    /// starts.
    /// </summary>
    public bool canInteract
    {
        get
        {
            return canInteractOverride && (currentState == STATE.IDLE
                || currentState == STATE.ANIMATE_IN);
        }
    }
    public bool animating
    {
        get
        {
            return currentState == STATE.ANIMATE_OUT || currentState == STATE.ANIMATE_IN;
        }
    }
    public STATE currentState { get; private set; }

    private RectTransform rectTransform;
    private bool canInteractOverride = true;

    private Action OnComplete;
    protected GrantedItem itemData;
    protected ContentItemRewardUI ui;
    protected ContentItemSequenceAnimation sequenceAnim;
    protected ContentItemRenderRig renderRig;
    protected Transform _vfxStationaryTransform;

    /// <summary>
    /// Caches the drag component's target graphic the first time it is found; when no
    /// ContentItemRewardDragInteraction is on this object it returns null and looks again on the
    /// next call.
    /// </summary>
    public Transform GetAttachmentTransform()
    {
        if (!_attachmentTransform)
        {
            var dragInteraction = GetComponent<ContentItemRewardDragInteraction>();
            if (dragInteraction)
            {
                _attachmentTransform = dragInteraction.targetGraphicTransform;
            }
        }
        return _attachmentTransform;
    }

    public virtual void Init(GrantedItem contentItem, ContentItemRenderRig renderRig, Action OnRewardComplete, Transform vfxStationaryHolder)
    {
        _vfxStationaryTransform = vfxStationaryHolder;
        this.itemData = contentItem;
        this.renderRig = renderRig;
        this.OnComplete = OnRewardComplete;
        // If no load result arrives within 7 seconds, OnLoadTimeout starts the intro anyway;
        // OnLoadComplete cancels this timer by the same method name.
        Invoke("OnLoadTimeout", 7.0f);
        sequenceAnim = gameObject.GetComponent<ContentItemSequenceAnimation>();
        sequenceAnim.Init(OnAnimateInComplete, Complete);

        ui = gameObject.GetComponentInChildren<ContentItemRewardUI>();

        if (assetTemplate != null)
        {
            _CoreUtils.ParentAndClear(GetAttachmentTransform(), renderRig.transform);
            renderRig.Load(contentItem, assetTemplate, OnLoadComplete3D);
        }
    }

    private void OnLoadTimeout()
    {
        if (assetTemplate != null)
        {
            OnLoadComplete3D(false, renderRig.currentAsset);
        }
        AnimateIn();
    }

    protected virtual void OnLoadComplete3D(bool successful, ContentItem3DAsset spawnedAsset)
    {
        OnLoadComplete(successful);
    }

    /// <summary>
    /// The flag is not read: success and failure both stop the timeout and begin the intro.
    /// </summary>
    protected void OnLoadComplete(bool successful)
    {
        CancelInvoke("OnLoadTimeout");
        AnimateIn();
    }

    public virtual void OnClick()
    {
        // A second click while the outro plays skips the rest of it and finishes at once.
        if (currentState == STATE.ANIMATE_OUT)
        {
            Complete();
        }
        else
        {
            if (canInteract)
            {
                AnimateOut();
            }
        }
    }

    public virtual void AnimateIn()
    {
        if(ui != null){
            ui.Init(itemData);
        }

        currentState = STATE.ANIMATE_IN;
        sequenceAnim.AnimateIn();
    }

    public virtual void AnimateOut()
    {
        currentState = STATE.ANIMATE_OUT;
        sequenceAnim.AnimateOut();
    }

    public void OnAnimateInComplete()
    {
        currentState = STATE.IDLE;
        if (renderRig.currentAsset)
        {
            renderRig.currentAsset.InitializeHolders(_vfxStationaryTransform);
            renderRig.currentAsset.OnAnimateIn();
        }
    }

    /// <summary>
    /// Reached from the outro's end or from an early click; the state returns to NONE before the
    /// owner's callback runs.
    /// </summary>
    protected virtual void Complete()
    {
        if (renderRig.currentAsset)
        {
            renderRig.currentAsset.OnRemove();
        }

        rectTransform.DOKill();
        currentState = STATE.NONE;
        OnComplete?.Invoke();
    }

    public void ChangeInteractionState(bool state)
    {
        canInteractOverride = state;
    }
}
