/*
 * Owns a card's transform and manages two things that act on it: a stack of movers, whose top is
 * the current mover, and a FIFO queue of transform animations played one at a time. SetMover
 * pushes movers, GoToPreviousMover pops them and ClearHistory ends them. Each change calls
 * MoverEnd on the outgoing mover and BeginMovingCard on the incoming one, and records the outgoing
 * mover as LastMover. Animations are queued with an optional data-providing mover; the head plays
 * when none is current, and the queue advances when the current animation raises OnComplete.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class CardPositioner : MonoBehaviour
{
    [SerializeField] private Card3D _card;
    public Card3D card { get { return _card; } }

    private CardMover lastMover;
    /// <summary>
    /// Type of the last non-Bypass mover recorded by SetLastMover, or Default once the last mover
    /// is cleared.
    /// </summary>
    private MoverType lastMoverType;

    // The current transform animation
    private CardTransformAnimation currentAnim;

    // List of queued animations to run
    private Queue<CardTransformAnimation> anims = new Queue<CardTransformAnimation>();
    
    // Mover-start event stack
    private Stack<CardMover> moverHistory = new Stack<CardMover>();

    /// <summary>
    /// Set by callers; ReleasePositioner resets CardOrder to 0 but leaves OverriddenOrder as it is.
    /// </summary>
    public int CardOrder { get; private set; }
    public int OverriddenOrder { get; private set; }

    public void SetCardOrder(int order)
    {
        CardOrder = order;
    }

    public void SetCardOrderOverride(int orderOverride)
    {
        OverriddenOrder = orderOverride;
    }
    
    public CardMover LastMover { get { return lastMover; } }

    public MoverType LastMoverType
    {
        get { return lastMoverType; }
    }

    // Note that this refers to the transform data structure, not current anim or current anim list
    public CardMover CurrentMover
    {
        get
        {
            if (moverHistory.Count == 0)
                return null;

            return moverHistory.Peek();
        }
    }

    /// <summary>
    /// True only while an animation is playing; queued animations alone do not count.
    /// </summary>
    public bool isAnimating
    {
        get { return currentAnim != null; }
    }
    
    public System.Type CurrAnimType
    {
        get { return currentAnim?.GetType(); }
    }

    #region Simple Transform Edits

    /// <summary>
    /// Stops the playing animation, cancels the queued ones, ends the top mover and empties the
    /// stack; ClearHistory records the old top as LastMover, which is then cleared unless
    /// clearLastMover is false.
    /// </summary>
    public void ReleasePositioner(bool clearLastMover = true)
    {
        StopAllAnimations();
        ClearHistory();
        if (clearLastMover)
            ClearLastMover();

        CardOrder = 0;
    }

    /// <summary>
    /// Keeps the world pose by default, so local values change to match the new parent.
    /// </summary>
    public void SetParent(Transform newParent, bool worldPositionStays = true)
    {
        transform.SetParent(newParent, worldPositionStays);
    }

    public void SetLocalTransform(Vector3 newPosition, Quaternion newRotation, Vector3 newScale)
    {
        transform.localPosition = newPosition;
        transform.localRotation = newRotation;
        transform.localScale = newScale;
    }

    public void SetLocalPosition(Vector3 newPosition)
    {
        transform.localPosition = newPosition;
    }

    public void SetLocalRotation(Quaternion newRotation)
    {
        transform.localRotation = newRotation;
    }

    public void SetLocalScale(Vector3 newScale)
    {
        transform.localScale = newScale;
    }

    public void SetWorldTransform(Vector3 newPosition, Quaternion newRotation)
    {
        transform.position = newPosition;
        transform.rotation = newRotation;
    }

    public void SetWorldPosition(Vector3 newPosition)
    {
        transform.position = newPosition;
    }

    public void SetWorldRotation(Quaternion newRotation)
    {
        transform.rotation = newRotation;
    }

    /// <summary>
    /// Assigning parent goes through SetParent and so keeps the world pose.
    /// </summary>
    public Transform parent
    {
        get { return transform.parent; }
        set { SetParent(value); }
    }

    public Vector3 localPosition
    {
        get { return transform.localPosition; }
        set { transform.localPosition = value; }
    }

    public Vector3 localScale
    {
        get { return transform.localScale; }
        set { transform.localScale = value; }
    }

    public Quaternion localRotation
    {
        get { return transform.localRotation; }
        set { transform.localRotation = value; }
    }

    public Vector3 worldPosition
    {
        get { return transform.position; }
        set { transform.position = value; }
    }

    public Quaternion worldRotation
    {
        get { return transform.rotation; }
        set { transform.rotation = value; }
    }

    public Vector3 lossyScale
    {
        get { return transform.lossyScale; }
    }

    #endregion

    #region Mover Management

    /// <summary>
    /// Setting the current top again does nothing. Otherwise the old top is recorded as LastMover
    /// and ended, but it stays below the new one so GoToPreviousMover can return to it.
    /// </summary>
    public void SetMover(CardMover mover)
    {
        if (moverHistory.Count > 0)
        {
            if (mover == moverHistory.Peek())
                return;
                
            SetLastMover(moverHistory.Peek());
            moverHistory.Peek().MoverEnd(this);
        }

        // Pushed before BeginMovingCard, so CurrentMover already returns the new mover inside that
        // call.
        moverHistory.Push(mover);
        mover.BeginMovingCard(this);
    }
    
    public void SetCardLayer(int layer)
    {
        gameObject.SetLayerRecursively(layer);
    }

    public void ForceOverrideLastMoverType(MoverType forcedSourceMover)
    {
        lastMoverType = forcedSourceMover;
    }

    /// <summary>
    /// Never pops the last mover, so with one or zero entries nothing happens. Example: with stack
    /// [A, B] and B on top, B is ended, A becomes current and A.BeginMovingCard runs; with
    /// isInstant, A also snaps the card into place.
    /// </summary>
    public void GoToPreviousMover(bool isInstant = false)
    {
        if (moverHistory.Count > 1)
        {
            SetLastMover(moverHistory.Peek());
            moverHistory.Pop().MoverEnd(this);
            moverHistory.Peek().BeginMovingCard(this);
            if (isInstant)
            {
                moverHistory.Peek().ForceMovedCardIntoPosition(this);
            }
        }
    }

    /// <summary>
    /// Ends only the top mover; movers below it were already ended when SetMover covered them.
    /// </summary>
    public void ClearHistory()
    {
        if (moverHistory.Count > 0)
        {
            SetLastMover(moverHistory.Peek());
            moverHistory.Peek().MoverEnd(this);
        }
        
        moverHistory.Clear();
    }

    private void SetLastMover(CardMover mover)
    {
        // LastMover always takes the outgoing instance, even a Bypass one, while LastMoverType may
        // keep an older type.
        lastMover = mover;
        /**
         * Bypass movers are just implementations of CardMover that are used as a special way to continue along in the mover
         * stack, generally with more precision then other movers or with additional FX attached. We want LastMoverType to
         * persist through these, else some operations based on LastMoverType may be completed incorrectly.
         */
        if (mover != null && mover.Type != MoverType.Bypass)
            lastMoverType = mover.Type;

        // Clearing Last Mover Case
        if (mover == null)
            lastMoverType = MoverType.Default;
    }

    public void ClearLastMover()
    {
        SetLastMover(null);
    }

    #endregion

    #region Animation

    /// <summary>
    /// Queue the next animation to run if other animations are already running.
    /// </summary>
    public void QueueAnimation(CardTransformAnimation nextAnim, CardMover providedMover = null)
    {
        // The mover is attached before queuing; if nothing is playing, the new animation starts
        // inside this call.
        nextAnim.AssignDataProvidingMover(providedMover);
        anims.Enqueue(nextAnim);
        RunNextAnimation();
    }

    public void QueueSequence(CardAnimSequence sequence, CardMover providedMover)
    {
        // Every step of the sequence shares one data-providing mover, and playback starts only
        // after all steps are queued.
        foreach (CardTransformAnimation anim in sequence.GetSequence())
        {
            anim.AssignDataProvidingMover(providedMover);
            anims.Enqueue(anim);
        }
        RunNextAnimation();
    }

    /// <summary>
    /// Returns the queue itself, so later changes to it show through.
    /// </summary>
    public IEnumerable<CardTransformAnimation> GetQueueEnum()
    {
        return anims;
    }

    public CardTransformAnimation GetCurrentAnim()
    {
        return currentAnim;
    }

    public void AppendQueueInfo(StringBuilder sb)
    {
        // entityID must have at least five characters for Substring.
        sb.AppendLine("----" + card.cardInfo.cardName + " | " + card.cardInfo.entityID.Substring(0, 5) + "----");

        if (card.owner != null)
        {
            sb.AppendLine("CurrOwner: " + "T = " + card.owner.GetType());
        }
        else
        {
            sb.AppendLine("CurrOwner: " + "NULL");
        }

        if (CurrentMover)
        {
            sb.AppendLine("CurrMover: " + "T = " + CurrentMover.GetType() + " | " + "N = " + CurrentMover.name);
        }
        else
        {
            sb.AppendLine("CurrMover: " + "NULL");
        }

        if (currentAnim == null)
        {
            sb.AppendLine("No Active Anim");
        }
        else
        {
            sb.AppendLine("  Anims:");
            sb.AppendLine(string.Format("    CurrAnim '{0}' Type: {1}", currentAnim.GuaranteedName, currentAnim.GetType()));
        }

        if(anims.Count > 0)
        {
            sb.AppendLine("    AnimQueue:");

            foreach (var anim in anims)
            {
                sb.Append(string.Format("      {0}", anim.GetType()));
            }
        }
        else
        {
            sb.AppendLine("No Queued Anims");
        }

        sb.AppendLine();
    }

    public int NumAnimsInQueue()
    {
        return anims.Count;
    }
        
    /// <summary>
    /// Stops only the playing animation and immediately starts the next queued one.
    /// </summary>
    public void StopCurrentAnimation()
    {
        currentAnim?.Stop();
        currentAnim = null;
        RunNextAnimation();
    }
    
    /// <summary>
    /// Stop goes to the playing animation and Cancel to each queued one, which never started.
    /// </summary>
    public void StopAllAnimations()
    {
        currentAnim?.Stop();
        currentAnim = null;
        ClearQueue();
    }

    /// <summary>
    /// Stops the current animation if its data-providing mover has this type, then cancels queued
    /// animations from the head only while they match. Example: the queue [X, X, Y, X] for type X
    /// becomes [Y, X], and Y plays if nothing is current.
    /// </summary>
    public void ClearUpcomingQueuedAnimationForMoverType(MoverType type)
    {
        if (currentAnim != null && currentAnim.IsDataProvidingMoverOfType(type))
        {
            currentAnim.Stop();
            currentAnim = null;
        }
        
        while (anims.Count > 0 && anims.Peek().IsDataProvidingMoverOfType(type))
        {
            anims.Dequeue().Cancel(this);
        }
        
        RunNextAnimation();
    }
    
    private void ClearQueue()
    {
        foreach (var anim in anims)
        {
            anim.Cancel(this);
        }
        
        anims.Clear();
    }

    /// <summary>
    /// This is the only place that starts animations; it returns while one is current, so at most
    /// one plays at a time.
    /// </summary>
    private void RunNextAnimation()
    {
        if (currentAnim != null)
        {
            // Running an anim
            return;
        }
        
        if (anims.Count > 0)
        {
            // There are anims in the queue
            currentAnim = anims.Dequeue();
            // Subscribed when the animation starts; OnAnimationComplete ignores completions from
            // any animation that is no longer current, such as one already stopped.
            currentAnim.OnComplete += OnAnimationComplete;
            // currentAnim is set and subscribed before Play, so a completion raised during Play
            // already matches it.
            currentAnim.Play(this);
        }
    }

    private void OnAnimationComplete(CardTransformAnimation anim, CardPositioner positioner)
    {
        if (currentAnim == anim)
        {
            currentAnim = null;
            RunNextAnimation();
        }
    }

    #endregion
}
