using System;
using System.Threading.Tasks;
using DorveLor.Core.PageModels;
using Newtonsoft.Json.Linq;
using SQLite;
using Torretec.Interfaces;
using Xamarin.Forms;

namespace DorveLorRepo.StaticHelperLogic
{
    /// <summary>
    /// Loads the record a profile setup names into a page.
    /// </summary>
    public static class HybridWebViewHelper
    {
        /// <summary>
        /// Reads the record of type setup.Item1.Type with id setup.Item2 and hands it to
        /// loadProfile. A host view is bound to the record; onMessage receives the record as JSON.
        /// Nothing happens when the setup has no id or the record is not stored.
        /// </summary>
        public static async void LoadInto(Tuple<ProfileBuilderSetup, Guid?> setup, IRepoService<SQLiteAsyncConnection> repo,
            ProfileBuilderPageModel pageModel, Func<object, Task<bool>> loadProfile, View host, Action<JObject> onMessage)
        {
            if (setup?.Item1?.Type == null || setup.Item2 == null)
                return;
            var item = await repo.Database.FindAsync(setup.Item2.Value, new TableMapping(setup.Item1.Type));
            if (item == null)
                return;
            pageModel.CurrentItemId = setup.Item2;
            if (host != null)
                host.BindingContext = item;
            await loadProfile(item);
            onMessage?.Invoke(JObject.FromObject(item));
        }
    }
}
