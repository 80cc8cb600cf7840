/*
 * Singleton manager that fetches the news configuration from the config service through a
 * time-gated request during initialization. It then asks a read-status store whether the current
 * news item has been read. News data and the read flag are static so other code can query them
 * without the instance. SetRead marks the item read locally and, when data exists, also sends that
 * to the store. LocReplace and AspectReplace lazily build and cache suffix strings from the
 * localization language and the screen aspect.
 */
using SharedLogicUtils;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes.News;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using LannoLix.UnityExtensions;
using LANNOLIX.Localization;
using LANNOLIX.UI.News;
using UnityEngine;

public class NewsDataManager : ManagerSingleton<NewsDataManager>
{
    public static NewsConfigData NewsConfigData => newsConfigData;
    public static bool IsRead { get; private set; } = false;

    public static string titanPopupSkipKey = "titanPopupSkipKey";

    private static NewsConfigData newsConfigData = new NewsConfigData();
    private static readonly ProfileServiceManager.TimeGatedRequest newsDataRequest = new ProfileServiceManager.TimeGatedRequest(FetchNewsDataFromConfigService, 2f);
    private static readonly IReadNewsData readNewsData = ReadNewsDataManagerFactory.Create(PlayerSaveDataMethod.UserService);

    public override List<System.Type> Dependencies => new List<System.Type>() { typeof(ConfigManager) };

    private string locReplace, aspectReplace;
    public string LocReplace
    {
        get
        {
            // Generate substitution string based on game language set in Localization system.
            if (string.IsNullOrEmpty(locReplace))
            {
                // The result always starts with "_", so it is never empty after the first read and
                // is computed once. For example, a substitution language of "en" gives "_EN".
                locReplace = "_" + LocalizationManager.Instance.GetSubstitutionLanguage("asset_manifest").ToUpper();
            }
            return locReplace;
        }
    }

    public string AspectReplace
    {
        get
        {
            // Generate substitution string based on new layout based on global static method.
            if (string.IsNullOrEmpty(aspectReplace))
            {
                // Cached on first read, so a later aspect change does not alter the suffix.
                aspectReplace = GameManager.IsLandscapeAspectRatio() ? "_L" : "_P";
            }
            return aspectReplace;
        }

    }

    protected override IEnumerator Initialize()
    {
        // Order matters: CheckReadStatus reads newsConfigData, which GetNewsConfig fills first.
        yield return GetNewsConfig();
        yield return CheckReadStatus();
        yield return base.Initialize();
    }

    private static async Task<bool> FetchNewsDataFromConfigService()
    {
        // Replaces the static newsConfigData with whatever the config call returns, and the method
        // returns true once the await completes.
        newsConfigData = await ConfigManager.GetDataFromConfigAsync<NewsConfigData>("news_0.0", "news",
          (ErrorResponse response) =>
          {
          });
        return true;
    }

    private IEnumerator GetNewsConfig()
    {
        yield return newsDataRequest.DoRequest();
        // Every result code just breaks, so the outcome does not change the flow. CheckReadStatus
        // instead guards on whether data is present.
        switch(newsDataRequest.GetResult())
        {
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_TIME_GATE:
                break;
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_ALREADY_REQUESTING:
                break;
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_FAILED:
                break;
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_SUCCESS:
                break;
        }
    }

    private IEnumerator CheckReadStatus()
    {
        // With no config or no data, IsRead is left as it was (false unless SetRead ran).
        if(newsConfigData == null || !newsConfigData.HasData)
        {
            yield break;
        }
        Task<bool> newsTask = readNewsData.IsNewsReadAsync(newsConfigData.news_id, OnError);
        yield return newsTask.AsIEnumerator();
        // A faulted lookup leaves IsRead unchanged.
        if(!newsTask.IsFaulted)
        {
            IsRead = newsTask.Result;
        }

    }

    public static void SetRead()
    {
        // The local flag is set even when there is no news data to store. The store call that
        // follows is not awaited.
        IsRead = true;
        if(newsConfigData != null && newsConfigData.HasData)
        {
            readNewsData.SetNewsItemReadAsync(newsConfigData.news_id, OnError);
        }
    }

    public static void OnError(ErrorResponse response)
    {
    }
}
