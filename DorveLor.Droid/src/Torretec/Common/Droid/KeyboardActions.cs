/*
 * Closes the soft keyboard by walking the main page's logical tree on the UI thread and unfocusing
 * each focused element.
 */
using Torretec.Interfaces;
using Xamarin.Forms;

namespace Torretec.Common.Droid
{
    public class KeyboardActions : IKeyboardActions
    {
        // The keyboard follows the focused entry; taking the focus away closes it.
        public void HideKeyboard()
        {
            Device.BeginInvokeOnMainThread(() => Unfocus(Application.Current?.MainPage));
        }

        private static void Unfocus(Element element)
        {
            if (element == null)
                return;
            if (element is VisualElement visual && visual.IsFocused)
                visual.Unfocus();
            // Recurses into all logical children, so a focused entry nested inside layouts or
            // child pages is reached.
            foreach (var child in ((IElementController)element).LogicalChildren)
                Unfocus(child);
        }
    }
}
