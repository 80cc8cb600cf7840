/*
 * Paged news overlay. Once news config data exists, it preloads each page's first banner through
 * the banner loader. It opens through one of two guarded entry points: CheckForUnreadNews, only
 * when news is unread and after main-menu navigation is idle with no overlay showing, or
 * WaitOnDataThenDisplayNews, as soon as data exists. Activate builds the page pips and shows page
 * 0; every page change goes through SetPage, which refreshes the banner, header, entries,
 * navigation buttons and selected pip. Closing marks news read, and Deactivate hands
 * top-controller status back to the main menu.
 */
using MatchLogic;
using RainierCompendium.Platform.Data;
using SceneTools;
using SharedLogicUtils.source.DataTypes.News;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LANNOLIX.UI.News
{
    public class NewsOverlay : OverlayScreenGroup
    {
        [SerializeField]
        private NewsPage newsPage;

        [SerializeField]
        private ThumbnailAssetBundleLoader bannerArtImageLoader;

        [SerializeField]
        private LocText headerLoc;

        [SerializeField]
        private Button prevButton;

        [SerializeField]
        private Button nextButton;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private ToggleGroup pipParent;

        [SerializeField]
        private Toggle pipPrefab;
        /// <summary>
        /// Pips persist across activations; one is added for each page not yet covered.
        /// </summary>
        private List<Toggle> pips = new List<Toggle>();

        private int currentPageIndex;
        /// <summary>
        /// Non-null while a display request is pending, which blocks a second request.
        /// </summary>
        private Coroutine displayNewsCoroutine;
        private Coroutine preloadCoroutine;

        private NewsConfigData newsConfigData => NewsDataManager.NewsConfigData;

        private int totalPageCount => newsConfigData?.news_pages.Count ?? 0;


        protected override void Start()
        {
            base.Initialize();

            //start loading banner art in the background
            preloadCoroutine = OverlayManager.instance.StartCoroutine(WaitOnDataThenPreloadBanners());
        }

        IEnumerator WaitOnDataThenPreloadBanners()
        {
            yield return WaitOnData();

            // Every page's first banner is sent to the one shared loader in turn.
            for (int i = 0; i < newsConfigData.news_pages.Count; i++)
            {
                SetBanner(bannerArtImageLoader, newsConfigData.news_pages[i].FirstBannerAsset);
            }

            preloadCoroutine = null;
        }

        IEnumerator WaitOnNavAndDataThenActivate()
        {
            yield return WaitOnData();

            while (RainierManager.instance._mainMenuController.navBusy || OverlayManager.instance.currentOverlay != null)
            {
                yield return null;
            }

            // The main menu stops being top controller while the overlay is open; Deactivate
            // restores it.
            RainierManager.instance._mainMenuController.SetTopController(false);
            Activate();

            // The guard is released one frame after Activate, after which a new display request
            // may start.
            yield return null;
            displayNewsCoroutine = null;
        }

        IEnumerator WaitOnDataThenActivate()
        {
            yield return WaitOnData();

            Activate();

            yield return null;
            displayNewsCoroutine = null;
        }

        IEnumerator WaitOnData()
        {
            while (newsConfigData == null || !newsConfigData.HasData)
            {
                yield return null;
            }
        }

        public void CheckForUnreadNews()
        {
            if(displayNewsCoroutine == null && !NewsDataManager.IsRead)
            {
                displayNewsCoroutine = OverlayManager.instance.StartCoroutine(WaitOnNavAndDataThenActivate());
            }
        }

        public void WaitOnDataThenDisplayNews()
        {
            if (displayNewsCoroutine == null)
            {
                displayNewsCoroutine = OverlayManager.instance.StartCoroutine(WaitOnDataThenActivate());
            }
        }

        public override void Activate()
        {
            // Stops the preload so it no longer sends banners to the loader that SetPage now uses.
            if(preloadCoroutine != null)
            {
                OverlayManager.instance.StopCoroutine(preloadCoroutine);
            }

            SetupPips();
            currentPageIndex = 0;
            SetPage(newsConfigData?.news_pages[0]);
            base.Activate();
        }

        private void SetupPips()
        {
            if (pipPrefab == null || pipParent == null)
            {
                Debug.LogWarning("News overlay has missing required prefabs. Exiting SetupPips early.");
                return;
            }

            // Starts at the existing pip count, e.g. 2 pips and 4 pages creates pips 2 and 3;
            // extra pips are never removed.
            for (int i = pips.Count; i < totalPageCount; i++)
            {
                Toggle newPip = Instantiate(pipPrefab, pipParent.transform);
                // A copy is made on each iteration so each listener keeps its own page; the lambda
                // would otherwise share the loop variable.
                int index = i;
                newPip.onValueChanged.AddListener(
                    isOn =>
                    {
                        if (isOn)
                        {
                            SetPageByIndex(index);
                        }
                    });
                
                newPip.group = pipParent;
                // Pips only respond to clicks in landscape.
                newPip.interactable = GameManager.IsLandscapeAspectRatio();

                pips.Add(newPip);
            }
        }

        public void NextClicked()
        {
            NextPage();
        }

        public void PreviousClicked()
        {
            PreviousPage();
        }

        public void CloseClicked()
        {
            // Only the close button marks news read; Deactivate alone does not.
            NewsDataManager.SetRead();
            Deactivate();
        }

        public override void Deactivate()
        {
            RainierManager.instance._mainMenuController.SetTopController(true);
            base.Deactivate();
        }

        public void SetPageByIndex(int index)
        {
            if (index >= totalPageCount || index < 0)
            {
                // E.g. with 5 pages, 7 becomes 4 and -1 becomes 0.
                index = Mathf.Clamp(index, 0, totalPageCount - 1);
            }

            currentPageIndex = index;
            SetPage(newsConfigData?.news_pages[currentPageIndex]);
        }

        void NextPage()
        {
            currentPageIndex++;
            // Clamped at the last page, so Next on the last page shows that page again.
            currentPageIndex = Math.Min(currentPageIndex, totalPageCount - 1);
            SetPage(newsConfigData?.news_pages[currentPageIndex]);
        }

        void PreviousPage()
        {
            currentPageIndex--;
            currentPageIndex = Math.Max(currentPageIndex, 0);
            SetPage(newsConfigData?.news_pages[currentPageIndex]);
        }

        void SetPage(NewsPageData pageData)
        {
            if (pageData == null)
            {
                return;
            }

            SetBanner(bannerArtImageLoader, pageData.FirstBannerAsset);
            SetLoc(headerLoc, pageData.headerLocId);

            newsPage.ReleaseAllEntries();
            newsPage.PopulatePageEntries(pageData.entriesInPage);

            UpdateButtonStates();
        }

        void UpdateButtonStates()
        {
            // E.g. with 3 pages: page 0 shows Next only, page 1 shows Previous and Next, and page
            // 2 shows Previous and Close; a single page shows only Close.
            prevButton.gameObject.SetActive(currentPageIndex > 0);
            nextButton.gameObject.SetActive(currentPageIndex < totalPageCount - 1);
            closeButton.gameObject.SetActive(currentPageIndex == totalPageCount - 1);
            // Started on the overlay manager because a coroutine cannot be started on this object
            // while it is inactive; the pip is set once this object is active and one more frame
            // has passed.
            OverlayManager.instance.StartCoroutine(WaitUntilActiveThenUpdatePipToggles());
        }

        IEnumerator WaitUntilActiveThenUpdatePipToggles()
        {
            while(!gameObject.active)
            {
                yield return null;
            }

            yield return null;
            // SetIsOnWithoutNotify keeps the pip's listener from calling SetPageByIndex again.
            pips[currentPageIndex].SetIsOnWithoutNotify(true);
        }

        void SetBanner(ThumbnailAssetBundleLoader thumbnailLoader, string assetName)
        {
            // {0} and {1} in assetName take LocReplace and AspectReplace.
            string assetPath = string.Format(assetName, NewsDataManager.instance.LocReplace, NewsDataManager.instance.AspectReplace);
            thumbnailLoader.Load(assetPath);
        }

        void SetLoc(LocText locTextComponent, string locID)
        {
            if (locTextComponent)
            {
                // An empty id or LocText.Blank hides the text object instead of setting its text.
                if (!locID.IsNullOrEmpty() && locID != LocText.Blank)
                {
                    locTextComponent.gameObject.SetActive(true);
                    locTextComponent.SetTextByID(locID);
                }
                else
                {
                    locTextComponent.gameObject.SetActive(false);
                }
            }
        }
    }
}
