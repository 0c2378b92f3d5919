using Torretec.Common.Sync;
using Torretec.Interfaces;

namespace Repository
{
    /// <summary>
    /// Results a sync visitor returns: other when the work was handled another way (it succeeded),
    /// error when it could not be done.
    /// </summary>
    public static class ActioningState
    {
        public static ISyncActionWithData other => new SyncActionWithData { Success = true };
        public static ISyncActionWithData error => new SyncActionWithData { Success = false };
    }
}
