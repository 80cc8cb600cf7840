using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedLogicUtils.DataTypes;

namespace LANNOLIX.UI.News
{
    /// <summary>
    /// Keeps track of which news items the player has read. Errors go to onError rather than being
    /// thrown.
    /// </summary>
    public interface IReadNewsData
    {
        /// <summary>
        /// Returns all news items (by ID) the user has read
        /// </summary>
        /// <param name="onError">Error callback</param>
        /// <returns>All news items the user has read</returns>
        public Task<IReadOnlyCollection<string>> GetReadNewsAsync(Action<ErrorResponse> onError);

        /// <summary>
        /// Returns if a news item has been read.
        /// </summary>
        /// <param name="news_id">The news item to retrieve the read state</param>
        /// <param name="onError">Error callback</param>
        /// <returns>If a news item has been read.</returns>
        public Task<bool> IsNewsReadAsync(string news_id, Action<ErrorResponse> onError);

        /// <summary>
        /// Marks the news item as "read"
        /// </summary>
        /// <param name="news_id">The news item to mark as read</param>
        /// <param name="onError">Error callback</param>
        /// <returns>False if there was an error when reading or writing data, true otherwise</returns>
        public Task<bool> SetNewsItemReadAsync(string news_id, Action<ErrorResponse> onError);
    }

    /// <summary>
    /// Where read state is stored: in local PlayerPrefs or in the user service.
    /// </summary>
    public enum PlayerSaveDataMethod { PlayerPrefs, UserService}
}
