using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MatchLogic;
using System.Linq;
using System.Text;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class BIO_Group_PlayerInfo : MonoBehaviour
{
    #region Fields
    [SerializeField]
    private VerticalLayoutGroup sidebarLayout = null;
    [SerializeField]
    private BIO_TurnIndicator turnIndicator = null;
    [SerializeField]
    private BIO_PrizeCounter prizeCounter = null;
    [SerializeField]
    private BIO_BoardStatusIndicator boardStatusIndicator = null;
    [SerializeField]
    private List<BIO_OptionalSidebarElement> optionalSidebarElements = null;
    private Dictionary<string, BIO_OptionalSidebarElement> optionalElementMap = null;
    #endregion

    #region Properties
    public BIO_TurnIndicator TurnIndicator
    {
        get
        {
            return turnIndicator;
        }
    }
    public BIO_PrizeCounter PrizeCounter
    {
        get
        {
            return prizeCounter;
        }
    }
    public BIO_PlayerClock PlayerClock
    {
        get
        {
            return GetOptionalElement(SidebarConfigHelper.MatchTimerKey) as BIO_PlayerClock;
        }
    }
    public BIO_SingleUseActionIndicator GxIndicator
    {
        get
        {
            return GetOptionalElement(SidebarConfigHelper.GXAttackTokenKey) as BIO_SingleUseActionIndicator;
        }
    }
    public BIO_SingleUseActionIndicator VStarPowerIndicator 
    {
        get
        {
            return GetOptionalElement(SidebarConfigHelper.VStarPowerTokenKey) as BIO_SingleUseActionIndicator;
        }
    }
    public BIO_BoardStatusIndicator BoardStatusIndicator
    {
        get
        {
            return boardStatusIndicator;
        }
    }
    #endregion

    #region Methods
    public BIO_OptionalSidebarElement GetOptionalElement(string elementName)
    {
        if(optionalElementMap == null)
        {
            SetupOptionalElementMap();
        }
        BIO_OptionalSidebarElement element = null;
        bool hasElement = optionalElementMap.TryGetValue(elementName, out element);
        if (hasElement)
        {
            return element;
        }
        LogMissingEntryError(elementName);
        return null;
    }

    public void SetupPlayerSidebarForMatch(GameplayType gameType, GameMode matchFormat)
    {
        foreach(BIO_SidebarElement element in AllElements())
        {
            element.Initialize();
        }

        var playerClock = GetOptionalElement(SidebarConfigHelper.MatchTimerKey);
        playerClock?.SetElementVisibility(true);

        List<string> visibleElements;
        if(SidebarConfigHelper.VisibleSingleUseActionsPerMode.TryGetValue(matchFormat, out visibleElements))
        {
            SetupOptionalElementVisibility(visibleElements);
        } else
        {
            ShowAllOptionalElements(matchFormat);
        }
        sidebarLayout.CalculateLayoutInputVertical();
        LayoutRebuilder.ForceRebuildLayoutImmediate(sidebarLayout.transform as RectTransform);
    }

    private void SetupOptionalElementVisibility(List<string> visibleElementKeys)
    {
        foreach(BIO_OptionalSidebarElement element in optionalSidebarElements)
        {
            if(element)
            {
                element.SetElementVisibility(visibleElementKeys.Contains(element.OptionKey) || element.OptionKey == SidebarConfigHelper.MatchTimerKey);
            }
        }
    }

    public void ToggleSingleUseTokenFlipStatus(string elementKey, bool isUsable)
    {
        var element = GetOptionalElement(elementKey);
        if(element == null)
        {
            return;
        }
        if(!element.IsInUse)
        {
            return;
        }
        if(!(element is BIO_SingleUseActionIndicator actionIndicator))
        {
            return;
        }

        actionIndicator.SetActionUsabilityAppearance(isUsable);
    }

    private IEnumerable<BIO_SidebarElement> AllElements()
    {
        yield return turnIndicator;
        yield return prizeCounter;
        yield return boardStatusIndicator;
        foreach(BIO_OptionalSidebarElement element in optionalSidebarElements)
        {
            yield return element;
        }
    }

    private void ShowAllOptionalElements(MatchLogic.GameMode matchFormat)
    {
        foreach(var element in optionalSidebarElements)
        {
            element.SetElementVisibility(true);
        }
    }

    private void SetupOptionalElementMap()
    {
        optionalElementMap = new Dictionary<string, BIO_OptionalSidebarElement>();
        foreach (BIO_OptionalSidebarElement element in optionalSidebarElements)
        {
            optionalElementMap[element.OptionKey] = element;
        }
    }
    private void LogMissingEntryError(string elementName)
    {
        StringBuilder errBuilder = new StringBuilder();
        foreach(BIO_OptionalSidebarElement element in optionalSidebarElements)
        {
            errBuilder.AppendLine($"{element.OptionKey} : '{element.name}' ({element.GetType()})");
        }
    }
    #endregion
}
public static class SidebarConfigHelper
{
    public static readonly string VStarPowerTokenKey = "VStar";
    public static readonly string GXAttackTokenKey = "GX";
    public static readonly string MatchTimerKey = "Clock";
    public static readonly MatchLogic.MetaDataKey[] AllSingleUseMetaDataKeys = new MatchLogic.MetaDataKey[] { MatchLogic.MetaDataKey.GxAttackUsable, MatchLogic.MetaDataKey.initialVStarPowerUsable };
    public static Dictionary<MatchLogic.GameMode, List<string>> VisibleSingleUseActionsPerMode = new Dictionary<MatchLogic.GameMode, List<string>>() { { GameMode.Expanded, new List<string>() { VStarPowerTokenKey } }, { GameMode.Advanced, new List<string>() { GXAttackTokenKey, VStarPowerTokenKey } } };
    public static readonly Dictionary<MatchLogic.MetaDataKey, string> SingleUseKeysByMetaData = new Dictionary<MatchLogic.MetaDataKey, string>() { { MatchLogic.MetaDataKey.GxAttackUsable, SidebarConfigHelper.GXAttackTokenKey }, { MatchLogic.MetaDataKey.initialVStarPowerUsable, SidebarConfigHelper.VStarPowerTokenKey } };
    public static string GetSingleUseStringKeyForMetaDataKey(MatchLogic.MetaDataKey singleUseActionKey)
    {
        string key;
        if(SingleUseKeysByMetaData.TryGetValue(singleUseActionKey, out key))
        {
            return key;
        }
        return "";
    }
}
