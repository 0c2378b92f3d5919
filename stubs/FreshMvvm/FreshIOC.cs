// Stand-in for FreshMvvm's FreshIOC: the app-wide container, the same one as FreshTinyIoCContainer.Current.
using FreshTinyIoC;

namespace FreshMvvm
{
    public static class FreshIOC
    {
        public static FreshTinyIoCContainer Container => FreshTinyIoCContainer.Current;
    }
}
