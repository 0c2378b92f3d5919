/*
 * Supplies fixed string keys. Each static property returns a literal equal to its own name, so
 * code that sends a message and code that listens for it can name the same key through a property
 * instead of retyping the text.
 */
namespace Torretec.Common.MessagingCenterMessages
{
    public class MessagingCenterMessages
    {
        public static string SyncDataServiceMessage { get { return "SyncDataServiceMessage"; } }
        public static string SyncDataServiceMessageBackGroundSync { get { return "SyncDataServiceMessageBackGroundSync"; } }
        public static string SyncDataServiceMessageBackGroundSyncOffline { get { return "SyncDataServiceMessageBackGroundSyncOffline"; } }
        public static string SyncDataServiceMessageCancelled { get { return "SyncDataServiceMessageCancelled"; } }
        public static string LocationUpdatedFromService { get { return "LocationUpdatedFromService"; } }
        public static string TorretecSettingsPageUpdated { get { return "TorretecSettingsPageUpdated"; } }
        public static string PatientSelectedMessage { get { return "PatientSelectedMessage"; } }
    }
}
