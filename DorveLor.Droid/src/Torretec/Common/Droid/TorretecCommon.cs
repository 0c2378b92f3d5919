using Android.Content;
using FreshTinyIoC;
using SQLite;
using Torretec.Interfaces;

namespace Torretec.Common.Droid
{
    /// <summary>
    /// Registers the platform services that the shared code resolves, and the SQLite library that
    /// encrypts the local database with its key.
    /// </summary>
    public static class TorretecCommon
    {
        public static void Init(string soundFolder, Context context, string appName)
        {
            // sqlite-net's SQLiteConnection sets the plain e_sqlite3 provider in its static
            // constructor, which would ignore the key; it runs first, then sqlite3mc replaces it.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SQLiteConnection).TypeHandle);
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3mc());

            var container = FreshTinyIoCContainer.Current;
            container.Register<IMobileHelper>(new MobileHelper(context));
            container.Register<IFileProvider>(new FileProvider());
            container.Register<IAudioService>(new AudioService(soundFolder, appName));
            container.Register<IKeyboardActions>(new KeyboardActions());
        }
    }
}
