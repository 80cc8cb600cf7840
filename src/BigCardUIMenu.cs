/*
 * Enlarges a 2D CardUI by reparenting it into cardHolder and tweening it to the centre, unrotated,
 * with its width filling the holder. Show saves the card's parent, sibling index and local
 * transform, sizes uiBoundary from the edge offsets, then opens the menu. OnClose stops the
 * tweens, restores that saved state and invokes the optional callback. Only one card's state is
 * saved at a time, so a second Show overwrites the first.
 */
using DG.Tweening;
using LANNOLIX.Audio.API;
using UnityEngine;
using UnityEngine.UI;

public class BigCardUIMenu: BattleMenu
{
    [SerializeField] private RectTransform cardHolder;
    [SerializeField] private RectTransform uiBoundary;
    [SerializeField] private Image backgroundImage;
    public float speed = 0.25f;
    private CardUI currentCard;
    private TransformData savedTransform;
    private Transform savedParent;
    private int savedSiblingIndex;
    private System.Action onClose;

    public void Show(CardUI card, Vector2 edgeOffsets, bool showBG = true, System.Action onClose = null)
    {
        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance?.cardFromHandAudio);
        // Local-space snapshot that OnClose restores after putting the card back under its old
        // parent at its old sibling index.
        savedTransform = new TransformData(card.transform, Space.Self);
        savedParent = card.transform.parent;
        savedSiblingIndex = card.transform.GetSiblingIndex();
        currentCard = card;
        this.onClose = onClose;
        backgroundImage.enabled = showBG;
        
        SetupBoundary(edgeOffsets);
        Open();
    }

    protected override void OnOpen(BattleMenu PreviousMenu)
    {
        gameObject.SetActive(true);

        if (currentCard)
        {
            //move card to position in middle of bg
            //rotate card to "normal" orientation
            //scale card to the full available width

            var rect = currentCard.GetComponent<RectTransform>();
            // Uses unscaled rect widths and is applied as an absolute scale. Example: a 600-wide
            // holder and a 200-wide card give scale 3.
            var scaleRatio = cardHolder.rect.width / rect.rect.width;
        
            // worldPositionStays is true, so the card starts its tweens from where it already was
            // on screen.
            currentCard.transform.SetParent(cardHolder, true);

            // Durations are multiples of speed, so rotation ends first (0.75×) and scaling last
            // (1.2×).
            currentCard.transform.DOLocalMove(Vector3.zero, speed * 1f);
            currentCard.transform.DOScale(Vector3.one * scaleRatio, speed * 1.2f);
            currentCard.transform.DORotate(Vector3.zero, speed * 0.75f, RotateMode.Fast);
        }
        
        base.OnOpen(PreviousMenu);
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        if (currentCard)
        {
            // Tweens are killed first so a running tween cannot overwrite the restored transform.
            currentCard.transform.DOKill();
            currentCard.transform.SetParent(savedParent, false);
            currentCard.transform.SetSiblingIndex(savedSiblingIndex);
            currentCard.transform.SetTransform(savedTransform, Space.Self);
            currentCard = null;
        }
        
        gameObject.SetActive(false);
        // Invoked on every close, even when no card was held. It is not cleared, so it fires again
        // on a later close until Show replaces it.
        onClose?.Invoke();
        base.OnClose(NextMenu);
    }

    /// <summary>
    /// For each axis, either sign shrinks the boundary by the offset's size; the sign only picks
    /// which edge the pivot holds. Example: x = -100 puts the pivot on the right with size delta
    /// -100, so the shrink comes off the left. Zero centres the pivot with no shrink.
    /// </summary>
    private void SetupBoundary(Vector2 edgeOffsets) {
        if (edgeOffsets.x < 0) {
            uiBoundary.SetPivotX(1f);
            uiBoundary.SetSizeDeltaX(edgeOffsets.x);
        } else if (edgeOffsets.x > 0) {
            uiBoundary.SetPivotX(0f);
            uiBoundary.SetSizeDeltaX(-edgeOffsets.x);
        } else {
            uiBoundary.SetPivotX(0.5f);
            uiBoundary.SetSizeDeltaX(0);
        }

        if (edgeOffsets.y < 0) {
            uiBoundary.SetPivotY(1f);
            uiBoundary.SetSizeDeltaY(edgeOffsets.y);
        } else if (edgeOffsets.y > 0) {
            uiBoundary.SetPivotY(0f);
            uiBoundary.SetSizeDeltaY(-edgeOffsets.y);
        } else {
            uiBoundary.SetPivotY(0.5f);
            uiBoundary.SetSizeDeltaY(0);
        }
        
        // Reset to zero so the chosen pivot alone decides which edge stays in place.
        uiBoundary.anchoredPosition = Vector2.zero;
    }
}
