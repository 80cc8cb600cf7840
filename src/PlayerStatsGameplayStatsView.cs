/*
 * Shows a set of player stats for one gameplay type and mode, each written into its own LocText.
 * The type, mode and stat kinds are set in the Inspector as strings and parsed into enums on first
 * use. Values refresh on enable and, while the view is enabled, whenever the stats manager reports
 * an update.
 */
using System;
using System.Collections.Generic;
using MatchLogic;
using SharedLogicUtils.source.DataTypes.PlayerStats;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Assertions;

public class PlayerStatsGameplayStatsView : MonoBehaviour
{
	[SerializeField] private string gameplayTypeString = null;
	private GameplayType _gameplayType = GameplayType.Invalid;
	public GameplayType GameplayType
	{
		get
		{
			// Invalid marks an unparsed value; a string that fails to parse leaves it Invalid, so
			// it is parsed again on the next read.
			if (_gameplayType == GameplayType.Invalid)
			{
				if (Enum.TryParse(gameplayTypeString, out GameplayType parsedType))
				{
					_gameplayType = parsedType;
				}
			}
			return _gameplayType;
		}
	}

	[SerializeField] private string gameModeString = null;
	private GameMode _gameMode = GameMode.Invalid;
	public GameMode GameMode
	{
		get
		{
			if (_gameMode == GameMode.Invalid)
			{
				if (Enum.TryParse(gameModeString, out GameMode parsedMode))
				{
					_gameMode = parsedMode;
				}
			}
			return _gameMode;
		}
	}

	[Serializable]
	public class TrackedStatTypeLocTextPair
	{
		public string TrackedStatTypeString = null;
		private TrackedStatType _trackedStatType = TrackedStatType.Invalid;
		public TrackedStatType TrackedStatType
		{
			get
			{
				if (_trackedStatType == TrackedStatType.Invalid)
				{
					if (Enum.TryParse(TrackedStatTypeString, out TrackedStatType parsedType))
					{
						_trackedStatType = parsedType;
					}
				}
				return _trackedStatType;
			}
		}
		public LocText ValueDisplayer = null;
	}

	[SerializeField] private List<TrackedStatTypeLocTextPair> statList = null;

	/// <summary>
	/// Subscribes only if the manager exists at enable time; if it appears later, this view is not
	/// refreshed by updates until it is re-enabled.
	/// </summary>
	private void OnEnable()
	{
		if (PlayerStatsManager.instance != null)
		{
			PlayerStatsManager.instance.OnStatsUpdated += UpdateStats;
		}

		UpdateStats();
	}

	private void OnDisable()
	{
		if (PlayerStatsManager.instance != null)
		{
			PlayerStatsManager.instance.OnStatsUpdated -= UpdateStats;
		}
	}

	private void UpdateStats()
	{
		for (int i = 0; i < statList.Count; i++)
		{
			UpdateStat(statList[i]);
		}
	}

	private void UpdateStat(TrackedStatTypeLocTextPair statLocPair)
	{
		if (statLocPair == null)
		{
			return;
		}

		TrackedStatType myStatType = statLocPair.TrackedStatType;
		LocText locText = statLocPair.ValueDisplayer;

		// A misconfigured pair logs an error and is skipped; the other pairs still update.
		if (myStatType == TrackedStatType.Invalid || locText == null)
		{
			Debug.LogErrorFormat("The PlayerStatsGameplayStatsView component on the ({0}) GameObject has a bad Tracked Stat Loc Text Pair: Tracked Stat String ({1}) Value Displayer ({2})", name, statLocPair.TrackedStatTypeString, locText == null ? "null" : locText.name);
			return;
		}

		// This call needs PlayerStatsManager.instance, which OnEnable allows to be null.
		if (PlayerStatsManager.instance == null)
		{
			return;
		}
		object statValue = PlayerStatsManager.instance.GetStat(GameplayType, GameMode, myStatType);
		// A missing stat is shown as 0 through the same localized format.
		if (statValue != null)
		{
			locText.SetTextByIDFormat(locText.startResourceId, statValue);
		}
		else
		{
			locText.SetTextByIDFormat(locText.startResourceId, 0);
		}
	}
}
