/*
 * Turns localization IDs plus key/value parameter tuples into finished strings for selections and
 * status effects. The list-based overloads build a context from the tuples, resolving an action
 * display name through the current match and the card database. They then forward to the
 * context-based overloads, which delegate to an inner LANNOLIX DynamicStringProvider. That inner
 * provider reads static strings through the nested StaticStringProvider wrapper around
 * LocalizationManager and logs through the nested Logger. Status-effect strings also get an
 * EffectActionParamData built from the same parameters.
 */
using System;
using System.Collections.Generic;
using LANNOLIX.Localization;
using MatchLogic;
using RainierClientSDK;
using System.Linq;
using UnityEngine;

public class DynamicStringProvider : IDynamicStringProvider, IRainierDynamicStringProvider
{
    /// <summary>
    /// Inner provider that all string work is delegated to; it is built once in the constructor and
    /// never replaced.
    /// </summary>
    IDynamicStringProvider _dynamicStringProvider;
    IStaticStringProvider _staticStringProvider;
    /// <summary>
    /// Used only by GetActionInfo, to look up action rows by numeric source ID.
    /// </summary>
    CardDatabaseManager _cardDatabaseManager;

    public DynamicStringProvider(LocalizationManager localizationManager, CardDatabaseManager cardDatabaseManager)
    {
        _cardDatabaseManager = cardDatabaseManager;

        // StaticStringProvider throws ArgumentNullException on a null localizationManager, so a
        // null manager makes this constructor fail.
        _staticStringProvider = new StaticStringProvider(localizationManager);
        // The static provider must exist first because the inner provider takes it as a
        // constructor argument. Logger has empty methods, so anything the inner provider logs is
        // dropped.
        _dynamicStringProvider = new LANNOLIX.Localization.DynamicStringProvider(_staticStringProvider, new Logger());
    }

    public string UpdateSelectionLocStrings(string locId, IContextData contextData)
    {
        return _dynamicStringProvider.UpdateSelectionLocStrings(locId, contextData);
    }

    public string UpdateStatusEffectLocStrings(string locId, IEffectContextData contextData, IGetEffectActionParam getEffectActionParam)
    {
        return _dynamicStringProvider.UpdateStatusEffectLocStrings(locId, contextData, getEffectActionParam);
    }

    public string UpdateSelectionLocStrings(string locId, List<Tuple<string, string>> selectionParams)
    {
        // A null parameter list gives an empty string for every key looked up while the context is
        // built.
        IContextData contextData = CreateContextData(selectionParams);
        return UpdateSelectionLocStrings(locId, contextData);
    }

    public string UpdateStatusEffectLocStrings(string locId, MatchLogic.AppliedStatusEffect appliedStatusEffect, bool isPlayer1, List<Tuple<string, string>> effectParams)
    {
        IEffectContextData contextData = CreateEffectContextData(appliedStatusEffect, isPlayer1, effectParams);
        // The param data resolves its action by name from the context's stringVal, separately from
        // the action name already worked out for the context.
        EffectActionParamData getEffectActionParam = new EffectActionParamData(contextData.stringVal, effectParams);
        return UpdateStatusEffectLocStrings(locId, contextData, getEffectActionParam);
    }

    IContextData CreateContextData(IList<Tuple<string, string>> selectionParams)
    {
        // Keys are matched exactly and case-sensitively. The first matching tuple wins, and a
        // missing key or a null list gives an empty string.
        string actionCardGuid = selectionParams?.FirstOrDefault(x => x.Item1 == "action_card_guid")?.Item2 ?? "";
        string actionGuid = selectionParams?.FirstOrDefault(x => x.Item1 == "action_guid")?.Item2 ?? "";
        MatchAction matchAction = NetworkMatchController.currentMatchInfo.GetAction(actionGuid);
        CardInfo cardInfo = CardInfo.Get(actionCardGuid);
        // An action found in the current match by GUID supplies the source ID. The raw
        // action_sourceID parameter is used only when no such action is found.
        string actionSourceId = matchAction == null
            ? selectionParams?.FirstOrDefault(x => x.Item1 == "action_sourceID")?.Item2 ?? ""
            : matchAction.actionSourceID;
        string cardName = cardInfo?.cardName ?? "";
        string actionName = GetActionInfoName(selectionParams);
        return new ContextData(actionSourceId, actionName, cardName, selectionParams);
    }

    IEffectContextData CreateEffectContextData(MatchLogic.AppliedStatusEffect appliedStatusEffect, bool isPlayer1, IList<Tuple<string, string>> effectParams)
    {
        // appliedStatusEffect is dereferenced without a check, so it must be non-null.
        string effectStrVariable = appliedStatusEffect.strVal;
        int effectIntVariable = appliedStatusEffect.intVal;
        // The action name is tried first and the effect's string value is the fallback when it is
        // empty.
        string actionName = GetActionInfoName(effectParams);
        return new EffectContextData(String.IsNullOrEmpty(actionName) ? effectStrVariable : actionName, effectStrVariable, effectIntVariable, isPlayer1, effectParams);
    }

    private CardDatabase.DataAccess.CardActionDataRow GetActionInfo(MatchLogic.MatchAction action, IList<Tuple<string, string>> selectionParams)
    {
        // Same source ID rule as CreateContextData: the match action wins, and the action_sourceID
        // parameter is the fallback.
        string actionSourceID = action == null
            ? selectionParams?.FirstOrDefault(x => x.Item1 == "action_sourceID")?.Item2 ?? ""
            : action.actionSourceID;
        if (!String.IsNullOrEmpty(actionSourceID))
        {
            // The source ID must parse as an int here, because int.Parse throws on anything else.
            // An empty ID returns null without touching the database.
            return _cardDatabaseManager.TryGetActionFromDatabase(int.Parse(actionSourceID));
        }

        return null;
    }
    private string GetActionInfoName(IList<Tuple<string, string>> selectionParams)
    {
        string actionCardGuid = selectionParams?.FirstOrDefault(x => x.Item1 == "action_card_guid")?.Item2 ?? "";
        string actionGuid = selectionParams?.FirstOrDefault(x => x.Item1 == "action_guid")?.Item2 ?? "";
        MatchLogic.MatchAction matchAction = NetworkMatchController.currentMatchInfo.GetAction(actionGuid);
        CardInfo cardInfo = CardInfo.Get(actionCardGuid);
        string cardName = cardInfo?.cardName ?? "";
        // The name is chosen in this order: the row's own Name, then the row's parent card
        // localized name, then (with no row) the card name for action_card_guid, then empty.
        // Example: a row whose Name is empty and whose parent card is named X gives X.
        CardDatabase.DataAccess.CardActionDataRow actionInfo = GetActionInfo(matchAction, selectionParams);
        string actionName = "";
        if (actionInfo != null)
        {
            if (String.IsNullOrEmpty(actionInfo.Name))
            {
                actionName = actionInfo.ParentCard.LocalizedCardName;
            }
            else
            {
                actionName = actionInfo.Name;
            }
        }
        else
        {
            actionName = cardName;
        }
        return actionName;
    }
    /// <summary>
    /// Satisfies IDynamicStringLogger with empty methods, so every message and exception passed to
    /// it is discarded.
    /// </summary>
    class Logger : IDynamicStringLogger
    {
        public void Log(string message)
        {
        }

        public void LogError(string message)
        {
        }

        public void LogException(string message, Exception ex)
        {
        }

        public void LogException(Exception ex)
        {
        }

        public void LogWarning(string message)
        {
        }
    }
    /// <summary>
    /// Answers the inner provider's questions about the action behind a status effect, finding that
    /// action in the current match by name rather than by GUID. actionSourceID and actionType stay
    /// null when no action is found. actionType also stays null for action types other than attack
    /// and ability.
    /// </summary>
    class EffectActionParamData : IGetEffectActionParam
    {
        public bool hasAction { get; }

        public string actionSourceID { get; }

        public string actionType { get; }

        public string actionName { get; }

        public EffectActionParamData(string statusEffectActionName, IList<Tuple<string, string>> locParams)
        {
            // Unlike the other lookups, locParams is dereferenced directly and must be non-null. A
            // missing effectaction key gives an empty string.
            string actionTypeParam = locParams.FirstOrDefault(x => x.Item1 == "effectaction")?.Item2 ?? "";
            var matchAction = NetworkMatchController.currentMatchInfo.GetActionByName(statusEffectActionName);
            hasAction = matchAction != null;
            if (matchAction == null)
            {
                actionName = statusEffectActionName;
            }
            else
            {
                actionSourceID = matchAction.actionSourceID;
                // A non-numeric source ID leaves actionType unset and falls back to the status
                // effect's own name.
                if (int.TryParse(actionSourceID, out int actionSourceIDInt))
                {
                    // Reads the card database through the singleton, not the instance given to the
                    // outer class.
                    CardDatabase.DataAccess.CardActionDataRow actionInfo = ManagerSingleton<CardDatabaseManager>.instance.TryGetActionFromDatabase(actionSourceIDInt);
                    if (matchAction.actionType == MatchLogic.ActionType.attack)
                    {
                        // String.Replace rewrites every occurrence, so an effectaction of
                        // target_specific becomes target_specific_attack.
                        actionType = actionTypeParam.Replace("specific", "specific_attack");
                    }

                    if (matchAction.actionType == MatchLogic.ActionType.ability)
                    {
                        actionType = actionTypeParam.Replace("specific", "specific_ability");
                    }
                    // Name choice: with no database row the effect's name is kept; for action
                    // types other than attack and ability the parent card's localized name is
                    // used; attacks and abilities use the row's own Name.
                    if (actionInfo == null)
                    {
                        actionName = statusEffectActionName;
                    }
                    else if (matchAction.actionType != MatchLogic.ActionType.ability && matchAction.actionType != MatchLogic.ActionType.attack)
                    {
                        actionName = actionInfo.ParentCard.LocalizedCardName;
                    }
                    else
                    {
                        actionName = actionInfo.Name;
                    }
                }
                else
                {
                    actionName = statusEffectActionName;
                }
            }
        }
    }

    class StaticStringProvider : IStaticStringProvider
    {
        LocalizationManager _localizationManager;

        public StaticStringProvider(LocalizationManager localizationManager)
        {
            // Fails fast on a null manager, so later TryGetString and HasString calls can
            // dereference it without checks.
            if (null == localizationManager) throw new ArgumentNullException("localizationManager was null");
            _localizationManager = localizationManager;
        }

        public bool TryGetString(string resourceId, out string result)
        {
            return _localizationManager.TryGetString(resourceId, out result);
        }

        public bool HasString(string resourceId)
        {
            return _localizationManager.HasString(resourceId);
        }
    }
}
