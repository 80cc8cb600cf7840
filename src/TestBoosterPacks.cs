/*
 * Loads a booster rarity breakdown from a JSON text asset and builds random card packs from it.
 * ConstructPack picks the requested number of distinct entries from each rarity list, capped at
 * that list's size. It queues the commons first, then the uncommons, then the rares.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Random = UnityEngine.Random;

public class TestBoosterPacks : MonoBehaviour
{
    [SerializeField] private TextAsset sm9BoosterDefnitionFile;

    public BoosterRarityBreakdown sm9RaritySplit { get; private set; }

    public void Initialize()
    {
        // Must be called before sm9RaritySplit is read; the property stays null until then.
        sm9RaritySplit = JsonConvert.DeserializeObject<BoosterRarityBreakdown>(sm9BoosterDefnitionFile.text);
    }
}

[Serializable]
public class BoosterRarityBreakdown
{
    public string[] common;
    public string[] uncommon;
    public string[] rare;

    public Queue<string> ConstructPack(int numCommon, int numUncommon, int numRare)
    {
        // Capping the counts means a request for 5 commons from a 3-entry list yields all 3, in
        // random order.
        numCommon = Mathf.Min(numCommon, common.Length);
        numUncommon = Mathf.Min(numUncommon, uncommon.Length);
        numRare = Mathf.Min(numRare, rare.Length);

        List<int> commons = GetRandomIndexPool(common.Length - 1, numCommon);
        List<int> uncommons = GetRandomIndexPool(uncommon.Length - 1, numUncommon);
        List<int> rares = GetRandomIndexPool(rare.Length - 1, numRare);

        Queue<string> cards = new Queue<string>();
        foreach (int i in commons)
        {
            cards.Enqueue(common[i]);
        }
        foreach (int i in uncommons)
        {
            cards.Enqueue(uncommon[i]);
        }
        foreach (int i in rares)
        {
            cards.Enqueue(rare[i]);
        }

        return cards;
    }

    public static List<int> GetRandomIndexPool(int maxVal, int numElements)
    {
        // Asking for more indices than exist returns an empty list, not a partial one.
        // ConstructPack caps its counts first, so it never takes this path.
        if (numElements > maxVal + 1)
        {
            return new List<int>();
        }

        int totAmt = maxVal + 1;

        List<int> indexes = new List<int>();
        while (indexes.Count < numElements)
        {
            // The integer Random.Range excludes its upper bound, so i falls in 0..maxVal. Any
            // repeated index is drawn again, which keeps the picks distinct but needs more retries
            // as the pool fills.
            int i = Random.Range(0, totAmt);
            while (indexes.Contains(i))
            {
                i = Random.Range(0, totAmt);
            }
            indexes.Add(i);
        }

        return indexes;
    }
}
