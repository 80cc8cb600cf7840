/*
 * Holds the battle-screen references for one screen orientation. FTUEManager keeps a portrait and
 * a landscape instance and reads these fields through its CurrentParts properties. It toggles the
 * canvas, opens and closes the overlay, and sets the two texts. It enables or disables the three
 * buttons as battles are played or skipped.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RainierClientSDK.ClientAnalytics;
using RainierClientSDK.Generic;
using RainierClientSDK.Player;
using RainierClientSDK.Services.Utilities;
using RainierClientSDK.source;
using RainierClientSDK.source.Player;
using SharedSDKUtils;
using SharedSDKUtils.DataTypes;
using SharedSDKUtils.ErrorCodes;
using SharedSDKUtils.source.Services.Query.Responses;
using SharedSDKUtils.source.Services.Utility;
using SharedSDKUtils.source.Statistics.Player;
using SharedSDKUtils.Statistics.Events;
using SharedSDKUtils.Statistics.Player;
using SharedSDKUtils.TelemetryEvents;
using SharedSDKUtils.TelemetryEvents.Requests;
using SharedSDKUtils.Utilities;
using SharedSDKUtils.WebFileManager;
using SharedLogicUtils;
using SharedLogicUtils.DataEncodings;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.DataTypes.BlockComputation;
using SharedLogicUtils.DataTypes.Core;
using SharedLogicUtils.DataTypes.Events;
using SharedLogicUtils.DataTypes.Inventory;
using SharedLogicUtils.source.Services.Query.Responses;
using TelemetryCore.source.proto;
using LANNOLIX;
using LANNOLIX.Localization;
using LANNOLIX.Parsing;
using UnityEngine;
using UnityEngine.UI;

public class FTUEManagerParts : MonoBehaviour
{
	public GameObject battleCanvas;
	public OverlayScreenGroup battleOverlay;
	public LocText battleCountText;
	public LocText battleText;
	public Button playButton, skipThisButton, skipAllButton;
}
