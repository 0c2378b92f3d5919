/*
 * Pairs a sync action with the data it carries and a success flag, all three set after
 * construction.
 */
using Torretec.Interfaces;

namespace Torretec.Common.Sync
{
    /// <inheritdoc />
    public class SyncActionWithData : ISyncActionWithData
    {
        /// <inheritdoc />
        public ISyncAction SyncAction { get; set; }
        /// <inheritdoc />
        public object Data { get; set; }
        /// <inheritdoc />
        public bool Success { get; set; }

        public SyncActionWithData()
        {
        }
    }
}
