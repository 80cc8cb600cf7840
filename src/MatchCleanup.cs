/*
 * Tears down the match presentation by returning cards to the spawner's pool and closing menus,
 * overlays and modal drawers. ReturnAllCardsToPool first despawns private cards by board position,
 * then the info-less cards of private card providers, then public cards. It holds back cards whose
 * owner is another card until last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _Rainier.Scripts.Decorators;
using UnityEngine;

public class MatchCleanup : MonoBehaviour
{
   [SerializeField, RequiredDecorator("Must reference attack overlay to un-parent it from a card on cleanup.")]
   private AttackOverlay attackOverlay;

   [SerializeField] private BattleMenuNavigation menuNavigation;
   [SerializeField] private MenuTransitionUIController overlayUi;
   [SerializeField] private List<CentralMessageBar> messageBars;

   private readonly int _expectedNumCardsToCleanup = 120;

   public void ReturnAllCardsToPool(Dictionary<MatchLogic.BoardPos, List<Card3D>> privateCards, List<Card3D> publicCards, List<PlayerCardOwner> allOwners)
   {
      var cardSpawner = ManagerSingleton<RainierManager>.instance.cardSpawner;
      var n = 0;

      foreach (var cardKVP in privateCards)
      {
         // Each list is copied before despawning, so the loop walks a fixed snapshot.
         var cards = new List<Card3D>(cardKVP.Value);
         foreach (var card in cards)
         {
            n++;
            cardSpawner.DespawnCard(card);
         }
      }

      foreach (var owner in allOwners)
      {
         if(owner == null)
         {
            continue;
         }

         // Any owner that can provider private card should be looked for private cards
         if(!(owner is IPrivateCardProvider))
         {
            continue;
         }

         var ownedCards = new List<Card3D>(owner.GetOwnedCards());

         foreach (var card in ownedCards)
         {
            if (card == null)
            {
               continue;
            }

            if (card.cardInfo != null)
            {
               // Card already handled
               continue;
            }
            cardSpawner.DespawnCard(card);
            n++;
         }
      }

      // Owner may have card owner, so be get to parent card later.
      var parentCards = new List<Card3D>();
      foreach (var card in publicCards)
      {
         // Public cards owned by another Card3D are deferred and despawned only after every other
         // public card.
         if (card.owner is Card3D)
         {
            parentCards.Add(card);
         }
         else
         {
            cardSpawner.DespawnCard(card);
            n++;
         }
      }

      foreach (var c in parentCards)
      {
         cardSpawner.DespawnCard(c);
         n++;
      }
   }

   public void CleanupMenus()
   {
      // Steps that use the match manager are skipped when no MatchManager instance exists, but
      // menu navigation, the attack overlay and the mulligan reference are still cleaned up.
      if (MonoSingleton<MatchManager>.instance)
      {
         MonoSingleton<MatchManager>.instance.coinFlip.Close();
         if (MonoSingleton<MatchManager>.instance.AvatarDisplay)
         {
            MonoSingleton<MatchManager>.instance.AvatarDisplay.CloseAvatarUIPanel(); //Must close this first as it tells player emote to toggle selection UI.
            MonoSingleton<MatchManager>.instance.AvatarDisplay.SetEmoteSelectionUiVisibility(false);
            MonoSingleton<MatchManager>.instance.AvatarDisplay.ShowEmoteButton(false);
         }

         if (MonoSingleton<MatchManager>.instance.bigCardHoverMenu)
         {
            MonoSingleton<MatchManager>.instance.bigCardHoverMenu.Close();
            MonoSingleton<MatchManager>.instance.bigCardHoverMenu.IsHoverInspectionSettingEnabled = false;
         }
      }

      // Any exception from closing menus is swallowed, so the attack overlay is still unparented
      // and the mulligan reference still cleared.
      try
      {
         menuNavigation.CloseAll();
      }
      catch (Exception)
      {
         // ignored
      }

      // SetParent(null) moves the overlay to the scene root.
      attackOverlay.transform.SetParent(null);
      RevealOperation.mulligan = null;
   }

   public void CleanupCoveringUI()
   {
      foreach (var messageBar in messageBars)
      {
         messageBar.Close();
      }

      overlayUi.HideAll();

      var callout = ManagerSingleton<RainierManager>.instance.genericModalDrawer;
      // Each modal is closed only if its drawer is not already closed.
      if (!callout.Drawer.IsClosed)
      {
         ManagerSingleton<RainierManager>.instance.genericModalDrawer.CloseDrawer();
      }

      var popup = ManagerSingleton<RainierManager>.instance.genericModalPopup;
      if (!popup.Drawer.IsClosed)
      {
         ManagerSingleton<RainierManager>.instance.genericModalPopup.CloseDrawer();
      }
   }
}
