/*
 * Keeps read news ids in PlayerPrefs as one newline-joined string under a single key; every call
 * re-reads that string and splits it into a set.
 */
using CardDatabase.DataAccess;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes.News;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using LANNOLIX.Localization;

namespace LANNOLIX.UI.News
{
	public class PlayerPrefsReadNewsManager : IReadNewsData
	{
		private static string readNewsKey = "readNewsKey";
		private static string sepString = "\n";
		private static char sepChar = '\n';
		private HashSet<string> GetReadNewsSet()
		{
			string readNews = PlayerPrefs.GetString(readNewsKey, "");
			// An empty or missing value gives an empty set rather than a set holding one blank id.
			if (readNews.IsNullOrEmpty())
			{
				return new HashSet<string>();
			}

			string[] split = readNews.Split(sepChar);
			try
			{
				return new HashSet<string>(split);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				throw;
			}
		}
		public async Task<IReadOnlyCollection<string>> GetReadNewsAsync(Action<ErrorResponse> onError)
		{
			return GetReadNewsSet();
		}

		public async Task<bool> IsNewsReadAsync(string news_id, Action<ErrorResponse> onError)
		{
			return GetReadNewsSet().Contains(news_id);
		}
		public async Task<bool> SetNewsItemReadAsync(string news_id, Action<ErrorResponse> onError)
		{
			HashSet<string> readNews = GetReadNewsSet();
			// An id that is already read returns true without writing.
			if (readNews.Contains(news_id))
				return true;

			readNews.Add(news_id);
			// Rewrites the whole list, e.g. stored "a\nb" plus c becomes a, b and c joined by
			// newlines in set order, then saves to disk.
			PlayerPrefs.SetString(readNewsKey, string.Join(sepString, readNews));
			PlayerPrefs.Save();
			return true;
		}
	}
}
