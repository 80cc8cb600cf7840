/*
 * Shows a lost-zone pile whose graphics and click collider are visible only while it holds cards.
 * CanGainCard returns false for every card. A card that arrives still turns on graphicsHolder and
 * the collider, loses its attached items, and triggers a touch hex effect plus a spawned effect
 * that is destroyed four seconds later. When the last card leaves, the visuals and any effect are
 * cleared. A click opens deep inspection unless inputs are blocked or a menu other than board
 * inspection is open.
 */
using _Rainier.Scripts.Decorators;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using UnityEngine;

public class LostZoneController : CardPileOwner {
    public GameObject graphicsHolder;
    public GameObject onGainEffectTemplate;

    [SerializeField, RequiredDecorator("We toggle collider during certain interactions")]
    private BoxCollider clickableCollider;

    [SerializeField, RequiredDecorator("Required to show cards in LZ display")]
    private LostZoneDisplayOverlay displayOverlay;

    private GameObject currentEffect;

    public override bool ShowSelectionOverrideHighlights => false;

    /// <summary>
    /// Starts hidden and unclickable until the first card is gained.
    /// </summary>
    protected override void Awake() {
        graphicsHolder.SetActive(false);
        clickableCollider.enabled = false;
    }

    public override bool CanGainCard(Card3D card) {
        return false;
    }

    protected override void ProcessCardGainedResult(OwnerData data, bool gainedFromDrop) {
        base.ProcessCardGainedResult(data, gainedFromDrop);
        graphicsHolder.SetActive(true);
        clickableCollider.enabled = true;
    }

    protected override void ModifyGainedCard3D(Card3D card) {
        base.ModifyGainedCard3D(card);
        card.view.CleanUpAttachedItems();
    }

    protected override void PlayCardGainedFX(OwnerData data, bool gainedFromDrop) {
        base.PlayCardGainedFX(data, gainedFromDrop);
        // Converts the graphics holder's world position to a board position for the hex effect.
        Vector3 pos = FXManager.instance._board3dViewController.GetBoardPositionFromKnownPosition(graphicsHolder.transform.position);
        FXManager.instance.SpawnHexFXEvent(HexFXType.Touch, pos, null);
        // Destroys the previous effect first so each gain leaves at most one effect alive.
        DestroyEffect();
        SpawnEffect();
    }

    protected override void ProcessCardRemovalResult(OwnerData data, bool droppingCard) {
        base.ProcessCardRemovalResult(data, droppingCard);

        // Hides the zone only once the pile is empty, not on every removal.
        if (cardsInPile.Count == 0) {
            graphicsHolder.SetActive(false);
            clickableCollider.enabled = false;
            DestroyEffect();
        }
    }

    void OnMouseUpAsButton() {
        if (FTUEMatchManager.Instance.blockInputs ||
            (MatchManager.instance.MenuNavigation.IsAnyMenuOpen() && !IsBoardInspectionOpen())) {
            return;
        }

        if (CanShowDeepInspection(null, false)) {
            ShowDeepInspection(null);
        }
    }

    private void SpawnEffect() {
        currentEffect = Instantiate(onGainEffectTemplate, this.graphicsHolder.transform);
        currentEffect.transform.localRotation = Quaternion.identity;
        currentEffect.transform.localPosition = new Vector3(0, 0, -5.2f);
        // The delayed call destroys whatever currentEffect is at that moment, which can be a newer
        // effect if another card was gained within the four seconds.
        AnywhereCoroutine.Instance.YieldForSeconds(4)
            .ThenExecute(Command.Obtain(this,
                (LostZoneController lostZone) => {
                    lostZone.DestroyEffect();
                }));
    }

    private void DestroyEffect() {
        // Unity's implicit bool is false for both null and already-destroyed objects.
        if (currentEffect) {
            Destroy(currentEffect);
        }
    }

    protected override IMultiCardDisplayOverlay GetDisplayGridOverlay() {
        return displayOverlay;
    }
}
