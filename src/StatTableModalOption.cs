/*
 * Turns lists of cards into grouped count tables and shows them in a modal.
 * CompileOneRowStatGroups and CompileTwoRowStatGroups sort cards into Daldedor by energy type,
 * trainers by format and energy by type, producing StatGroupData with one or two counts per row.
 * Setup shows optional column names and spawns one PileStatGroup per group. It passes each group's
 * returned light/dark flag into the next, so banding runs unbroken down the table. Cleanup
 * destroys the spawned groups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using LANNOLIX.Localization;
using Random = UnityEngine.Random;

/// <summary>
/// One titled section of a table, whose rows each carry a name and a list of counts.
/// </summary>
public class StatGroupData
{
    public string GroupName;
    public List<StatRowData> Rows;

    public StatGroupData(string name, List<StatRowData> rows)
    {
        this.GroupName = name;
        this.Rows = rows;
    }

    /// <summary>
    /// Adds each row's own RowData list rather than a copy, in the same order as GetRowNames, so
    /// that index i pairs a name with its counts.
    /// </summary>
    public List<List<int>> GetRowArray()
    {
        List<List<int>> rows = new List<List<int>>();
        foreach (var row in Rows)
        {
            rows.Add(row.RowData);
        }
        return rows;
    }

    public List<string> GetRowNames()
    {
        List<string> rowNames = new List<string>();
        foreach (var row in Rows)
        {
            rowNames.Add(row.RowName);
        }
        return rowNames;
    }
}

/// <summary>
/// A single table row: a label and one count per column.
/// </summary>
public class StatRowData
{
    public string RowName;
    public List<int> RowData;

    public StatRowData(string rowName, List<int> rowData)
    {
        this.RowName = rowName;
        this.RowData = rowData;
    }
}


public class StatTableModalOption : ModalDrawerOption
{
    /// <summary>
    /// Carries everything Setup needs: the groups to show, how many value columns each row has, and
    /// whether to show a column name panel with those names.
    /// </summary>
    public class StatTableSetupData : ModalOptionSetupData
    {
        public bool ShowColumnNames;
        public List<StatGroupData> StatGroups;
        public int NumColumns;
        public List<string> ColumnNames;

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.StatTable;
        }

        public StatTableSetupData(List<StatGroupData> groups, int numColumns, bool showColumnNames, List<string> columnNames)
        {
            this.StatGroups = groups;
            this.NumColumns = numColumns;
            this.ShowColumnNames = showColumnNames;
            this.ColumnNames = columnNames;
        }
    }


    [SerializeField] private PileStatGroup statGroupPrefab;
    [SerializeField] private RectTransform contentParent;
    [SerializeField] private GameObject columnNamePanel;
    [SerializeField] private List<TextMeshProUGUI> columnNames;

    private List<PileStatGroup> SpawnedGroups = new List<PileStatGroup>();

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);
        if (setupData is StatTableSetupData statData)
        {
            // The first group starts light; after that, each group's return value carries the band
            // on to the next.
            bool lightBG = true;

            SetupColumnNamePanel(statData);

            //Setup sidebar columns
            //Find entries for given x value in all daldedor, then trainers, then energy
            foreach (StatGroupData rowCountSet in statData.StatGroups)
            {
                // Setup appends to SpawnedGroups without clearing it, so Cleanup must run before
                // the option is reused.
                PileStatGroup statTallySet = Instantiate(this.statGroupPrefab, this.contentParent);
                SpawnedGroups.Add(statTallySet);
                lightBG = statTallySet.SetupStatGroup(rowCountSet.GroupName, rowCountSet.GetRowNames(), rowCountSet.GetRowArray(), statData.NumColumns, lightBG);
            }
        }
    }

    private void SetupColumnNamePanel(StatTableSetupData statData)
    {
        // The panel is hidden when names are off, and the entries inside it are then left as they
        // were.
        this.columnNamePanel.SetActive(statData.ShowColumnNames);
        if (statData.ShowColumnNames)
        {
            int i = 0;
            // NumColumns must not exceed either columnNames or ColumnNames, or the indexing
            // throws. The remaining name slots are hidden.
            for (; i < statData.NumColumns; i++)
            {
                this.columnNames[i].gameObject.SetActive(true);
                this.columnNames[i].text = statData.ColumnNames[i];
            }
            for (; i < this.columnNames.Count; i++)
            {
                this.columnNames[i].gameObject.SetActive(false);
            }
        }
    }

    public override void Cleanup()
    {
        base.Cleanup();
        // Only the group objects spawned by Setup are destroyed; the list is then emptied for the
        // next Setup.
        foreach (PileStatGroup group in SpawnedGroups) {
            Destroy(group.gameObject);
        }
        SpawnedGroups.Clear();
    }

    /// <summary>
    /// Builds three single-column groups of Daldedor by energy type, trainers by format and energy
    /// by type. Cards in none of these categories are skipped.
    /// </summary>
    public static List<StatGroupData> CompileOneRowStatGroups(List<Card3D> cards)
    {
        // Capacity 3 matches the three groups that are always added.
        List<StatGroupData> statRows = new List<StatGroupData>(3);

        //We build daldedor-by-type, trainers-by-type, and energy-by-type data.
        Dictionary<EnergyType, int> daldedorTypeCounts = new Dictionary<EnergyType, int>();
        Dictionary<CardFormat, int> trainerTypeCounts = new Dictionary<CardFormat, int>();
        Dictionary<EnergyType, int> energyTypeCounts = new Dictionary<EnergyType, int>();
        int specialEnergyCount = 0;

        foreach (Card3D card in cards)
        {
            // The else-if order gives each card one category: a card flagged as Daldedor is never
            // also counted as a trainer or an energy.
            if (card.isDaldedor)
            {
                if (daldedorTypeCounts.ContainsKey(card._energyType))
                {
                    daldedorTypeCounts[card._energyType] += 1;
                }
                else
                {
                    daldedorTypeCounts.Add(card._energyType, 1);
                }
            }
            else if (card.isTrainer)
            {
                if (trainerTypeCounts.ContainsKey(card.cardInfo.cardFormat))
                {
                    trainerTypeCounts[card.cardInfo.cardFormat] += 1;
                }
                else
                {
                    trainerTypeCounts.Add(card.cardInfo.cardFormat, 1);
                }
            }
            else if (card.isEnergy)
            {
                // Special energy is tallied in a single number rather than by type, and becomes
                // its own row only if that number is positive.
                if (card.cardInfo.cardFormat == CardFormat.SpecialEnergy)
                {
                    specialEnergyCount += 1; //We lump all special energies together
                }
                else if (energyTypeCounts.ContainsKey(card._energyType))
                {
                    energyTypeCounts[card._energyType] += 1;
                }
                else
                {
                    energyTypeCounts.Add(card._energyType, 1);
                }
            }
        }

        //Build rows from that data
        Dictionary<EnergyType, int>.KeyCollection daldedorKeys = daldedorTypeCounts.Keys;
        Dictionary<CardFormat, int>.KeyCollection trainerKeys = trainerTypeCounts.Keys;
        Dictionary<EnergyType, int>.KeyCollection energyKeys = energyTypeCounts.Keys;

        List<StatRowData> daldedorRows = new List<StatRowData>();
        List<StatRowData> trainerRows = new List<StatRowData>();
        List<StatRowData> energyRows = new List<StatRowData>();
        // Each row holds a one-element list, and rows follow the dictionary's enumeration order
        // rather than enum order.
        foreach (EnergyType key in daldedorKeys)
        {
            daldedorRows.Add(new StatRowData(key.ToString(), new List<int>() { daldedorTypeCounts[key] }));
        }
        foreach (CardFormat key in trainerKeys)
        {
            trainerRows.Add(new StatRowData(GetTrainerTypeString(key), new List<int>() { trainerTypeCounts[key] }));
        }
        foreach (EnergyType key in energyKeys)
        {
            energyRows.Add(new StatRowData(key.ToString(), new List<int>() { energyTypeCounts[key] }));
        }
        if (specialEnergyCount > 0)
        {
            energyRows.Add(new StatRowData("Special Energy", new List<int>() { specialEnergyCount }));
        }

        // All three groups are added even when empty. An empty group then takes PileStatGroup's
        // empty path, a header with zero totals that can't be expanded.
        statRows.Add(new StatGroupData("Daldedor", daldedorRows));
        statRows.Add(new StatGroupData("Trainers", trainerRows));
        statRows.Add(new StatGroupData("Energy", energyRows));
        return statRows;
    }

    /// <summary>
    /// Counts two card lists side by side, so every row holds [countA, countB], two columns in the
    /// table.
    /// </summary>
    public static List<StatGroupData> CompileTwoRowStatGroups(List<Card3D> cardsA, List<Card3D> cardsB)
    {
        List<StatGroupData> statRows = new List<StatGroupData>(3);

        //A
        Dictionary<EnergyType, int> daldedorTypeCountsA = new Dictionary<EnergyType, int>();
        Dictionary<CardFormat, int> trainerTypeCountsA = new Dictionary<CardFormat, int>();
        Dictionary<EnergyType, int> energyTypeCountsA = new Dictionary<EnergyType, int>();
        int specialEnergyCountA = 0;

        //B
        Dictionary<EnergyType, int> daldedorTypeCountsB = new Dictionary<EnergyType, int>();
        Dictionary<CardFormat, int> trainerTypeCountsB = new Dictionary<CardFormat, int>();
        Dictionary<EnergyType, int> energyTypeCountsB = new Dictionary<EnergyType, int>();
        int specialEnergyCountB = 0;

        //Fill our dicts in
        CountCardCategories(cardsA, daldedorTypeCountsA, trainerTypeCountsA, energyTypeCountsA, ref specialEnergyCountA);
        CountCardCategories(cardsB, daldedorTypeCountsB, trainerTypeCountsB, energyTypeCountsB, ref specialEnergyCountB);


        //Merge into 2-row dictionaries
        Dictionary<EnergyType, List<int>> mergedDaldedorTypeCounts = MergeDictionaryCounts(daldedorTypeCountsA, daldedorTypeCountsB);
        Dictionary<CardFormat, List<int>> mergedTrainerTypeCounts = MergeDictionaryCounts(trainerTypeCountsA, trainerTypeCountsB);
        Dictionary<EnergyType, List<int>> mergedEnergyTypeCounts = MergeDictionaryCounts(energyTypeCountsA, energyTypeCountsB);


        //Write our rows
        Dictionary<EnergyType, List<int>>.KeyCollection daldedorKeys = mergedDaldedorTypeCounts.Keys;
        Dictionary<CardFormat, List<int>>.KeyCollection trainerKeys = mergedTrainerTypeCounts.Keys;
        Dictionary<EnergyType, List<int>>.KeyCollection energyKeys = mergedEnergyTypeCounts.Keys;

        List<StatRowData> daldedorRows = new List<StatRowData>();
        List<StatRowData> trainerRows = new List<StatRowData>();
        List<StatRowData> energyRows = new List<StatRowData>();

        foreach (EnergyType key in daldedorKeys)
        {
            daldedorRows.Add(new StatRowData(key.ToString(), mergedDaldedorTypeCounts[key]));
        }

        foreach (CardFormat key in trainerKeys)
        {
            trainerRows.Add(new StatRowData( GetTrainerTypeString(key), mergedTrainerTypeCounts[key]));
        }

        foreach (EnergyType key in energyKeys)
        {
            energyRows.Add(new StatRowData(key.ToString(), mergedEnergyTypeCounts[key]));
        }

        // The special energy row appears if either side has any, with a 0 for the side that has
        // none.
        if(specialEnergyCountA > 0 || specialEnergyCountB > 0) {
            energyRows.Add(new StatRowData("Special Energy", new List<int>() { specialEnergyCountA, specialEnergyCountB }));
        }

        statRows.Add(new StatGroupData("Daldedor", daldedorRows));
        statRows.Add(new StatGroupData("Trainers", trainerRows));
        statRows.Add(new StatGroupData("Energy", energyRows));
        return statRows;
    }

    /// <summary>
    /// Keys from A come first with B's count or 0; keys only in B follow as [0, countB]. A with
    /// Fire 3 and B with Fire 1 and Water 2 gives Fire [3,1] and Water [0,2].
    /// </summary>
    private static Dictionary<T, List<int>> MergeDictionaryCounts<T>(Dictionary<T, int> listA, Dictionary<T, int> listB){
        Dictionary<T, List<int>> mergedDict = new Dictionary<T, List<int>>();      
        foreach(T key in listA.Keys){ // if the element is in A and in B
            mergedDict.Add(key, new List<int>(){
                listA[key],
                listB.ContainsKey(key) ? listB[key] : 0
            });
        }
        foreach(T key in listB.Keys){ //if in B but not A
            if(!mergedDict.ContainsKey(key)){
                mergedDict.Add(key, new List<int>(){
                    0,
                    listB[key]
                });
            }
        }
        return mergedDict;
    }

    /// <summary>
    /// Adds to the dictionaries and counter the caller passes in, using the same category rules as
    /// CompileOneRowStatGroups. Counts accumulate, so empty dictionaries and a zero counter give
    /// fresh totals.
    /// </summary>
    private static void CountCardCategories(List<Card3D> cards, 
        Dictionary<EnergyType, int> pkmnTypeCount, 
        Dictionary<CardFormat, int> trainerTypeCount, 
        Dictionary<EnergyType, int> energyTypeCount,
        ref int specialEnergyCount
    ){
        foreach(Card3D card in cards){
            if (card.isDaldedor)
            {
                if (pkmnTypeCount.ContainsKey(card._energyType))
                {
                    pkmnTypeCount[card._energyType] += 1;
                }
                else
                {
                    pkmnTypeCount.Add(card._energyType, 1);
                }
            }
            else if (card.isTrainer)
            {
                if (trainerTypeCount.ContainsKey(card.cardInfo.cardFormat))
                {
                    trainerTypeCount[card.cardInfo.cardFormat] += 1;
                }
                else
                {
                    trainerTypeCount.Add(card.cardInfo.cardFormat, 1);
                }
            }
            else if (card.isEnergy)
            {
                if (card.cardInfo.cardFormat == CardFormat.SpecialEnergy)
                {
                    specialEnergyCount += 1; //We lump all special energies together
                }
                else if (energyTypeCount.ContainsKey(card._energyType))
                {
                    energyTypeCount[card._energyType] += 1;
                }
                else
                {
                    energyTypeCount.Add(card._energyType, 1);
                }
            }
        }
    }


    /// <summary>
    /// Maps the four trainer formats to display labels; any other format gets the fallback string.
    /// </summary>
    public static string GetTrainerTypeString(CardFormat format)
    {
        switch (format)
        {
            case CardFormat.Item:
                return "Item";
            case CardFormat.Supporter:
                return "Supporter";
            case CardFormat.Tool:
                return "Tool";
            case CardFormat.Stadium:
                return "Stadium";
            default:
                return "Not a trainer!";
        }
    }
}
