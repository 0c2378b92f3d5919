/*
 * Derives from FreshMvvm's FreshBasePageModel and adds ShowLoading, HideLoading and SetNavTitle,
 * whose bodies are empty, so calling them has no effect.
 */
namespace DorveLor.Core.Controls
{
    public class CustomFreshBasePageModel : FreshMvvm.FreshBasePageModel
    {
        public CustomFreshBasePageModel()
        {
        }

        ~CustomFreshBasePageModel()
        {
        }
        public void ShowLoading()
        {
        }

        public void HideLoading()
        {
        }

        public void SetNavTitle(string title)
        {
        }
    }
}
