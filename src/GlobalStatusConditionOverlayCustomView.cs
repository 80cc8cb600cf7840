/*
 * Abstract view for the global status effects overlay: Setup builds the display from positive and
 * negative effect lists, and Refresh replaces those lists in place.
 */
using LANNOLIX.Commands;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

public abstract class GlobalStatusConditionOverlayCustomView : BattleMenuCustomView
{
    public abstract void Setup(GlobalStatusEffectsOverlay parentOverlay, List<CardDescriptionModalOption.CardDescriptionSetupData> positiveEffects, List<CardDescriptionModalOption.CardDescriptionSetupData> negativeEffects);
    public abstract void Refresh(List<CardDescriptionModalOption.CardDescriptionSetupData> positiveEffects, List<CardDescriptionModalOption.CardDescriptionSetupData> negativeEffects);
}
