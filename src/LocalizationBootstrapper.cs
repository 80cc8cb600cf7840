/*
 * Applies saved debug localization options from PlayerPrefs to the localization manager at
 * startup. It also offers static helpers that list, find and select languages by their position in
 * the settings' language map list. Each option counts as on only when its stored value is 1.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using SharedSDKUtils;
using LANNOLIX.Localization;

using System;

public class LocalizationBootstrapper : ManagerSingleton<LocalizationBootstrapper>
{
	const string KEY_DISPLAY_TAGS   = "LocalizationBootstrapper.DisplayTags";
	public const string KEY_DISPLAY_LOC_IDS = "LocalizationBootstrapper.DisplayLocIDs";
	const string KEY_LOAD_BUILT_CSV = "LocalizationBootstrapper.LoadBuiltCsv";

	[SerializeField]
	private LocalizationManager _localizationManager;

	[SerializeField]
	private LocalizationSettings localizationSettings;

	public override List<Type> Dependencies
	{
		get
		{
			return new List<Type>();
		}
	}

	protected override IEnumerator Initialize()
	{
		_localizationManager = GetComponent<LocalizationManager>();

		{
			LocalizationManager.Instance.localizationSettings.displayLanguageTagsInText = PlayerPrefs.GetInt( KEY_DISPLAY_TAGS, 0 ) == 1;
			LocalizationManager.Instance.localizationSettings.displayStringIds = PlayerPrefs.GetInt( LocalizationBootstrapper.KEY_DISPLAY_LOC_IDS, 0 ) == 1;
		}

		{
			// When set, localization data is loaded from the override path rather than the default
			// source.
			if ( PlayerPrefs.GetInt( KEY_LOAD_BUILT_CSV, 0 ) == 1 )
			{
				LocalizationManager.Instance.loadLocalizationDataFrom = LocalizationManager.LoadLocalizationDataFrom.OverridePath;
			}
		}

		StartCoroutine( AddDebugOptions() );

		yield return null;
	}

	/// <summary>
	/// Waits until a debug manager instance exists, then ends without further work.
	/// </summary>
	IEnumerator AddDebugOptions()
	{
		while ( !DebugManager.instance )
		{
			yield return null;
		}

		yield break;
	}

	static List<LocalizationSettings.LanguageMap> LanguageMaps
	{
		get
		{
#pragma warning disable 0612
			return LocalizationManager.Instance.localizationSettings.languageMaps;
#pragma warning restore 0612
		}
	}

	/// <summary>
	/// Null map entries are skipped, so positions in this sequence can differ from the list indices
	/// used by the index helpers below.
	/// </summary>
	static IEnumerable<string> GetAllLanguageOptions()
	{
		foreach ( var map in LanguageMaps )
		{
			if ( map != null )
			{
				yield return map.languageId;
			}
		}
	}

	/// <summary>
	/// Returns -1 when no map matches the current language, as List.FindIndex does.
	/// </summary>
	static int GetIndexOfCurrentSelectedLanguage()
	{
		return LanguageMaps.FindIndex( langMap => langMap.languageId == LocalizationManager.Instance.GetCurrentLanguage() );
	}

	/// <summary>
	/// index is not range-checked and must lie within the languageMaps list, e.g. a non-negative
	/// value from GetIndexOfCurrentSelectedLanguage.
	/// </summary>
	static void SetLanguageByIndex( int index )
	{
		string newLanguage = LocalizationManager.Instance.localizationSettings.languageMaps[ index ].languageId;
		LocalizationManager.Instance.localizationSettings.ChangeLanguage( newLanguage );
	}
}
