/*
 * Turns card and attack text into TextMeshPro rich text by swapping keywords, energy letters and
 * brace codes for sprite tags. Single keywords go through GetRichTextSprite. Energy letters go
 * through the private char overload of GetEnergyIconRichText, which the brace replacer, the
 * multi-letter helper and the string overload all share. Attack names and descriptions are handed
 * to a new CardDataRowRichTextTransformer. The two obsolete GetRichTextCardName overloads rewrite
 * a card name in a fixed order of GX, Prism Star, VMAX, V and energy braces, reading either flags
 * on a CardDataRow or the properties of a Card3D.
 */
using CardDatabase.DataAccess;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public static class RichTextReplacementHelper
{



    /// <summary>
    /// Matching ignores case, so Fire and FIRE both give the fire sprite; an unmatched entry is
    /// returned unchanged.
    /// </summary>
    public static string GetRichTextSprite(string entry)
    {
        switch (entry.ToLower())
        {
            case "gx":
                return $"<sprite name=\"gx0\">";
            case "ex":
                // tint=1 makes TextMeshPro colour the sprite with the current text colour; the
                // infinity sprite below gets a fixed black instead.
                return $"<sprite name=\"ex_atk\" tint=1>";
            case "mega":
                return $"<sprite name=\"mega\">";
            case "break":
                return $"<sprite name=\"break\">";
            case "prismstar":
                return $"<sprite name=\"prism_star\">";
            case "colorless":
                return $"<sprite name=\"colorless\" tint=1>";
            case "fire":
                return $"<sprite name=\"fire\" tint=1>";
            case "grass":
                return $"<sprite name=\"grass\" tint=1>";
            case "water":
                return $"<sprite name=\"water\" tint=1>";
            case "fighting":
                return $"<sprite name=\"fighting\" tint=1>";
            case "darkness":
                return $"<sprite name=\"darkness\" tint=1>";
            case "fairy":
                return $"<sprite name=\"fairy\" tint=1>";
            case "lightning":
                return $"<sprite name=\"lightning\" tint=1>";
            case "dragon":
                return $"<sprite name=\"dragon\" tint=1>";
            case "metal":
                return $"<sprite name=\"metal\" tint=1>";
            case "psychic":
                return $"<sprite name=\"psychic\" tint=1>";
            case "infinity":
                return $"<sprite name=\"infinity\" color=\"#000000\">";
            default:
                return $"{entry}";
        }
    }

    public static string GetRichTextAttackName(string attackName)
    {
        // Null or empty input gives an empty string without creating a transformer.
        if (string.IsNullOrEmpty(attackName))
        {
            return "";
        }
        return new CardDataRowRichTextTransformer().TransformRainierRichTextForAttackName(attackName);
    }

    public static string GetRichTextAttackDescription(string attackDescription)
    {
        if (string.IsNullOrEmpty(attackDescription))
        {
            return "";
        }
        return new CardDataRowRichTextTransformer().TransformRainierRichTextForAttackText(attackDescription);
    }

    public static string ReplaceEnergyBraces(string attackDesc)
    {
        // Each '{' starts a three-character code such as {R}: the letter after it picks the icon,
        // and all three characters are replaced, so 'Deal {R}' becomes 'Deal ' followed by the
        // fire sprite tag. An unknown letter, including the * of {*}, removes the code and inserts
        // nothing. Each '{' needs two characters after it. The search restarts from the beginning
        // each time, and it ends because sprite tags contain no braces.
        var indOfBrace = attackDesc.IndexOf('{');
        while (indOfBrace != -1)
        {
            var energyLetter = attackDesc[indOfBrace + 1];
            attackDesc = attackDesc.Remove(indOfBrace, 3);
            var replacement = GetEnergyIconRichText(energyLetter);
            attackDesc = attackDesc.Insert(indOfBrace, replacement);
            indOfBrace = attackDesc.IndexOf('{');
        }

        return attackDesc;
    }

    public static string GetEnergyIconRichTextMultiple(this string energyCost)
    {
        StringBuilder sb = new StringBuilder();
        // Every character becomes an icon, and unknown ones add nothing: 'RRC' gives two fire
        // sprites and then one colorless.
        foreach (var energyType in energyCost)
        {
            sb.Append(GetEnergyIconRichText(energyType));
        }

        return sb.ToString();
    }

    private static string GetEnergyIconRichText(char energyLetter)
    {
        // Single-letter energy codes, with R for fire, Y for fairy and N for dragon; any other
        // character, lower case included, gives an empty string.
        switch (energyLetter)
        {
            case 'G':
                return $"<sprite name=\"grass\" tint=1>";
            case 'R':
                return $"<sprite name=\"fire\" tint=1>";
            case 'W':
                return $"<sprite name=\"water\" tint=1>";
            case 'L':
                return $"<sprite name=\"lightning\" tint=1>";
            case 'P':
                return $"<sprite name=\"psychic\" tint=1>";
            case 'F':
                return $"<sprite name=\"fighting\" tint=1>";
            case 'D':
                return $"<sprite name=\"darkness\" tint=1>";
            case 'M':
                return $"<sprite name=\"metal\" tint=1>";
            case 'Y':
                return $"<sprite name=\"fairy\" tint=1>";
            case 'N':
                return $"<sprite name=\"dragon\" tint=1>";
            case 'C':
                return $"<sprite name=\"colorless\" tint=1>";
            default:
                return "";
        }
    }

    public static string GetEnergyIconRichText(this string energyLetterString)
    {
        // Only the first character counts: 'GR' gives just the grass sprite, and null or empty
        // gives an empty string.
        return string.IsNullOrEmpty(energyLetterString) ? "" : GetEnergyIconRichText(energyLetterString[0]);
    }

    #region Card Text Managing

    /// <summary>
    /// DEPRECATED: Old method for setting Card Name and Rich Text Attributes. This method was for
    /// before the CataloguePrintedName in the DB was Localized.
    /// </summary>
    /// <param name="card"></param>
    /// <returns></returns>
    [System.Obsolete("LocalizedCardName provided in CardDataRow should now be pre-filled with correct rich text sprite tags.")]
    public static string GetRichTextCardName(CardDataRow card)
    {
        var formatFlags = card.CardFormat;
        var cardName = card.LocalizedCardName;

        // Only cards flagged Trainer get the GX sprite here; the UltraBeast and Dragon flags
        // choose among gx0 to gx3.
        if (formatFlags.HasFlag(FormatFlags.Trainer))
        {
            string GXImage;

            if (formatFlags.HasFlag(FormatFlags.UltraBeast))
            {
                if (formatFlags.HasFlag(FormatFlags.Dragon))
                {
                    GXImage = "<sprite name=\"gx3\">";
                }
                else
                {
                    GXImage = "<sprite name=\"gx1\">";
                }
            }
            else
            {
                if (formatFlags.HasFlag(FormatFlags.Dragon))
                {
                    GXImage = "<sprite name=\"gx2\">";
                }
                else
                {
                    GXImage = "<sprite name=\"gx0\">";
                }
            }

            // '-GX' becomes ' GX' first so the hyphen is dropped, and 'Name-GX' ends as 'Name '
            // plus the chosen sprite. Every other 'GX' in the name is replaced as well.
            if (cardName.Contains("-GX"))
            {
                cardName = cardName.Replace("-GX", " GX");
            }

            cardName = cardName.Replace("GX", GXImage);
        }

        if (formatFlags.HasFlag(FormatFlags.PrismStar))
        {
            cardName = cardName.Replace("{*}", "<sprite name=\"prism_star\">");
        }

        // VMAX is replaced before ' V'; otherwise, when both flags are set, ' V' would match the
        // start of ' VMAX' and leave 'MAX' behind.
        if (formatFlags.HasFlag(FormatFlags.VMax))
        {
            cardName = cardName.Replace("VMAX", "<sprite name=\"vMax\">");
        }

        if (formatFlags.HasFlag(FormatFlags.V))
        {
            cardName = cardName.Replace(" V", " <sprite name=\"v\">");
        }

        // Runs after the Prism Star step, so a {*} already turned into a sprite is not removed by
        // ReplaceEnergyBraces, which would delete it as an unknown code.
        if (formatFlags.HasFlag(FormatFlags.Energy) || formatFlags.HasFlag(FormatFlags.Accelerating))
        {
            cardName = ReplaceEnergyBraces(cardName);
        }

        return cardName;
    }

    /// <summary>
    /// DEPRECATED: Old method for getting Card Name and Rich Text Attributes. This method was for
    /// before the CataloguePrintedName in the DB was Localized.
    /// </summary>
    /// <param name="card"></param>
    /// <returns></returns>
    [System.Obsolete("LocalizedCardName provided in CardDataRow should now be pre-filled with correct rich text sprite tags.")]
    public static string GetRichTextCardName(Card3D card)
    {
        // Follows the same steps as the CardDataRow overload, but reads the card's property list:
        // GX gates the GX sprite, Full_Art takes the place of the Dragon flag, and the energy
        // braces depend on isEnergy.
        var cardProperties = card.cardInfo.cardProperties;
        var cardName = card.cardDataRow.LocalizedCardName;

        if (cardProperties.Contains(CardProperty.GX))
        {
            string GXImage;
            
            if (cardProperties.Contains(CardProperty.UltraBeast))
            {
                if (cardProperties.Contains(CardProperty.Full_Art))
                {
                    GXImage = "<sprite name=\"gx3\">";
                }
                else
                {
                    GXImage = "<sprite name=\"gx1\">";
                }
            }
            else
            {
                if (cardProperties.Contains(CardProperty.Full_Art))
                {
                    GXImage = "<sprite name=\"gx2\">";
                }
                else
                {
                    GXImage = "<sprite name=\"gx0\">";
                }
            }

            if (cardName.Contains("-GX"))
            {
                cardName = cardName.Replace("-GX", " GX");
            }

            cardName = cardName.Replace("GX", GXImage);
        }

        if (cardProperties.Contains(CardProperty.PrismStar))
        {
            cardName = cardName.Replace("{*}", "<sprite name=\"prism_star\">");
        }

        if (cardProperties.Contains(CardProperty.VMAX))
        {
            cardName = cardName.Replace("VMAX", "<sprite name=\"vMax\">");
        }

        if (cardProperties.Contains(CardProperty.V))
        {
            cardName = cardName.Replace(" V", " <sprite name=\"v\">");
        }

        if (card.isEnergy)
        {
            cardName = ReplaceEnergyBraces(cardName);
        }

        return cardName;
    }

    #endregion
}
