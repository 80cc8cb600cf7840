// Stand-in for the shared logic library: the news document (pages of title/body or deck entries).
using System.Collections.Generic;
using System.Linq;

namespace SharedLogicUtils.source.DataTypes.News
{
    public enum NewsContentType
    {
        TitleBody,
        DeckDisplay
    }

    public class NewsContentEntryData
    {
        public NewsContentType NewsContentType;
        public string titleLocId;
        public string bodyLocId;
        public string bannerAsset;
        public List<string> deckDefinitionIDs = new List<string>();
    }

    public class NewsPageData
    {
        public string headerLocId;
        public List<NewsContentEntryData> entriesInPage = new List<NewsContentEntryData>();

        public string FirstBannerAsset => entriesInPage.Select(e => e.bannerAsset).FirstOrDefault(b => !string.IsNullOrEmpty(b));
    }

    public class NewsConfigData
    {
        public string news_id;
        public string overflow_banner_id;
        public string overflow_label_id;
        public List<NewsPageData> news_pages = new List<NewsPageData>();

        public bool HasData => !string.IsNullOrEmpty(news_id) && news_pages != null && news_pages.Count > 0;
    }
}
