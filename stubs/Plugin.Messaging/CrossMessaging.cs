// Stands in for Xam.Plugins.Messaging: the phone settings the Android head sets.
namespace Plugin.Messaging
{
    public class PhoneSettings
    {
        /// <summary>
        /// AutoDial is only stored here; no dialer reads it.
        /// </summary>
        public bool AutoDial { get; set; }
    }

    public class MessagingSettings
    {
        public PhoneSettings Phone { get; } = new PhoneSettings();
    }

    public interface IMessaging
    {
        MessagingSettings Settings();
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new MessagingImplementation();
    }

    class MessagingImplementation : IMessaging
    {
        readonly MessagingSettings _settings = new MessagingSettings();

        public MessagingSettings Settings() => _settings;
    }
}
