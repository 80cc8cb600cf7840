using System;
using DG.Tweening;
using Eternal;
using EternalNarrativeFramework.Assets.Scripts.UI.Effects;
using Platform.Sdk.Models.DTO;
using Rainier.Client;
using Rainier.Deck.DeckValidation;
using Rainier.FTUE;
using Rainier.LiveOps.Prodigi;
using Rainier.MainMenu.NavMenu.NotificationBanner;
using Rainier.Match;
using Rainier.Progression;
using Rainier.UI;
using Rainier.UI.Filter;
using Rainier.UI.Main;
using Rainier.UI.UIElements.Toggle;
using Rainier.UI.Util;
using Rainier.UI.Wallet;
using Rainier.Wallet;
using Rainier.Wallet.View;
using SharedSDKUtils;
using SharedSDKUtils.DeckValidation;
using LANNOLIX.Commands;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Rainier.LiveOps.Paywall;
using LANNOLIX.Collections;

using Galadriel;

using Rainier;
using Rainier.AssetBundleSystem;
using Rainier.Match.Backend;


/// <summary>
/// Deck select entry that can show whether it is the selected one; the caller decides which entry
/// is selected and keeps at most one shown.
/// </summary>
public class ToggleableDeckSelectEntry : DeckSelectEntry
{
    [SerializeField] private GameObject selectionIndicator;

    /// <summary>
    /// Only toggles the indicator object; selection state itself is not stored here.
    /// </summary>
    public void UpdateSelectionIndicator(bool isSelected)
    {
        selectionIndicator.SetActive(isSelected);
    }
}
