using System;
using System.Collections.Generic;
using Rainier.Configurations;
using UnityEngine;

/// <summary>
/// Scriptable object representing the json for the 'live shop overview' information.
/// </summary>
[CreateAssetMenu(fileName = "ShopPagesOverview", menuName = "Main Menu Data/Shop Page Overview", order = -1)]
public class ShopPagesManifestData : ScriptableObject
{
    /// <summary>
    /// The name of the json that holds page data for each page.
    /// </summary>
    [SerializeField]
    public string manifestConfigName = "shop-page-manifest";

    /// <summary>
    /// The version info for the page data stored on the server, used for updating manifest info.
    /// </summary>
    [SerializeField]
    public string manifestConfigVersion = "0.0";

    /// <summary>
    /// List depicting which pages should be shown to the user.
    /// </summary>
    [SerializeField]
    public List<ShopPageConfig> livePages = new List<ShopPageConfig>();

    /// <summary>
    /// Container for which server-live pages should be shown to the player and their date ranges.
    /// </summary>
    [Serializable]
    public class ShopPageConfig : IConfigDateRange, IConfigDates
    {
        /// <summary>
        /// The name of the json that holds page data for each page.
        /// </summary>
        [SerializeField]
        public string configName = "shop-page-";

        /// <summary>
        /// The version info for the page data stored on the server, used for updating manifest info.
        /// </summary>
        [SerializeField]
        public string configVersion = "0.0";

        /// <summary>
        /// Server manifest loaded page data.
        /// </summary>
        public ShopPageData pageData;

        /// <summary>
        /// The path to the data json for this page.
        /// </summary>
        public string pageDataPath;
        
        /// <summary>
        /// date range information for this page
        /// </summary>
        public DateRange dates => pageData.dates;

        /// <summary>
        /// Start date for shop page
        /// </summary>
        public string fromDate => pageData.fromDate;
        /// <summary>
        /// End date for shop page
        /// </summary>
        public string toDate => pageData.toDate;

        /// <summary>
        /// The id is built from pageData as well, so it also needs pageData loaded first.
        /// </summary>
        public string id => $"Page {pageData.pageTypeKey}";
    }
}
