/*
 * A queue step that changes the card's parent to a given transform, to null, or to the transform
 * of its data-providing mover. It completes at once, or one frame later when
 * waitFrameAfterReparenting is set.
 */
using UnityEngine;
using LANNOLIX.Coroutines;
using LANNOLIX.Commands;

[System.Serializable]
public class CardReparentAnimation : CardTransformAnimation
{
    [SerializeField] private Transform parent = null;
    [SerializeField] private bool reparentToCurrentMover = false;
    /// <summary>
    /// When true, Complete is deferred by one frame through the AnywhereCoroutine helper instead of
    /// being called directly.
    /// </summary>
    public bool waitFrameAfterReparenting = false;
    [SerializeField] private bool worldPositionStays = true;

    public CardReparentAnimation()
    {
        this.parent = null;
        this.worldPositionStays = true;
    }

    public CardReparentAnimation(CardReparentAnimation copy) : base(copy)
    {
        this.parent = copy.parent;
        this.worldPositionStays = copy.worldPositionStays;
        this.reparentToCurrentMover = copy.reparentToCurrentMover;
        this.waitFrameAfterReparenting = copy.waitFrameAfterReparenting;
    }

    public CardReparentAnimation(Transform parent, bool worldPositionStays = true)
    {
        this.parent = parent;
        this.worldPositionStays = worldPositionStays;
    }

    /// <summary>
    /// This overload takes a bool rather than a transform, and it parents to the current mover
    /// instead.
    /// </summary>
    public CardReparentAnimation(bool worldPositionStays)
    {
        this.reparentToCurrentMover = true;
        this.worldPositionStays = worldPositionStays;
    }

    public override void Play(CardPositioner positioner)
    {
        base.Play(positioner);
        if (reparentToCurrentMover)
        {
            positioner.SetParent(dataProvidingMover.transform, worldPositionStays);
        }
        else
        {
            positioner.SetParent(this.parent, worldPositionStays);
        }

        if (!waitFrameAfterReparenting)
        {
            Complete();
            return;
        }

        AnywhereCoroutine.Instance.YieldForFrame(true).ThenExecute(Command.Obtain(this, (t) => { t.Complete(); }));
    }

    /// <summary>
    /// The cast selects the Transform constructor; a bare null would match both the Transform
    /// constructor and the copy constructor.
    /// </summary>
    public static CardReparentAnimation ToNull()
    {
        return new CardReparentAnimation((Transform)null);
    }
}
