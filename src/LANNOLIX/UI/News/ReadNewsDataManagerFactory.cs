/*
 * Picks the read-news store: the PlayerPrefs method gets the local store, and every other method
 * gets the user-service store.
 */
using CardDatabase.DataAccess;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes.News;
using UnityEngine;
using LANNOLIX.Localization;

namespace LANNOLIX.UI.News
{
	public static class ReadNewsDataManagerFactory
	{
		public static IReadNewsData Create(PlayerSaveDataMethod saveMethod)
		{
			if (saveMethod == PlayerSaveDataMethod.PlayerPrefs)
			{
				return new PlayerPrefsReadNewsManager();
			}
			else
			{
				return new UserServiceReadNewsManager();
			}
		}
	}
}
