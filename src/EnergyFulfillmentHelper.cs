/*
 * Parses energy strings made of braced tokens into energy types, and matches attached energy
 * against an attack cost. Costs come from ConvertCostStringToList. Attachments come from
 * GetAttachedEnergyList, either directly or through the energyValue strings of selected card
 * entities. CalculateSatisfiedEnergy_Greedy first fills typed costs from single-type energy, then
 * from multi-type energy, and finally pours what is left into the Colorless cost, reporting one
 * bool per cost slot. EnergyFulfillmentStatus holds the running count for each type during that
 * pass.
 */
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using RainierClientSDK;
using UnityEngine;

public static class EnergyFulfillmentHelper {
    /// <summary>
    /// Unrecognised characters map to Unknown rather than failing.
    /// </summary>
    public static EnergyType EnergyCharToType(char c) {
        switch (c) {
            case '+':
                return EnergyType.Any;
            case 'C':
                return EnergyType.Colorless;
            case 'R':
                return EnergyType.Fire;
            case 'G':
                return EnergyType.Grass;
            case 'F':
                return EnergyType.Fighting;
            case 'W':
                return EnergyType.Water;
            case 'Y':
                return EnergyType.Lightning;
            case 'P':
                return EnergyType.Psychic;
            case 'D':
                return EnergyType.Darkness;
            case 'M':
                return EnergyType.Metal;
            case 'N':
                return EnergyType.Dragon;
            case 'L':
                return EnergyType.Fairy;
            default:
                return EnergyType.Unknown;
        }
    }

    /// <summary>
    /// Each braced token is one attached energy, and '|' separates the types it can stand for; only
    /// the first character of each type is read. Example: "{R}{G|W}" gives [[Fire], [Grass,
    /// Water]].
    /// </summary>
    public static List<List<EnergyType>> GetAttachedEnergyList(string attachedEnergy) {
        List<List<EnergyType>> attachedEnergyList = new List<List<EnergyType>>();
        string[] energyStrings = attachedEnergy.Split(new char[] { '{', '}' }, System.StringSplitOptions.RemoveEmptyEntries);
        var energyCharsToRemove = new char[] { '|' };

        foreach (string s in energyStrings) {
            List<EnergyType> currentListOfEnergy = new List<EnergyType>();
            string[] energyChars = s.Split(energyCharsToRemove, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string energyChar in energyChars) {
                currentListOfEnergy.Add(EnergyCharToType(energyChar[0]));
            }
            attachedEnergyList.Add(currentListOfEnergy);
        }

        return attachedEnergyList;
    }

    /// <summary>
    /// Colorless in the cost is a slot that any energy can fill. Example: a cost of Fire×2 and
    /// Colorless×1 against Fire, Fire, Fire and Grass|Water. The Fire cost takes two Fire, and the
    /// third Fire plus the unused Grass|Water make 2 extra. Colorless takes 1, so all three slots
    /// report true and extraEnergy is 1.
    /// </summary>
    public static List<KeyValuePair<EnergyType, bool>> CalculateSatisfiedEnergy_Greedy(List<KeyValuePair<EnergyType, int>> energyCost, List<List<EnergyType>> filledEnergy, out int extraEnergy) {

        Dictionary<EnergyType, int> singleFilledEnergy = new Dictionary<EnergyType, int>();
        List<List<EnergyType>> multiFilledEnergy = new List<List<EnergyType>>();
        SeparateSingleAndMultiFilledEnergies(filledEnergy, singleFilledEnergy, multiFilledEnergy);

        // Attached Colorless energy can only pay the Colorless cost, so it starts in the extra
        // pool.
        int numExtraEnergy = singleFilledEnergy.ContainsKey(EnergyType.Colorless) ? singleFilledEnergy[EnergyType.Colorless] : 0;

        List<EnergyFulfillmentStatus> workingFillStatus = GetFulfillmentStatusList(energyCost);

        EnergyFulfillmentStatus anyEnergyCostItem = null;

        // Seeded with Colorless so that attached Colorless energy, already counted above, is not
        // added to the pool a second time by the loop over singleFilledEnergy.Keys.
        List<EnergyType> singleCostEnergyTypes = new List<EnergyType>() { EnergyType.Colorless };

        foreach (EnergyFulfillmentStatus costItem in workingFillStatus) {
            if (costItem.Type == EnergyType.Colorless) {
                anyEnergyCostItem = costItem;
            } else {
                singleCostEnergyTypes.Add(costItem.Type);

                if (singleFilledEnergy.ContainsKey(costItem.Type)) {
                    // Clamped so a cost is never filled beyond what it needs; the surplus goes to
                    // the extra pool instead.
                    costItem.FillEnergy(Mathf.Min(costItem.NumNeeded, singleFilledEnergy[costItem.Type]));
                    if (singleFilledEnergy[costItem.Type] > costItem.NumNeeded) {
                        numExtraEnergy += singleFilledEnergy[costItem.Type] - costItem.NumNeeded;
                    }
                }
            }
        }

        foreach (EnergyType energyType in singleFilledEnergy.Keys) {
            if (!singleCostEnergyTypes.Contains(energyType)) {
                numExtraEnergy += singleFilledEnergy[energyType];
            }
        }

        // At this point, all single-type costs not satisfied and all single energy in excess is lumped into the numExtraEnergy counter. Now, we go over
        // any non-satisfied energy costs and see if any of the multi-filled energy can be used to satisfy it
        foreach (EnergyFulfillmentStatus costItem in workingFillStatus) {
            if (!costItem.IsFulfilled && !(costItem.Type == EnergyType.Colorless)) {
                // Each iteration consumes the first remaining multi-type energy that lists this
                // type, so cost items earlier in the list get first pick.
                for (int i = costItem.NumFilled; i < costItem.NumNeeded; i++) {
                    int energyIndexOfType = multiFilledEnergy.FindIndex((List<EnergyType> options) => { return options.Any((EnergyType option) => { return option == costItem.Type; }); });
                    // No remaining multi-type energy can pay this type, so the slot stays
                    // unfilled.
                    if (energyIndexOfType < 0) {
                        break;
                    }

                    costItem.FillEnergy(1);
                    multiFilledEnergy.RemoveAt(energyIndexOfType);
                }
            }
        }

        // At this point, any remaining multi energy can be applied to the Any energy cost if it exists
        numExtraEnergy += multiFilledEnergy.Count;

        int anyCount = 0;
        // anyCount stays 0 when there is no Colorless cost or nothing extra, so all extra energy
        // is reported back.
        if (anyEnergyCostItem != null && numExtraEnergy > 0) {
            anyCount = anyEnergyCostItem.NumNeeded;
            anyEnergyCostItem.FillEnergy(Mathf.Min(numExtraEnergy, anyCount));
        }

        // Example: 2 extra against a Colorless cost of 1 leaves 1. 1 extra against a cost of 3
        // would give -2, which the Max raises to 0.
        extraEnergy = Mathf.Max(0, numExtraEnergy - anyCount);

        return GetFinalFillStatus(workingFillStatus);
    }

    /// <summary>
    /// Counts how many times each type appears. Example: "{R}{R}{C}" gives Fire 2 and Colorless 1.
    /// </summary>
    public static List<KeyValuePair<EnergyType, int>> ConvertCostStringToList(string energyCostString) {
        var costStringDict = new Dictionary<EnergyType, int>();

        var energyCostsInString = energyCostString.Split(new char[] { '{', '}' }, System.StringSplitOptions.RemoveEmptyEntries);
        foreach (var energyChars in energyCostsInString) {
            EnergyType energyType = EnergyCharToType(energyChars[0]);
            if (!costStringDict.ContainsKey(energyType)) {
                costStringDict.Add(energyType, 1);
            } else {
                costStringDict[energyType]++;
            }
        }

        return costStringDict.ToList();
    }

    public static List<List<EnergyType>> GetAttachedEnergyFromSelectedEntityIDs(List<string> selectedEntities) {

        string builtAttachedEnergy = BuildAttachedEnergyStringFromEntityIDs(selectedEntities);

        return GetAttachedEnergyList(builtAttachedEnergy);
    }

    /// <summary>
    /// Concatenates each entity's energyValue string in selection order, so the result parses like
    /// a single attached-energy string.
    /// </summary>
    private static string BuildAttachedEnergyStringFromEntityIDs(List<string> selectedEntities) {

        System.Text.StringBuilder builtString = new System.Text.StringBuilder();
        foreach (string entityID in selectedEntities) {
            CardInfo cardInfo = CardInfo.Get(entityID);
            builtString.Append(cardInfo.energyValue);
        }

        return builtString.ToString();
    }

    /// <summary>
    /// Energy with exactly one type is counted per type. Any other option list, including an empty
    /// one, goes unchanged to the multi list.
    /// </summary>
    private static void SeparateSingleAndMultiFilledEnergies(List<List<EnergyType>> in_allEnergy, Dictionary<EnergyType, int> out_singleFilledEnergy, List<List<EnergyType>> out_multiFilledEnergy) {
        foreach (List<EnergyType> energy in in_allEnergy) {
            if (energy.Count == 1) {
                if (out_singleFilledEnergy.ContainsKey(energy[0])) {
                    out_singleFilledEnergy[energy[0]]++;
                } else {
                    out_singleFilledEnergy.Add(energy[0], 1);
                }
            } else {
                out_multiFilledEnergy.Add(energy);
            }
        }
    }

    private static List<EnergyFulfillmentStatus> GetFulfillmentStatusList(List<KeyValuePair<EnergyType, int>> requirementList) {
        List<EnergyFulfillmentStatus> workingEnergyStatus = new List<EnergyFulfillmentStatus>();
        foreach (var cost in requirementList) {
            workingEnergyStatus.Add(new EnergyFulfillmentStatus(cost.Key, cost.Value));
        }
        return workingEnergyStatus;
    }

    /// <summary>
    /// Expands each cost into NumNeeded slots and marks the first NumFilled as true. Example: Fire
    /// needing 2 with 1 filled gives (Fire, true), (Fire, false).
    /// </summary>
    private static List<KeyValuePair<EnergyType, bool>> GetFinalFillStatus(List<EnergyFulfillmentStatus> workingFillStatus) {
        List<KeyValuePair<EnergyType, bool>> finalEnergyStatus = new List<KeyValuePair<EnergyType, bool>>();
        foreach (var costItem in workingFillStatus) {
            for (int i = 0; i < costItem.NumNeeded; i++) {
                finalEnergyStatus.Add(new KeyValuePair<EnergyType, bool>(costItem.Type, i < costItem.NumFilled));
            }
        }

        return finalEnergyStatus;
    }
}

/// <summary>
/// Mutable progress for one cost entry during a single fulfilment pass.
/// </summary>
internal class EnergyFulfillmentStatus {

    public EnergyType Type { get; private set; }
    public int NumNeeded { get; private set; }
    public int NumFilled { get; private set; } = 0;

    public EnergyFulfillmentStatus(EnergyType type, int numNeeded) {
        this.Type = type;
        this.NumNeeded = numNeeded;
        this.NumFilled = 0;
    }

    /// <summary>
    /// Does not clamp; callers cap fillCount so that NumFilled does not exceed NumNeeded.
    /// </summary>
    public void FillEnergy(int fillCount) {
        NumFilled += fillCount;
    }

    /// <summary>
    /// Uses exact equality, so it relies on NumFilled never passing NumNeeded.
    /// </summary>
    public bool IsFulfilled {
        get { return NumNeeded == NumFilled; }
    }
}
