using System.IO;
using Android.App;
using Android.Content;
using Torretec.Interfaces;

namespace Torretec.Common.Droid
{
    public class MobileHelper : IMobileHelper
    {
        private readonly Context _context;

        public MobileHelper(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// A stored path from an earlier install or another device points at the same file name in
        /// this app's data folder.
        /// </summary>
        public string GetCorrectPathForFile(string path)
        {
            if (string.IsNullOrEmpty(path) || File.Exists(path))
                return path;
            return Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, Path.GetFileName(path));
        }

        public void TerminateApp()
        {
            var activity = _context as Activity ?? Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity as Activity;
            activity?.Finish();
        }
    }
}
