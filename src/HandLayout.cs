/*
 * An abstract MonoBehaviour base for hand layouts. It arranges lists of HandCardSlot, tracks an
 * open flag through Init and Close, and fetches its HandLayoutController in Awake. Because
 * Obsolete is set with error true, any code that references the type fails to compile. The
 * attribute's message points to HandLayoutAsset instead.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using LANNOLIX.Configuration;
using UnityEngine;

[Obsolete("HandLayout has been deprecated since it's " +
	"been converted to a ScriptableObject--see HandLayoutAsset", true)]
[RequireComponent(typeof(HandLayoutController))]
public abstract class HandLayout : MonoBehaviour
{
    public string Label => label;
    [SerializeField] private string label = "";

    public HandLayoutController layoutController { get; private set; }

    [SerializeField] protected float slotScale;
    protected bool open;

    public abstract void Init(HandCardSlot slot);

    public abstract void UpdateLayout(List<HandCardSlot> slots);

    public virtual void Init(List<HandCardSlot> slots)
    {
        open = true;
    }

    public virtual void Close()
    {
        open = false;
    }
    public abstract void SetFilter(HandFanController.FilterType filterType);
    public abstract void ScrollTo(HandCardSlot slot, List<HandCardSlot> allSlots);
    protected virtual void Awake()
    {
        // RequireComponent ensures the controller exists on the same GameObject.
        this.layoutController = gameObject.GetComponent<HandLayoutController>();
    }
}
