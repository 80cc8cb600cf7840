/*
 * Shows the odds for one booster. Activate stores the booster config id, and OnActivate starts a
 * coroutine that fetches that config document, checks it holds a parseable "booster" entry, loads
 * the expansion logo and spawns one pooled row per card slot. Deactivating returns every row, and
 * each row's rate entries, to the same pool, so the screen can be reopened for another booster. A
 * static helper opens the configured odds web page.
 */
using System.Threading.Tasks;
using SharedLogicUtils.Config.Models;
using SharedLogicUtils.source.Booster;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using LANNOLIX.Coroutines;
using LANNOLIX.GameSettings;
using LANNOLIX.Localization;
using SharedLogicUtils;
using SharedLogicUtils.DataTypes;

public class BoosterDropRatesScreenController : OverlayScreenGroup
{
    public const string manifestKey = "booster-compendium_0.0";
    public const string manifestVersion = "0.0";

    [Header("References")]
    public ExpansionLogoLoader expansionLogoLoader;
    public Transform cardRowHolder;
    public LocText boosterCountTxt;

    public int cardRowTemplateIndex;

    private List<DropRateCardRowController> cardRows = new();
    private string boosterDefinitionId;

    #region Unity Message Handling

    protected override void Start()
    {
        Deactivate();
    }

    #endregion

    #region External Functions

    /// <summary>
    /// The id has to be stored before base.Activate, because OnActivate reads it to start loading.
    /// </summary>
    public void Activate(string boosterDefinitionId)
    {
        this.boosterDefinitionId = boosterDefinitionId;
        base.Activate();
    }

    public override void OnActivate()
    {
        base.OnActivate();

        AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(LoadBoosterDropTable(boosterDefinitionId));
    }

    public override void OnDeActivate()
    {
        base.OnDeActivate();

        // Rows go back to the pool on every close; without this, reopening would add a second set
        // of rows under the holder.
        Destroy();
    }

    #endregion

    #region Internal Functions

    private IEnumerator LoadBoosterDropTable(string boosterConfigId)
    {
        #region Get data

        Task<ConfigDocument> boosterAsync = ConfigManager.GetDocumentAsync
        (
            boosterConfigId,
            manifestVersion,
            (response) => { }
        );

        // Polls the task once per frame so the coroutine never blocks the main thread while the
        // document loads.
        while (!boosterAsync.IsCompleted)
        {
            yield return null;
        }

        // A failed fetch ends the coroutine quietly, leaving the screen with no rows and no logo.
        if (boosterAsync.Exception != null)
        {
            yield break;
        }

        ConfigDocument btDoc = boosterAsync.Result;

        #endregion

        #region Validation

        // Verify config can be parsed
        if (btDoc.keys == null || !btDoc.keys.ContainsKey("booster"))
        {
            yield break;
        }
        // A present key can still fail to convert; a null definition ends loading before anything
        // is drawn.
        btDoc.TryGetValue("booster", out BoosterDefinition boosterDefinition);
        if (boosterDefinition == null)
        {
            yield break;
        }

        #endregion

        #region Display data

        //Load Booster Logo
        expansionLogoLoader.Load(boosterDefinition.expansionId);

        //Display the card rows
        yield return SpawnBoosterRarities(boosterDefinition);

        #endregion
    }

    private IEnumerator SpawnBoosterRarities(BoosterDefinition boosterDefinition)
    {
        //Determine num cards in booster
        boosterCountTxt.SetTextByIDFormat("shop_odds_disclosure_cards_per_pack", boosterDefinition.entries.Count.ToString()); 
        //Display Perc
        int cardI = 0;
        // One row per entry, numbered from 1 by SpawnCardRow; for example, five entries give a
        // count text of 5 and rows titled 1 to 5.
        foreach (BoosterEntry cardRowData in boosterDefinition.entries)
        {
            cardRows.Add(SpawnCardRow(cardI, cardRowData));
            cardI++;
        }
        
        yield return null;
    }

    private void Destroy()
    {
        foreach (DropRateCardRowController card in cardRows)
        {
            // Each row first returns its own rate entries to the pool, then the row itself goes
            // back.
            card.Destroy();
            ResourceManager.instance.offeringRatesResources.DespawnPrefabAndReturnToPool(card.transform);
        }
        cardRows.Clear();
    }

    private DropRateCardRowController SpawnCardRow(int cardIndex, BoosterEntry entry)
    {
        // Rows come from a shared prefab pool, picked by cardRowTemplateIndex, and are parented
        // under cardRowHolder in spawn order.
        DropRateCardRowController cardRow = ResourceManager.instance.offeringRatesResources.SpawnPrefab<DropRateCardRowController>(cardRowTemplateIndex, cardRowHolder);
        cardRow.Init(cardIndex + 1, entry);
        return cardRow;
    }

    public void OnClickBoosterOdds()
    {
        GoToBoosterOddsWebsite();
    }

    public static void GoToBoosterOddsWebsite()
    {
        // A missing or empty setting makes the button do nothing rather than open an empty
        // address.
        string boosterOddsUrl = GameSettingsEndpoint.instance.GetValue("boosteroddsurl", "");
        
        if (string.IsNullOrEmpty(boosterOddsUrl))
        {
            return;
        }
        
        Application.OpenURL(boosterOddsUrl);
    }

    #endregion
}
