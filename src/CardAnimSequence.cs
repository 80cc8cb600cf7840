/*
 * Holds an ordered list of card animations of mixed types. Because the live list is not
 * serialized, the class converts it to and from one serialized list per concrete type. Save
 * numbers each animation with its position in sequenceOrder and sorts it into its type's list.
 * Load merges those lists back into one list by following the numbers upward from 0. GetSequence,
 * CopySequence and AppendSequence build their items with each type's copy constructor. Types are
 * matched exactly, so an animation whose runtime type is not one of the nine listed ones is
 * neither saved nor copied.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using MatchLogic;
using UnityEngine;

//contains a bunch of cards animation types for buld animation

[Serializable]
public class CardAnimSequence
{
    /// <summary>
    /// Unity skips this field when serializing, so after data is loaded the list must be rebuilt by
    /// Load.
    /// </summary>
    [NonSerialized]
    List<CardTransformAnimation> _sequence;
    public List<CardTransformAnimation> Sequence
    {
        // Creates the list on first use, so Sequence is never null.
        get
        {
            if(this._sequence == null)
            {
                this._sequence = new List<CardTransformAnimation>();
            }
            return _sequence;
        }
    }

    /// <summary>
    /// Each _saved list holds one concrete type; the order across lists is kept only in the items'
    /// sequenceOrder values. The wrapping properties create a list when the field is null.
    /// </summary>
    [SerializeField]
    public List<CardAnimTimed> _savedTimedAnims;
    List<CardAnimTimed> savedTimedAnims 
    {
        get
        {
            return _savedTimedAnims ?? (_savedTimedAnims = new List<CardAnimTimed>()); 
        }
    }

    [SerializeField]
    public List<CardAnimClip> _savedClipAnims;
    List<CardAnimClip> savedClipAnims
    {
        get
        {
            return _savedClipAnims ?? (_savedClipAnims = new List<CardAnimClip>());
        }
    }

    [SerializeField]
    public List<CardAnimPath> _savedPathAnims;
    List<CardAnimPath> savedPathAnims
    {
        get
        {
            return _savedPathAnims ?? (_savedPathAnims = new List<CardAnimPath>());
        }
    }

    [SerializeField]
    public List<CardReparentAnimation> _savedReparentAnims;
    List<CardReparentAnimation> savedReparentAnims
    {
        get
        {
            return _savedReparentAnims ?? (_savedReparentAnims = new List<CardReparentAnimation>());
        }
    }

    [SerializeField]
    public List<CardAnimDelay> _savedDelayAnims;
    List<CardAnimDelay> savedDelayAnims
    {
        get
        {
            return _savedDelayAnims ?? (_savedDelayAnims = new List<CardAnimDelay>());
        }
    }

    [SerializeField]
    public List<CardAnimViewTransition> _savedViewTransitions;
    List<CardAnimViewTransition> savedViewTransitions
    {
        get
        {
            return _savedViewTransitions ?? (_savedViewTransitions = new List<CardAnimViewTransition>());
        }
    }

    [SerializeField]
    public List<CardRectAnimation> _savedRectAnims;
    List<CardRectAnimation> savedRectAnims
    {
        get
        {
            return _savedRectAnims ?? (_savedRectAnims = new List<CardRectAnimation>());
        }
    }

    [SerializeField]
    public List<AwaitViewTransition> _savedAwaitViewAnims;
    List<AwaitViewTransition> savedAwaitViewAnims
    {
        get
        {
            return _savedAwaitViewAnims ?? (_savedAwaitViewAnims = new List<AwaitViewTransition>());
        }
    }

    [SerializeField]
    public List<CardQueueSfxTrigger> _savedSFXTriggers;
    List<CardQueueSfxTrigger> savedSFXTriggerAnims
    {
        get
        {
            return _savedSFXTriggers ?? (_savedSFXTriggers = new List<CardQueueSfxTrigger>());
        }
    }

    public void SetComponentName(string name)
    {
        componentName = name;
    }
    string componentName = "";

    public CardAnimSequence()
    {

    }
    
    /// <summary>
    /// Takes the given animation objects themselves, not copies, and Save renumbers their
    /// sequenceOrder in place.
    /// </summary>
    public CardAnimSequence(List<CardTransformAnimation> sequenceList)
    {
        Sequence.AddRange(sequenceList);
        Save();
    }

    /// <summary>
    /// Returns copies rather than the stored objects.
    /// </summary>
    public IEnumerable<CardTransformAnimation> GetSequence()
    {
        return CopySequence();
    }

    /// <summary>
    /// Deep copies the list of CardAnimations used in this card
    /// </summary>
    public List<CardTransformAnimation> CopySequence()
    {
        List<CardTransformAnimation> result = new List<CardTransformAnimation>();
        foreach (CardTransformAnimation anim in this.Sequence)
        {
            //try each type of card anim, do a deep copy when the anim type matches
            CardAnimTimed thisAnimTimed;
            // Checks run in this order, but because matching is exact, at most one of them can
            // succeed for an item.
            if (DoesSpecificTypeMatch<CardAnimTimed>(anim, out thisAnimTimed))
            {
                result.Add(new CardAnimTimed(thisAnimTimed));
                continue;
            }

            CardAnimViewTransition thisAnimViewTrans;
            if (DoesSpecificTypeMatch<CardAnimViewTransition>(anim, out thisAnimViewTrans))
            {
                result.Add(new CardAnimViewTransition(thisAnimViewTrans));
                continue;
            }

            CardAnimClip thisAnimClip;
            if(DoesSpecificTypeMatch<CardAnimClip>(anim, out thisAnimClip))
            {
                result.Add(new CardAnimClip(thisAnimClip));
                continue;
            }

            CardAnimPath thisAnimPath;
            if(DoesSpecificTypeMatch<CardAnimPath>(anim, out thisAnimPath))
            {
                result.Add(new CardAnimPath(thisAnimPath));
                continue;
            }

            CardAnimDelay thisAnimDelay;
            if (DoesSpecificTypeMatch<CardAnimDelay>(anim, out thisAnimDelay))
            {
                result.Add(new CardAnimDelay(thisAnimDelay));
                continue;
            }

            CardReparentAnimation thisAnimParent;
            if(DoesSpecificTypeMatch<CardReparentAnimation>(anim, out thisAnimParent))
            {
                result.Add(new CardReparentAnimation(thisAnimParent));
                continue;
            }

            CardRectAnimation thisAnimRect;
            if(DoesSpecificTypeMatch<CardRectAnimation>(anim, out thisAnimRect))
            {
                result.Add(new CardRectAnimation(thisAnimRect));
                continue;
            }

            AwaitViewTransition thisAwaitViewAnim;
            if (DoesSpecificTypeMatch<AwaitViewTransition>(anim, out thisAwaitViewAnim))
            {
                result.Add(new AwaitViewTransition(thisAwaitViewAnim));
                continue;
            }

            CardQueueSfxTrigger thisSfxTrigger;
            if(DoesSpecificTypeMatch<CardQueueSfxTrigger>(anim, out thisSfxTrigger))
            {
                result.Add(new CardQueueSfxTrigger(thisSfxTrigger));
                continue;
            }
        }

        // result can be shorter than Sequence when items of unlisted types were skipped.
        return result;
    }

    /// <summary>
    /// Deep copies the list specified and merges with the copy of this sequence
    /// </summary>
    /// <param name="append"></param>
    public void AppendSequence(List<CardTransformAnimation> append)
    {
        {
            // Only the copies go into Sequence; the serialized lists stay as they were until Save
            // runs.
            List<CardTransformAnimation> result = new List<CardTransformAnimation>();
            foreach (CardTransformAnimation anim in append)
            {
                //try each type of card anim, do a deep copy when the anim type matches
                CardAnimTimed thisAnimTimed;
                if (DoesSpecificTypeMatch<CardAnimTimed>(anim, out thisAnimTimed))
                {
                    result.Add(new CardAnimTimed(thisAnimTimed));
                    continue;
                }

                CardAnimViewTransition thisAnimViewTrans;
                if (DoesSpecificTypeMatch<CardAnimViewTransition>(anim, out thisAnimViewTrans))
                {
                    result.Add(new CardAnimViewTransition(thisAnimViewTrans));
                    continue;
                }

                CardAnimClip thisAnimClip;
                if (DoesSpecificTypeMatch<CardAnimClip>(anim, out thisAnimClip))
                {
                    result.Add(new CardAnimClip(thisAnimClip));
                    continue;
                }

                CardAnimPath thisAnimPath;
                if (DoesSpecificTypeMatch<CardAnimPath>(anim, out thisAnimPath))
                {
                    result.Add(new CardAnimPath(thisAnimPath));
                    continue;
                }

                CardAnimDelay thisAnimDelay;
                if (DoesSpecificTypeMatch<CardAnimDelay>(anim, out thisAnimDelay))
                {
                    result.Add(new CardAnimDelay(thisAnimDelay));
                    continue;
                }

                CardReparentAnimation thisAnimParent;
                if (DoesSpecificTypeMatch<CardReparentAnimation>(anim, out thisAnimParent))
                {
                    result.Add(new CardReparentAnimation(thisAnimParent));
                    continue;
                }

                CardRectAnimation thisAnimRect;
                if(DoesSpecificTypeMatch<CardRectAnimation>(anim, out thisAnimRect))
                {
                    result.Add(new CardRectAnimation(thisAnimRect));
                    continue;
                }

                AwaitViewTransition thisAwaitViewAnim;
                if (DoesSpecificTypeMatch<AwaitViewTransition>(anim, out thisAwaitViewAnim))
                {
                    result.Add(new AwaitViewTransition(thisAwaitViewAnim));
                    continue;
                }

                CardQueueSfxTrigger thisSfxTrigger;
                if (DoesSpecificTypeMatch<CardQueueSfxTrigger>(anim, out thisSfxTrigger))
                {
                    result.Add(new CardQueueSfxTrigger(thisSfxTrigger));
                    continue;
                }
            }

            this.Sequence.AddRange(result);
        }
    }

    /// <summary>
    /// Rebuilds Sequence by repeatedly scanning the head of each non-empty saved list for the next
    /// expected sequenceOrder. Example: timed items with orders 0 and 2 and one clip with order 1.
    /// The first pass takes timed 0, then clip 1, and the emptied clip list is dropped. The second
    /// pass takes timed 2, and the count reaches the total of 3.
    /// </summary>
    void CompileSequence()
    {
        // Counted before Sequence is cleared; it is the loop's stop condition.
        int totalAnims = savedTimedAnims.Count + savedClipAnims.Count + savedPathAnims.Count + savedReparentAnims.Count + savedDelayAnims.Count +
            savedViewTransitions.Count + savedRectAnims.Count + savedAwaitViewAnims.Count + savedSFXTriggerAnims.Count;


        Sequence.Clear();

        //create a list to store iterators for the lists above
        List<IEnumerator> animLists = new List<IEnumerator>();

        //add the list, unless it has no elements
        AddEnumeratorToListIfNonEmpty(savedTimedAnims, animLists);
        AddEnumeratorToListIfNonEmpty(savedClipAnims, animLists);
        AddEnumeratorToListIfNonEmpty(savedPathAnims, animLists);
        AddEnumeratorToListIfNonEmpty(savedReparentAnims, animLists);
        AddEnumeratorToListIfNonEmpty(savedDelayAnims, animLists);
        AddEnumeratorToListIfNonEmpty(savedViewTransitions, animLists);
        AddEnumeratorToListIfNonEmpty(savedRectAnims, animLists);
        AddEnumeratorToListIfNonEmpty(savedAwaitViewAnims, animLists);
        AddEnumeratorToListIfNonEmpty(savedSFXTriggerAnims, animLists);

        int currSequenceId = 0;
        // Within one pass, an id whose item sits in an earlier list than the last match waits for
        // the next pass.
        while(this.Sequence.Count < totalAnims)
        {
            bool hasIdInLists = false;
            for (int i = 0; i < animLists.Count; i++)
            {
                // Each enumerator here already points at an item, since empty lists are never
                // added and exhausted ones are removed.
                CardTransformAnimation currAnim = (CardTransformAnimation)animLists[i].Current;

                // Only the head of each list is compared, so each list must be in sequenceOrder
                // order, as Save builds it.
                if (currAnim.sequenceOrder == currSequenceId)
                {
                    hasIdInLists = true;
                    this.Sequence.Add(currAnim);
                    currSequenceId += 1;

                    if (!animLists[i].MoveNext())
                    {
                        // i-- keeps the scan on the enumerator that moved into slot i.
                        animLists.RemoveAt(i);
                        i--;
                    }
                }
            }

            // A pass that adds nothing means the next id is in no list, for example after a gap in
            // the numbers; Sequence then stays cut short at that point.
            if (!hasIdInLists)
            {
                return; //prevent infinite loops
            }
        }
    }

    /// <summary>
    /// Called to compile the sequence from its serialized components
    /// </summary>
    public void Load()
    {
        CompileSequence();
    }

    /// <summary>
    /// Called to deconstruct the sequence into components for serialization
    /// </summary>
    public void Save()
    {
        DeconstructSequence();
    }

    /// <summary>
    /// Takes the non-generic IList so any typed saved list can be passed; empty lists add nothing,
    /// so Current is never read before a successful MoveNext.
    /// </summary>
    private void AddEnumeratorToListIfNonEmpty(IList list, List<IEnumerator> listEnums)
    {
        IEnumerator enumList = list.GetEnumerator();
        if (enumList.MoveNext())
        {
            listEnums.Add(enumList); //the enumerator already points at the first anim
        }
    }

    /// <summary>
    /// Deconstructs the sequence into subsequences of each type
    /// </summary>
    void DeconstructSequence()
    {
        // Every list is emptied first so the saved data holds only the current Sequence.
        savedTimedAnims.Clear();
        savedClipAnims.Clear();
        savedPathAnims.Clear();
        savedReparentAnims.Clear();
        savedReparentAnims.Clear();
        savedDelayAnims.Clear();
        savedViewTransitions.Clear();
        savedRectAnims.Clear();
        savedAwaitViewAnims.Clear();
        savedSFXTriggerAnims.Clear();

        int currAnimId = 0; //assign a new ID to the animation while we're at it
        foreach (CardTransformAnimation anim in Sequence)
        {
            // Numbers run consecutively from 0, which is the order CompileSequence walks when
            // loading.
            anim.sequenceOrder = currAnimId++;

            //try each type of card anim
            if (AddToSpecificListIfTypeMatches<CardAnimTimed>(anim, savedTimedAnims))
                continue;
            if (AddToSpecificListIfTypeMatches<CardAnimClip>(anim, savedClipAnims))
                continue;
            if (AddToSpecificListIfTypeMatches<CardAnimPath>(anim, savedPathAnims))
                continue;
            if (AddToSpecificListIfTypeMatches<CardReparentAnimation>(anim, savedReparentAnims))
                continue;
            if (AddToSpecificListIfTypeMatches<CardAnimDelay>(anim, savedDelayAnims))
                continue;
            if (AddToSpecificListIfTypeMatches<CardAnimViewTransition>(anim, savedViewTransitions))
                continue;
            if (AddToSpecificListIfTypeMatches<CardRectAnimation>(anim, savedRectAnims))
                continue;
            if (AddToSpecificListIfTypeMatches<AwaitViewTransition>(anim, savedAwaitViewAnims))
                continue;
            if (AddToSpecificListIfTypeMatches<CardQueueSfxTrigger>(anim, savedSFXTriggerAnims))
                continue;
        }
    }

    /// <summary>
    /// Checks if the provided abstract card animation can be cast to the specified type
    /// </summary>
    private bool DoesSpecificTypeMatch<T>(CardTransformAnimation baseAnim, out T specificAnim) where T : CardTransformAnimation
    {
        // The subclass test makes this an exact-type check: a CardAnimTimedVelocity, which derives
        // from CardAnimTimed, does not match CardAnimTimed.
        bool isMatch = baseAnim is T && !baseAnim.GetType().IsSubclassOf(typeof(T));

        // On a miss the out value is default, which is null for these class types.
        specificAnim = isMatch ? (T)baseAnim : default(T);
        return isMatch;
    }


    /// <summary>
    /// Checks if the provided abstract card animation can be cast to the specified type and adds it to the provided list
    /// </summary>
    private bool AddToSpecificListIfTypeMatches<T>(CardTransformAnimation baseAnim, List<T> list) where T : CardTransformAnimation
    {
        T currTypeAnim;
        if(DoesSpecificTypeMatch<T>(baseAnim, out currTypeAnim))
        {
            list.Add(currTypeAnim);
            return true;
        }
        return false;
    }
}
