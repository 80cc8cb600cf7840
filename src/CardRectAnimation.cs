/*
 * A timed step that parents the card to a rect and tweens it to fit, scaled by the rect's card fit
 * scale times scaleMultiplier. The rect comes from the current mover when that mover is a
 * CardRectTransformMover, or else from a given rect. With neither, the step completes without
 * moving. If the fit scale is zero, it checks again each frame on a coroutine and plays once the
 * scale is non-zero.
 */
using System.Collections;
using UnityEngine;
using LANNOLIX.Coroutines;

public class CardRectAnimation : CardAnimTimed
{
    [SerializeField] private RectTransform specificRect;
    [SerializeField] private bool getRectFromMover = true;
    [SerializeField] private float scaleMultiplier = 1f;

    /// <summary>
    /// By default the rect is taken from whichever mover is current when Play runs.
    /// </summary>
    public CardRectAnimation(float scale_multiplier = 1f)
    {
        getRectFromMover = true;
        specificRect = null;
        this.scaleMultiplier = scale_multiplier;
    }

    public CardRectAnimation(CardRectAnimation copy) : base(copy)
    {
        this.getRectFromMover = copy.getRectFromMover;
        this.specificRect = copy.specificRect;
        this.scaleMultiplier = copy.scaleMultiplier;
    }

    public CardRectAnimation(RectTransform specificRect, float scale_multiplier = 1f)
    {
        this.getRectFromMover = false;
        this.specificRect = specificRect;
        this.scaleMultiplier = scale_multiplier;
    }

    public override void Play(CardPositioner positioner)
    {
        RectTransform trans = null;
        if (getRectFromMover)
        {
            if (positioner.CurrentMover is CardRectTransformMover rectProvider)
            {
                trans = rectProvider.MyRect;
            }
            else
            {
                this.Complete();
                return;
            }
        }
        else if (specificRect != null)
        {
            trans = specificRect;
        }
        else
        {
            Complete();
            return;
        }

        positioner.SetParent(trans, true);

        float scaleFactor = trans.GetCardFitScale();
        if (scaleFactor != 0)
        {
            this.targetTransform.scale = new Vector3(scaleFactor, scaleFactor, scaleFactor) * scaleMultiplier;
            // Z is at least 1; a fit scale of 0.6 with a multiplier of 1.1 gives (0.66, 0.66, 1).
            this.targetTransform.scale.z = Mathf.Max(this.targetTransform.scale.z, 1f);

            base.Play(positioner);
        }
        else
        {
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(WaitForNonZeroScaleFactorBeforePlaying(trans, positioner));
        }
    }

    private IEnumerator WaitForNonZeroScaleFactorBeforePlaying(RectTransform parentRect, CardPositioner positioner)
    {
        float scaleFactor;
        do
        {
            yield return null;
            scaleFactor = parentRect.GetCardFitScale();
        } while (scaleFactor == 0);
        // Z works out to 1 here, as 1/scaleMultiplier × scaleMultiplier, while X and Y are the fit
        // scale times the multiplier.
        this.targetTransform.scale = new Vector3(scaleFactor, scaleFactor, 1f / scaleMultiplier) * scaleMultiplier;
        base.Play(positioner);
    }
}
