/*
 * Payload pairing a navigation type with untyped data, identified by the Message key.
 */
namespace DorveLor.Core.Navigation
{
    public class MasterNavigationMessage
    {
        public const string Message = "MasterNavigationMessage";

        public MasterNaviationType NavigationType { get; set; }

        public object NavigationData { get; set; }
    }
}
