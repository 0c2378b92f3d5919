/*
 * Holds only the message key string used to toggle the slide menu.
 */
namespace DorveLor.Core.Navigation
{
    public class ToggleSlideMenuNavigation
    {
        public const string Message = "OpenSlideMenuNavigation";
    }
}
