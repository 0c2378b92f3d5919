using CYVOVAN.Core.Models.Mobile;
using SQLite;
using System;
using System.Threading.Tasks;
using Torretec.Interfaces;
using Xamarin.Forms;

namespace Repository
{
    /// <summary>
    /// Single access point to the data managers.
    /// </summary>
    public class MobileEndpoints
    {
        static MobileEndpoints _instance;
        public static MobileEndpoints Instance => _instance ?? (_instance = new MobileEndpoints());

        public ConsultationManager ConsultationManager { get; } = new ConsultationManager();
    }

    public class ConsultationManager
    {
        /// <summary>
        /// The stored consultation with this id, or null.
        /// </summary>
        public async Task<Consultation> GetById(Guid id)
        {
            var repo = DependencyService.Get<IRepoService<SQLiteAsyncConnection>>();
            return await repo.Database.Table<Consultation>().Where(o => o.Id == id).FirstOrDefaultAsync();
        }
    }
}
