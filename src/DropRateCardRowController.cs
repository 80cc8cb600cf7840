/*
 * Builds one row of the odds screen for a single card slot: a numbered title and one pooled rate
 * entry per drop table chance, with an extra message when small chances are folded away.
 */
using System.Collections.Generic;
using SharedLogicUtils.source.Booster;
using LANNOLIX.Localization;
using UnityEngine;
using SharedLogicUtils;

public class DropRateCardRowController : MonoBehaviour
{
    public LocText titleTxt;
    public Transform dropRateHolder;
    public int rarityTemplateI;
    public GameObject additionalRarityMessage;

    private List<DropRateController> dropRates = new();

    public void Init(int cardCount, BoosterEntry dropRateEntry)
    {
        //Set title
        titleTxt.SetTextByIDFormat("shop_odds_disclosure_card_num", cardCount);

        //Create and see individual exact rarity drops
        int rateI = 0;
        int numItemsUnderAThousandthOfOnePercent = 0;
        // Only rows numbered 1 to 3 fold chances below 0.01 into the extra message; later rows
        // list every chance.
        bool doHackForDisplayingAdditionalRate = cardCount < 4;
        foreach (DropTableChance dropRateData in dropRateEntry.dropTables)
        {
            if (dropRateData.chance < 0.01f && doHackForDisplayingAdditionalRate)
            {
                numItemsUnderAThousandthOfOnePercent++;
            }
            else
            {
                // firstItem follows the position in the full list, so when the first chance was
                // folded away no shown entry gets it.
                dropRates.Add(CreateRate(dropRateData, rateI == 0));
            }
                
            rateI++;
        }
        
        additionalRarityMessage?.SetActive(numItemsUnderAThousandthOfOnePercent > 0);
        
        if (numItemsUnderAThousandthOfOnePercent > 0)
        {
            // Moving the message last keeps it below the rate entries spawned above it.
            additionalRarityMessage?.transform.SetAsLastSibling();
        }
    }

    public void Destroy()
    {
        foreach (DropRateController rate in dropRates)
        {
            ResourceManager.instance.offeringRatesResources.DespawnPrefabAndReturnToPool(rate.transform);
        }
        dropRates.Clear();
    }

    public DropRateController CreateRate(DropTableChance dropRateData, bool firstItem)
    {
        DropRateController rate = ResourceManager.instance.offeringRatesResources.SpawnPrefab<DropRateController>(rarityTemplateI, dropRateHolder);
        rate.Init(dropRateData, firstItem);
        return rate;
    }
}
