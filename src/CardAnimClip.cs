/*
 * Plays a Unity AnimationClip on a card by moving its positioner under a generated holder
 * hierarchy that the clip animates. The first play builds an anim holder with an Animation
 * component, a trigger component whose OnComplete points back here, and a child card holder. The
 * card is placed in that child at identity transform. The clip's first animation event is renamed
 * to Complete, so the trigger fires when the clip reaches that event; that path restores the
 * parent, destroys the holder and completes. Optional coroutines ease the holder's position or
 * scale toward offsets from the data-providing mover over the clip's length.
 */
using System.Collections;
using UnityEngine;
using Newtonsoft.Json;
using LANNOLIX.Coroutines;

[System.Serializable]
public class CardAnimClip : CardTransformAnimation
{
    public AnimationClip animClip;
    public Space space = Space.World;
    [SerializeField] private bool getOffsetFromMover = false;
    [SerializeField] private bool getScaleOffsetFromMover = false;

    protected GameObject animHolder;
    protected GameObject cardHolder;
    protected Animation anim;
    private Transform previousParent;
    private TransformData previousTransform = new TransformData();

    public CardAnimClip()
    {
        animClip = null;
        space = Space.World;
    }

    public CardAnimClip(CardAnimClip copy) : base(copy)
    {
        animClip = copy.animClip;
        space = copy.space;
        getOffsetFromMover = copy.getOffsetFromMover;
        getScaleOffsetFromMover = copy.getScaleOffsetFromMover;
    }

    public CardAnimClip(AnimationClip clip)
    {
        animClip = clip;
    }

    public override void Play(CardPositioner positioner)
    {
        base.Play(positioner);
        PlayAnimClip(positioner, animClip);
    }

    public void PlayAnimClip(CardPositioner positioner, AnimationClip clip)
    {
        // The null test and the clip that plays both use the animClip field, not the clip
        // parameter; with no clip set, the step completes immediately.
        if (animClip != null)
        {
            // Holders are built once per instance; after Clear destroys animHolder, Unity's null
            // comparison treats it as null, so a later play rebuilds them.
            if (animHolder == null)
            {
                animHolder = new GameObject("CardAnimHolder");
                animHolder.AddComponent<CardAnimClipTrigger>().OnComplete = OnAnimComplete;
                anim = animHolder.AddComponent<Animation>();
                cardHolder = new GameObject("CardHolder");
                cardHolder.transform.SetParent(animHolder.transform);
                // In Self space the holder sits under the card's current parent at identity local
                // transform, so the clip's curves act relative to that parent; in World space it
                // stays at the scene root.
                if (space == Space.Self)
                {
                    animHolder.transform.SetParent(positioner.parent);
                    animHolder.transform.ClearLocalTransform();
                }
            }

            // Saved so Clear and Stop can put the card back where it was.
            previousParent = positioner.parent;
            previousTransform.position = positioner.localPosition;
            previousTransform.rotation = positioner.localRotation;
            previousTransform.scale = positioner.localScale;
            positioner.SetParent(cardHolder.transform);
            positioner.SetLocalTransform(Vector3.zero, Quaternion.identity, Vector3.one);

            anim.AddClip(animClip, "CardAnim");
            AnimationEvent[] clipEvents = animClip.events;
            // The clip must carry at least one animation event; renaming it routes the event to
            // the trigger's Complete, which calls OnAnimComplete.
            clipEvents[0].functionName = "Complete";
            // AnimationClip.events returns a copy of the array, so the edited array has to be
            // assigned back for the rename to take effect.
            animClip.events = clipEvents;
            anim.Play("CardAnim");

            if (getOffsetFromMover)
            {
                var mover = dataProvidingMover as IEndpointPositionOffsetProvider;
                if (mover != null)
                {
                    // Target is the holder's current local position plus the mover's offset for
                    // this card; the coroutine runs on the shared unmanaged runner, not on the
                    // positioner.
                    AnywhereCoroutine.Instance.unmanaged.StartCoroutine(MovePosition(animHolder.transform.localPosition + mover.GetCardPositionOffset(positioner)));
                }
            }

            if (getScaleOffsetFromMover)
            {
                var mover = dataProvidingMover as IEndpointScaleOffsetProvider;
                if (mover != null)
                {
                    AnywhereCoroutine.Instance.unmanaged.StartCoroutine(MoveScale(mover.GetCardScaleOffset(positioner)));
                }
            }
        }
        else
        {
            Complete();
        }
    }

    void OnAnimComplete()
    {
        Clear();
        Complete();
    }

    /// <summary>
    /// Puts the card back under its saved parent and destroys the holder hierarchy; subclasses may
    /// extend this.
    /// </summary>
    protected virtual void Clear()
    {
        positioner.SetParent(previousParent);
        Object.Destroy(animHolder);
    }

    /// <summary>
    /// Beyond Clear, Stop also restores the local position, rotation and scale saved when the clip
    /// started.
    /// </summary>
    public override void Stop()
    {
        base.Stop();
        Clear();
        positioner.SetParent(previousParent);
        positioner.localPosition = previousTransform.position;
        positioner.localRotation = previousTransform.rotation;
        positioner.localScale = previousTransform.scale;
    }

    IEnumerator MovePosition(Vector3 endPos)
    {
        Vector3 startPos = animHolder.transform.localPosition;
        // Steps by Time.smoothDeltaTime across the clip length. For example, a 1 s clip at 0.02 s
        // per frame takes about 50 frames, and the assignment after the loop snaps to the exact
        // end value.
        for (float f = 0, duration = animClip.length; f < duration; f += Time.smoothDeltaTime)
        {
            animHolder.transform.localPosition = Vector3.Lerp(startPos, endPos, f / duration);
            yield return null;
        }

        // The holder may already be destroyed by Clear when the loop ends, so the final snap is
        // skipped in that case.
        if(animHolder)
            animHolder.transform.localPosition = endPos;
    }

    IEnumerator MoveScale(Vector3 endScale)
    {
        Vector3 startScale = animHolder.transform.localScale;
        for (float f = 0, duration = animClip.length; f < duration; f += Time.smoothDeltaTime)
        {
            animHolder.transform.localScale = Vector3.Lerp(startScale, endScale, f / duration);
            yield return null;
        }
        if (animHolder)
            animHolder.transform.localScale = endScale;
    }
}
