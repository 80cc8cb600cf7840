// Stand-in for the card database library: the query interface over the loaded card rows.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CardDatabase.DataAccess
{
    public interface IQueryableCardDatabase
    {
        IEnumerable<CardDataRow> QueryCardData(string query, bool cacheResults = false);
        Task<IEnumerable<CardDataRow>> QueryCardDataAsync(string query, bool cacheResults = false);
        CardDataRow GetCardById(string cardId);
    }

    public class CardDataRowRichTextTransformer
    {
        public string TransformRainierRichTextForAttackName(string attackName)
        {
            return attackName?.Replace("[", "<b>").Replace("]", "</b>");
        }

        public string TransformRainierRichTextForAttackText(string attackText)
        {
            return attackText?.Replace("[", "<b>").Replace("]", "</b>").Replace("\\n", "\n");
        }
    }
}
