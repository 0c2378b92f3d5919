using FreshMvvm;
using Xamarin.Forms;

namespace DorveLor.Core
{
    public static class PageExtensions
    {
        /// <summary>
        /// The page's page model: its BindingContext when that is a T, otherwise a T resolved from
        /// the container and set as the BindingContext.
        /// </summary>
        public static T GetModel<T>(this Page page) where T : class
        {
            if (page.BindingContext is T model)
                return model;

            model = FreshIOC.Container.Resolve<T>();
            page.BindingContext = model;
            return model;
        }
    }
}
