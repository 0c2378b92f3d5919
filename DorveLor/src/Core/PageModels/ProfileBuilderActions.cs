using System;
using System.Threading.Tasks;

namespace DorveLor.Core.PageModels
{
    /// <summary>
    /// Loads a profile record into a ProfileBuilderPageModel, with the page's actions for going home
    /// and for opening a document of the profile.
    /// </summary>
    public class ProfileBuilderActions
    {
        private readonly ProfileBuilderPageModel _page;

        public ProfileBuilderActions(ProfileBuilderPageModel page)
        {
            _page = page;
        }

        public Func<object, Task<bool>> GoHome { get; private set; }

        public Func<object, Task<bool>> CloseFile { get; private set; }

        /// <summary>
        /// Makes the profile the page's current item and reloads the form from it; false when there
        /// is no profile.
        /// </summary>
        public async Task<bool> LoadProfile(object profile, Func<object, Task<bool>> goHome, Func<object, Task<bool>> closeFile)
        {
            GoHome = goHome;
            CloseFile = closeFile;
            if (profile == null)
                return false;
            _page.CurrentItem = profile;
            await _page.LoadDetails();
            return true;
        }
    }
}
