// Stand-in for the card database library: one card row read from the card data table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SharedLogicUtils.source.CardData;

namespace CardDatabase.DataAccess
{
    public class CardInfoBase
    {
        public string CardID { get; protected set; }
    }

    public class CardDataRow : CardInfoBase
    {
        public const string LocalizedNameColumn = "localizedCardName";

        private readonly DataRow source;
        private readonly int[] actionIDs;

        public string CardSetID { get; }
        public int CardNumber { get; }
        public int ArchetypeID { get; }
        public string EnglishCardName { get; }
        public string LocalizedCardName { get; }
        public string LocalizedRichTextCardName => LocalizedCardName;
        public GeneralCardType GeneralCardType { get; }
        public FormatFlags CardFormat { get; }
        public FormatFlags CardStage { get; }
        public CardVariant CardVariant { get; }
        public bool IsParallelHolo { get; }
        public RarityDefinition Rarity { get; }
        public int RaritySortValue { get; }
        public int HP { get; }
        public string CardTyping { get; }
        public string WeaknessType { get; }
        public int WeaknessAmount { get; }
        public string ResistanceType { get; }
        public int ResistanceAmount { get; }
        public int RetreatCost { get; }
        public string BaseEvolution { get; }
        public string ReleaseDate { get; }
        public int EnergySortIndex { get; }
        public string CondensedCardNotes { get; }
        public int OwnedQuantity { get; set; }

        public CardDataRow(DataRow sourceDataRow, string cardSetId, IRarityManifest rarityManifest)
        {
            source = sourceDataRow;
            CardID = Text("cardId");
            CardSetID = cardSetId ?? Text("cardSetId");
            CardNumber = Number("cardNumber");
            ArchetypeID = Number("archetypeId");
            EnglishCardName = Text("en Card Name");
            LocalizedCardName = sourceDataRow.Table.Columns.Contains(LocalizedNameColumn) && !(sourceDataRow[LocalizedNameColumn] is DBNull)
                ? (string)sourceDataRow[LocalizedNameColumn] : EnglishCardName;
            GeneralCardType = Enum.TryParse(Text("category"), out GeneralCardType type) ? type : GeneralCardType.Daldedor;
            CardFormat = (FormatFlags)Long("cardFormat");
            CardStage = (FormatFlags)Long("cardStage");
            CardVariant = Enum.TryParse(Text("cardVariant"), out CardVariant variant) ? variant : CardVariant.Named;
            IsParallelHolo = CardVariant == CardVariant.ParallelHoloTempLength || CardVariant == CardVariant.ParallelHoloPerpetualLength;
            RarityDefinition rarity = null;
            if (rarityManifest != null && rarityManifest.TryGetRarityFromCode(Text("rarityCode"), out rarity))
                Rarity = rarity;
            RaritySortValue = Rarity?.RaritySortValue ?? 0;
            HP = Number("hp");
            CardTyping = Text("cardTyping");
            WeaknessType = Text("weaknessType");
            WeaknessAmount = Number("weaknessAmount");
            ResistanceType = Text("resistanceType");
            ResistanceAmount = Number("resistanceAmount");
            RetreatCost = Number("retreatCost");
            BaseEvolution = Text("baseEvolution");
            ReleaseDate = Text("releaseDate");
            EnergySortIndex = Number("energySortIndex");
            CondensedCardNotes = Text("condensedCardNotes");
            actionIDs = Text("actionIds").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s.Trim())).ToArray();
        }

        private object Value(string column)
        {
            return source.Table.Columns.Contains(column) && !(source[column] is DBNull) ? source[column] : null;
        }

        private string Text(string column) => Value(column)?.ToString() ?? "";

        private int Number(string column) => Convert.ToInt32(Value(column) ?? 0);

        private long Long(string column) => Convert.ToInt64(Value(column) ?? 0L);

        public DataRow GetDeprecatedSourceDataRow() => source;

        public int GetActionID(int index) => index >= 0 && index < actionIDs.Length ? actionIDs[index] : -1;

        public int Compare(CardDataRow other)
        {
            if (other == null) return 1;
            int bySet;
            try
            {
                bySet = new Comparers.CardSetComparer().Compare(CardSetID, other.CardSetID);
            }
            catch (KeyNotFoundException)
            {
                bySet = string.CompareOrdinal(CardSetID, other.CardSetID);
            }
            return bySet != 0 ? bySet : CardNumber.CompareTo(other.CardNumber);
        }
    }

    public class CardActionDataRow
    {
        public int ActionId { get; }
        public string Name { get; }
        public string Text { get; }
        public string Cost { get; }
        public string Damage { get; }
        public CardDataRow ParentCard { get; }
        public string RichTextName => Name;
        public string RichTextText => Text;

        public CardActionDataRow(int actionId, string name, string text, string cost, string damage, CardDataRow parentCard)
        {
            ActionId = actionId;
            Name = name;
            Text = text;
            Cost = cost;
            Damage = damage;
            ParentCard = parentCard;
        }
    }
}
