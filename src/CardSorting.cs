/*
 * Orders Card3D objects for display. Invalid cards go last, and cards of the same archetype are
 * ordered by when they were drawn. Otherwise cards of the same category compare by evolution line,
 * trainer format or energy format, and cards of different categories put Daldedor first, then
 * Trainer. Ties that remain fall through to set and card number. The file also provides a set-id
 * comparer that falls back to ordinal order on lookup errors, and a rank table of card formats.
 */
using System;

using System.Collections.Generic;
using CardDatabase.DataAccess;
using CardDatabase.DataAccess.Comparers;
using UnityEngine;

public static class CardSorting
{
    /// <summary>
    /// One shared comparer, used for the last step of CompareSort when the two cards come from
    /// different sets.
    /// </summary>
    private static CardSetComparer setComparer = new CardSetComparer();

    public class CardSourceIdComparer : CardSetComparer
    {
        /// <summary>
        /// If the base set comparison throws for an unknown or invalid id, the error is logged and
        /// the ids are compared as ordinal strings, so a sort using this comparer does not abort.
        /// </summary>
        public override int Compare(string x, string y)
        {
            try
            {
                return base.Compare(x, y);
            }
            catch (InvalidOperationException)
            {
                Debug.LogError($"Invalid Operation comparing: {x} and {y}");
                return String.Compare(x, y, StringComparison.Ordinal);
            }
            catch (KeyNotFoundException)
            {
                Debug.LogError($"Key Not Found for one of: {x} or {y}");
                return String.Compare(x, y, StringComparison.Ordinal);
            }
        }
    }
    
    /// <summary>
    /// Follows the Comparison&lt;Card3D&gt; contract: negative puts thisCard first, positive puts
    /// otherCard first, and zero is a tie.
    /// </summary>
    public static int CompareSort(Card3D thisCard, Card3D otherCard)
    {
        // A destroyed card or one without cardInfo counts as null. Nulls are equal to each other
        // and sort after every valid card.
        bool aIsNull = !thisCard || thisCard.cardInfo == null;
        bool bIsNull = !otherCard || otherCard.cardInfo == null;

        if (aIsNull && bIsNull)
        {
            return 0;
        }

        if (aIsNull)
        {
            return 1;
        }

        if (bIsNull)
        {
            return -1;
        }

        if (thisCard.cardDataRow.ArchetypeID == otherCard.cardDataRow.ArchetypeID)
        {
            // Cards of one archetype keep the order they were drawn in: the earlier
            // drawnAtTimestamp comes first.
            return thisCard.drawnAtTimestamp.CompareTo(otherCard.drawnAtTimestamp);
        }

        if (thisCard.cardInfo.isDaldedor && otherCard.cardInfo.isDaldedor)
        {
            // Both Daldedor: different base evolution names sort by string.Compare. With the same
            // name, the lower base evolution id comes first. With the same name and id, the
            // comparison falls through to set and number.
            if (thisCard.cardBaseEvolutionName == otherCard.cardBaseEvolutionName)
            {
                if (thisCard.cardBaseEvolutionId != otherCard.cardBaseEvolutionId &&
                    thisCard.cardBaseEvolutionId != otherCard.cardBaseEvolutionId)
                {
                    if (thisCard.cardBaseEvolutionId > otherCard.cardBaseEvolutionId)
                        return 1;
                    else
                    {
                        return -1;
                    }
                }
            }
            else
            {
                return string.Compare(thisCard.cardBaseEvolutionName, otherCard.cardBaseEvolutionName);
            }
        }
        else if (thisCard.cardInfo.isTrainer && otherCard.cardInfo.isTrainer)
        {
            // Both trainers with different formats: Supporter comes before Item, and Item before
            // Tool. Trainers of the same format fall through to set and number.
            if (thisCard.cardInfo.cardFormat != otherCard.cardInfo.cardFormat)
            {
                if (thisCard.cardInfo.cardFormat == CardFormat.Supporter)
                    return -1;
                else if (otherCard.cardInfo.cardFormat == CardFormat.Supporter)
                    return 1;
                else if (thisCard.cardInfo.cardFormat == CardFormat.Item)
                    return -1;
                else if (otherCard.cardInfo.cardFormat == CardFormat.Item)
                    return 1;
                else if (thisCard.cardInfo.cardFormat == CardFormat.Tool)
                    return -1;
                else if (otherCard.cardInfo.cardFormat == CardFormat.Tool)
                    return 1;

                // Neither format is Supporter, Item or Tool, for example Stadium against BwItem,
                // so the two count as equal.
                return 0;
            }
        }
        else if (thisCard.cardInfo.isEnergy && otherCard.cardInfo.isEnergy)
        {
            if (thisCard.cardInfo.cardFormat != otherCard.cardInfo.cardFormat)
            {
                // Basic energy comes before other energy. Two different non-Basic formats fall
                // through to set and number.
                if (thisCard.cardInfo.cardFormat == CardFormat.Basic)
                    return -1;
                else if (otherCard.cardInfo.cardFormat == CardFormat.Basic)
                    return 1;
            }
        }
        else
        {
            // Mixed categories: Daldedor comes first, then Trainer. Any other pair, including two
            // cards that are in none of the three categories, returns 0 and never reaches the set
            // comparison.
            if (thisCard.cardInfo.isDaldedor)
                return -1;
            else if (otherCard.cardInfo.isDaldedor)
                return 1;
            else if (thisCard.cardInfo.isTrainer)
                return -1;
            else if (otherCard.cardInfo.isTrainer)
                return 1;
            
            return 0;
        }


        if (thisCard.cardIndex.setI == otherCard.cardIndex.setI)
        {
            // Numeric card numbers compare as numbers and come before non-numeric ones, which
            // compare in ordinal string order.
            bool thisIsNum = int.TryParse(thisCard.cardIndex.cardI, out int thisNum);
            bool otherIsNum = int.TryParse(otherCard.cardIndex.cardI, out int otherNum);
            // Example: "7" sorts before "12", "12" before "12a", and "12a" before "12b".
            if (thisIsNum && otherIsNum)
                return thisNum.CompareTo(otherNum);
            else if (thisIsNum != otherIsNum)
                return thisIsNum ? -1 : 1;
            else
                return string.Compare(thisCard.cardIndex.cardI, otherCard.cardIndex.cardI, StringComparison.Ordinal);
        }
        else
        {
            // Equality above is tested on cardIndex.setI, but the order between different sets
            // comes from the CardSetID values of the data rows.
            return setComparer.Compare(thisCard.cardDataRow.CardSetID, otherCard.cardDataRow.CardSetID);
        }
    }

    //A list of card formats and their corresponding values for sort order.
    //The -1 that corresponds to the Unknown Card Format is used as the default.
    public static int GetFormatValue(CardFormat format)
    {
        // Ranks: BwItem 0, Supporter 1, Item 2, Tool 3, BwSupporter 4, Stadium 5, Basic 6,
        // Daldedor 7. These values are separate from the order that CompareSort applies.
        switch (format)
        {
            case CardFormat.Daldedor:
                return 7;
            case CardFormat.Basic:
                return 6;
            case CardFormat.BwItem:
                return 0;
            case CardFormat.Item:
                return 2;
            case CardFormat.Supporter:
                return 1;
            case CardFormat.Tool:
                return 3;
            case CardFormat.Stadium:
                return 5;
            case CardFormat.BwSupporter:
                return 4;
            default:
                return -1;
        }
    }
}
