/*
 * Builds a partial card query limiting results to cards valid in deckFormat, using the lowercase
 * format name; Pocket yields an empty query.
 */
using Rainier.Deck.DeckValidation;
using LANNOLIX;
using LANNOLIX.PTCS;
using SharedSDKUtils;
using JetBrains.Annotations;

public class RegulationSymbolForFormatCardQuery : PartialCardQuery
{
    public DeckFormat deckFormat;

    [Pure]
    public override string GetPartialQuery()
    {
        if (deckFormat == DeckFormat.Pocket)
        {
            return string.Empty;
        }

        return DeckValidationUtils.GetFormatValidityQuery(deckFormat.ToString().ToLower());
    }
}
