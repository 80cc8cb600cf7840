using Newtonsoft.Json;
using System;
using UnityEngine;

/// <summary>
/// An expansion challenge is a snapshot of a
/// specific base set and its challenge configuration.
/// 
/// Ranks are unlocked by completing a linking currency
/// (in this case hardcoded for battlepass) and then
/// claiming rewards from challenge ranks that are
/// unlocked.
/// </summary>
[Serializable]
public class ExpansionChallengeData : SharedLogicUtils.source.DataTypes.ExpansionChallenge.ExpansionChallengeData
{
    /// <summary>
    /// Engine Color view over the serialized ARGB color. It is excluded from JSON so that only the
    /// backing field is serialized.
    /// </summary>
    [JsonIgnore]
    public Color expansionPrimaryColor
    {
        get => new Color(_primaryColor.r, _primaryColor.g, _primaryColor.b, _primaryColor.a);
        // The constructor takes alpha first, so the channels are reordered from Unity's r,g,b,a
        // order.
        set => _primaryColor = new SharedLogicUtils.source.DataTypes.ARGBColor(value.a, value.r, value.g, value.b);
    }
}
