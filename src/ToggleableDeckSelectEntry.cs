/*
 * Deck select entry with a serialized indicator object that is shown or hidden to match the
 * selection state passed to UpdateSelectionIndicator; the caller keeps that state.
 */
using System;
using DG.Tweening;
using Platform.Sdk.Models.DTO;
using Rainier.Deck.DeckValidation;
using SharedSDKUtils;
using SharedSDKUtils.DeckValidation;
using LANNOLIX.Commands;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using LANNOLIX.Collections;


using Rainier;


public class ToggleableDeckSelectEntry : DeckSelectEntry
{
    [SerializeField] private GameObject selectionIndicator;

    public void UpdateSelectionIndicator(bool isSelected)
    {
        selectionIndicator.SetActive(isSelected);
    }
}
