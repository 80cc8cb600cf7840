/*
 * Button that waits for news config data, then sets its label and banner from the config's
 * overflow ids; clicking it opens the news overlay.
 */
using System.Collections;
using SharedLogicUtils.source.DataTypes.News;
using LANNOLIX.Localization;
using UnityEngine;

namespace LANNOLIX.UI.News
{
    public class NewsOverflowButton : MonoBehaviour
    {
        [SerializeField]
        private LocText newsLabel;

        [SerializeField]
        private ThumbnailAssetBundleLoader graphicsLoader;

        private NewsConfigData newsConfigData => NewsDataManager.NewsConfigData;

        private void Start()
        {
            // Hosted on the overlay manager, so the wait is tied to that object rather than to
            // this button.
            OverlayManager.instance.StartCoroutine(GetNewsConfig());
        }

        IEnumerator GetNewsConfig()
        {
            while (newsConfigData == null || !newsConfigData.HasData)
            {
                yield return null;
            }

            newsLabel.SetTextByID(newsConfigData.overflow_label_id);
            SetBanner(graphicsLoader, newsConfigData.overflow_banner_id);
        }

        void SetBanner(ThumbnailAssetBundleLoader thumbnailLoader, string assetName)
        {
            // assetName is a format string: {0} takes LocReplace and {1} takes AspectReplace.
            string assetPath = string.Format(assetName, NewsDataManager.instance.LocReplace, NewsDataManager.instance.AspectReplace);
            thumbnailLoader.Load(assetPath);
        }

        public void OnClickRecentNews()
        {
            OverlayManager.instance.newsOverlay.WaitOnDataThenDisplayNews();
        }

    }
}
