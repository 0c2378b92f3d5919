using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CYVOVAN.Core.Models.Mobile;
using FreshMvvm;
using SQLite;
using Torretec.Interfaces;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
    public class MessagesPageModel : FreshBasePageModel
    {
        private readonly IRepoService<SQLiteAsyncConnection> _repo;

        public MessagesPageModel(IRepoService<SQLiteAsyncConnection> repo)
        {
            _repo = repo;
        }

        /// <summary>
        /// The shared list, so messages loaded once stay when the page is shown again.
        /// </summary>
        public ObservableCollection<VMNotification> Messages => CyvovanGlobals.Current.Messages;

        /// <summary>
        /// Reloads the stored notifications, newest first, into the shared list.
        /// </summary>
        public async Task RefreshAsync()
        {
            var messages = await _repo.Database.Table<VMNotification>().ToListAsync();
            Device.BeginInvokeOnMainThread(() =>
            {
                Messages.Clear();
                foreach (var message in messages.OrderByDescending(o => o.Datestamp))
                    Messages.Add(message);
            });
        }
    }
}
