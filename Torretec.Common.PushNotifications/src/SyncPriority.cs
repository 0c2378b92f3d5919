namespace Torretec.Common.PushNotifications
{
    /// <summary>
    /// Priorities given to the sync actions a push carries; the sync runs lower numbers first.
    /// </summary>
    public static class SyncPriority
    {
        public const int Instant = 0;
        public const int Low = 10;
    }
}
