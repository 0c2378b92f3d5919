using CYVOVAN.Core.Models.Mobile;
using Repository.Models;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace DorveLor.Providers.Interfaces
{
    public interface ICyvovanRepo
    {
        DBUser CurrentUser { get; }

        Task<bool> GetProfileData();

        Task<bool> LoadUser();

        /// <summary>
        /// The Tuple pairs the consultation with a flag; overrideConsultationId is null unless a
        /// specific consultation is wanted.
        /// </summary>
        Task<Tuple<Consultation, bool>> SetupConsultation(ISelectedUser _selectedUser, bool NavigatedExternallyForFiles = false, Guid? overrideConsultationId = null);

        /// <summary>
        /// Updates the stored rows matching where with update, or a new row when none matches.
        /// </summary>
        Task<bool> AdvancedUpsert<T>(Expression<Func<T, bool>> where, Func<T, Task> update) where T : new();
    }
}
