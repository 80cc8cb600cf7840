using Newtonsoft.Json;
using Rainier.Configurations;
using UnityEngine;

/// <summary>
/// server data loaded for a specific category of shop data, not the product level, just the shop data.
/// </summary>
public class ShopServerData : ScriptableObject
{
    /// <summary>
    /// The dates are kept as raw strings and are not parsed or checked here.
    /// </summary>
    [SerializeField]
    public string fromDate;
    [SerializeField]
    public string toDate;

    /// <summary>
    /// dates is rebuilt on every access and kept out of JSON so only fromDate and toDate are
    /// serialized.
    /// </summary>
    [JsonIgnore]
    public DateRange dates => new DateRange
    {
        from = fromDate,
        to = toDate,
    };

    /// <summary>
    /// internal title use for visualization when debug
    /// </summary>
    [SerializeField]
    public string friendlyName = "New Store Item";
}
