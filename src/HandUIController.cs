/*
 * Base hand UI that keeps a card count label and leaves visibility rules and per-card reactions to
 * subclasses. UpdateState and TrackCardChange are the entry points, and both paths end in
 * RespondToHandChanges, so subclasses always react to the latest state and count.
 */
using UnityEngine;

public abstract class HandUIController : MonoBehaviour {
    [Header("Internal References")]
    [SerializeField] protected GameObject handCountHolder;
    [SerializeField] private LANNOLIX.Localization.LocText handCountTxt;
    [Header("External References")]
    [SerializeField] private BattleMenuNavigation battleMenu;

    protected int currCount;
    private Animator countAnim;

    [HideInInspector] public HandFanController.HandState _currentState;

    protected abstract void RespondToHandChanges();
    protected abstract bool ShouldShowHandCount(int slotCount);
    protected abstract void TrackCardChange_Custom(Card3D card, bool wasAdded, int totalNumCards);

    private void Awake() {

        countAnim = handCountHolder.GetComponent<Animator>();

        // Runs the subclass hooks with zero cards and zero slots, so the count starts hidden
        // unless ShouldShowHandCount accepts zero.
        UpdateCount(0,0);
    }

    public void UpdateState(HandFanController.HandState newState) {
        _currentState = newState;

        RespondToHandChanges();
    }
    
    public void TrackCardChange(Card3D card, bool wasAdded, int totalNumCards, int numSlots) {
        UpdateCount(totalNumCards, numSlots);
        TrackCardChange_Custom(card, wasAdded, totalNumCards);
    }

    private void UpdateCount(int numberOfCards, int numberOfSlots) {
        handCountTxt.SetTextDirect(numberOfCards.ToString());
        handCountHolder.gameObject.SetActive(ShouldShowHandCount(numberOfSlots));
        currCount = numberOfCards;
        RespondToHandChanges();

    }
}
