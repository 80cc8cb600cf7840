/*
 * Shows a card grid inside a modal drawer and narrows it by card category. When the category
 * selector reports a choice, the grid is refiltered and each card in the list it returns is handed
 * to an offscreen mover. Setup must run first: it hooks the selector callback, sets up the wrapped
 * grid, and stores the setup data that SetExtraFilter reads. An optional extra filter is applied
 * together with every category filter and drives both the category counts and the no-results
 * message. Cleanup unhooks the callback that Setup added.
 */
using System;
using System.Collections.Generic;
using LANNOLIX.Logging;
using UnityEngine;

public class FilteredCardGridModalOption : ModalDrawerOption {
  [SerializeField]
  private FilterCategorySelector categorySelector;
  [SerializeField]
  private CardDisplayGridModalOption cardGrid;
  [SerializeField]
  private CardRectTransformMover offscreenMover;
  [SerializeField]
  private ImprovedToggleGroup toggleGroup;
  [SerializeField]
  private AnimatedSetActive noResultsMsg;
  /// <summary>
  /// Stays null unless Setup received FilteredCardGridSetupData; SetExtraFilter reads its Cards
  /// without a null check.
  /// </summary>
  private FilteredCardGridSetupData currentSetup = null;
  
  /// <summary>
  /// Combined with the category filter on each selection; null means the category filter runs
  /// alone.
  /// </summary>
  private CardGroupFilterProcess additionalFilter;
  /// <summary>
  /// Filled by SetExtraFilter; when All is chosen with an extra filter, its count decides whether
  /// the no-results message shows.
  /// </summary>
  private List<Card3D> allCardsPassingExtraFilter;
  
  
  public class FilteredCardGridSetupData : CardDisplayGridModalOption.CardDisplayGridSetupData {
    /// <summary>
    /// Copied onto the offscreen mover's anchored position during Setup.
    /// </summary>
    public Vector2 OffscreenCardAnchoredPos;
    public FilteredCardGridSetupData(List<Card3D> movedCards, Vector2 offscreenCardAnchoredPos, MoverType spawnedSlotType, bool faceUp = true) : base(movedCards, spawnedSlotType, faceUp) {
      OffscreenCardAnchoredPos = offscreenCardAnchoredPos;
    }
    public override ModalDrawerEntryType EntryType() {
      return ModalDrawerEntryType.FilteredCardGrid;
    }
  }
  
  
  public override void Setup(ModalElementContainer parentDrawer, ModalDrawerOption.ModalOptionSetupData setupData) {
    base.Setup(parentDrawer, setupData);
    // Paired with the removal in Cleanup.
    categorySelector.AddCategoryChangedCallback(OnCategorySelected);
    // Resets the selector before the grid is set up, passing false through as
    // invokeToggleCallback.
    EnableDefaultToggle(false);
    cardGrid.Setup(parentDrawer, setupData);
    if(setupData is FilteredCardGridSetupData filteredCardGridSetup) {
      currentSetup = filteredCardGridSetup;
      // Counts here cover every setup card; SetExtraFilter later recounts using only the cards
      // that pass its filter.
      categorySelector.RefreshCategoryCounts(filteredCardGridSetup.Cards);
      offscreenMover.MyRect.anchoredPosition = filteredCardGridSetup.OffscreenCardAnchoredPos;
    }
    
    // The message is optional, and every use checks it for null first.
    if(noResultsMsg != null) {
      noResultsMsg.gameObject.SetActive(false);
    }
  }

  public void EnableDefaultToggle(bool invokeToggleCallback) {
    categorySelector.ResetToDefault(invokeToggleCallback);
  }

  public void SetGroupToggleInteractibility(bool isInteractible) {
    toggleGroup.SetGroupInteractability(isInteractible);
  }
  
  public List<BasicUiStackMover> GetStacks() {
    return cardGrid.GetCardStackList();
  }

  public CardDisplayGridModalOption GetUnderlyingGrid() {
    return cardGrid;
  }
  
  public void OnCategorySelected(CardCategory category) {
    // The MatchManager instance is checked first, so outside a match this step is skipped.
    if(MonoSingleton<MatchManager>.instance && MonoSingleton<MatchManager>.instance.MenuNavigation.CurrentMenu is CardInspectionMenu) {
      MonoSingleton<MatchManager>.instance.MenuNavigation.GoBack();
    }
    
    // Null for All without an extra filter, because that case shows every card unstacked and moves
    // none.
    List<Card3D> listToBeMovedOffscreen = FilterCardsForCategory(category, additionalFilter);
    if(listToBeMovedOffscreen != null) {
      foreach(Card3D offscreenCard in listToBeMovedOffscreen) {
        offscreenCard.positioner.SetMover(offscreenMover);
      }
    }
  }

  /// <summary>
  /// Passing null only clears the stored filter; counts, the message and the cached list keep their
  /// last values.
  /// </summary>
  public void SetExtraFilter(CardGroupFilterProcess extraFilter) {
    additionalFilter = extraFilter;
    if(extraFilter != null) {
      // The extra filter splits all setup cards, not just the current category, into passing and
      // failing lists.
      extraFilter(currentSetup.Cards, out var passing, out var failing);
      categorySelector.RefreshCategoryCounts(passing);

      // Uses SetActiveState here rather than Show/Hide, keyed to the passing count being zero.
      if(noResultsMsg != null) { noResultsMsg.SetActiveState(passing.Count == 0); }
      allCardsPassingExtraFilter = passing;
    }
  }
  

  
  private List<Card3D> FilterCardsForCategory(CardCategory selectedCategory, CardGroupFilterProcess extraFilter) {
    List<Card3D> showingList = null;
    // With an extra filter, the list holds it first and the category filter second before going to
    // ReorganizeCardsWithFilters.
    List<CardGroupFilterProcess> extraFilterList = new List<CardGroupFilterProcess>();
    if(extraFilter != null) {
      extraFilterList.Add(extraFilter);
    }

    switch(selectedCategory) {
      case CardCategory.Energy:
        if(extraFilter == null) {
          showingList = cardGrid.ReorganizeCardsWithFilter(FilterOnEnergy);
        }
        else {
          extraFilterList.Add(FilterOnEnergy);
          showingList = cardGrid.ReorganizeCardsWithFilters(extraFilterList);
        }
        break;
      
      case CardCategory.Daldedor:
        if(extraFilter == null) {
          showingList = cardGrid.ReorganizeCardsWithFilter(FilterOnDaldedor);
        }
        else {
          extraFilterList.Add(FilterOnDaldedor);
          showingList = cardGrid.ReorganizeCardsWithFilters(extraFilterList);
        }
        break;
      
      case CardCategory.Trainer:
        if(extraFilter == null) {
          showingList = cardGrid.ReorganizeCardsWithFilter(FilterOnTrainers);
        }
        else {
          extraFilterList.Add(FilterOnTrainers);
          showingList = cardGrid.ReorganizeCardsWithFilters(extraFilterList);
        }
        break;

      // All with no extra filter unstacks every card and passes 1 so NoResultsDisplay hides the
      // message; with one, only the extra filter runs and the cached passing count decides the
      // message.
      case CardCategory.All:
        if(extraFilter == null) {
          cardGrid.ShowAllCardsUnstacked();
          NoResultsDisplay(1);
        }
        else {
          showingList = cardGrid.ReorganizeCardsWithFilter(extraFilter);
          // Relies on SetExtraFilter having filled the cache, which happens whenever
          // additionalFilter is non-null.
          NoResultsDisplay(allCardsPassingExtraFilter.Count);
          break;
        }
        break;
    }
    
    return showingList;
  }

  /// <summary>
  /// Matches CardGroupFilterProcess: splits the input into energy and non-energy cards in input
  /// order and, as a side effect, sets the no-results message from the energy count. The trainer
  /// and Daldedor filters below follow the same pattern.
  /// </summary>
  private void FilterOnEnergy(List<Card3D> allCards, out List<Card3D> energyCards, out List<Card3D> nonEnergy) {
    energyCards = new List<Card3D>();
    nonEnergy = new List<Card3D>();
    
    foreach(Card3D card in allCards) {
      if(card.isEnergy) {
        energyCards.Add(card);
      }
      else {
        nonEnergy.Add(card);
      }
    }
    
    NoResultsDisplay(energyCards.Count);
  }

  public void FilterOnTrainers(List<Card3D> allCards, out List<Card3D> trainerCards, out List<Card3D> nonTrainer) {
    trainerCards = new List<Card3D>();
    nonTrainer = new List<Card3D>();

    foreach(Card3D card in allCards) {
      if(card.isTrainer) {
        trainerCards.Add(card);
      }
      else {
        nonTrainer.Add(card);
      }
    }
    
    NoResultsDisplay(trainerCards.Count);
  }

  public void FilterOnDaldedor(List<Card3D> allCards, out List<Card3D> daldedorCards, out List<Card3D> nonDaldedor) {
    daldedorCards = new List<Card3D>();
    nonDaldedor = new List<Card3D>();
    
    foreach(Card3D card in allCards) {
      if(card.isDaldedor) {
        daldedorCards.Add(card);
      }
      else {
        nonDaldedor.Add(card);
      }
    }
    
    NoResultsDisplay(daldedorCards.Count);
  }

  /// <summary>
  /// Shows the message for a count below 1 and hides it otherwise, so 0 shows it and 1 or more
  /// hides it; does nothing when no message is assigned.
  /// </summary>
  public void NoResultsDisplay(int cardCount) {
    if(noResultsMsg == null) { 
      return;
    }
    
    if(cardCount < 1) {
      noResultsMsg.Show();
      return;
    }

    noResultsMsg.Hide();
  }

  /// <summary>
  /// Cleans up the base, then the grid, then removes the category callback added in Setup.
  /// </summary>
  public override void Cleanup() {
    base.Cleanup();
    cardGrid.Cleanup();
    categorySelector.RemoveCategoryChangedCallback(OnCategorySelected);
  }
}
