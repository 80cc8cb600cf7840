/*
 * Read-news store backed by the ReadNews client API: each method awaits the matching ReadNews call
 * and passes the id and error callback straight through.
 */
using RainierClientSDK.source.News;
using SharedLogicUtils.DataTypes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LANNOLIX.Localization;

namespace LANNOLIX.UI.News
{
	public class UserServiceReadNewsManager : IReadNewsData
	{

		public async Task<IReadOnlyCollection<string>> GetReadNewsAsync(Action<ErrorResponse> onError)
		{
			return await ReadNews.GetReadNewsAsync(onError);
		}

		public async Task<bool> IsNewsReadAsync(string news_id, Action<ErrorResponse> onError)
		{
			return await ReadNews.IsNewsReadAsync(news_id, onError);
		}

		public async Task<bool> SetNewsItemReadAsync(string news_id, Action<ErrorResponse> onError)
		{
			return await ReadNews.SetNewsItemReadAsync(news_id, onError);
		}
	}
}
