using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.PageModels;
using DorveLor.Providers.Interfaces;
using Repository.Models;
using SQLite;
using Torretec.Interfaces;

namespace DorveLor.Providers
{
    /// <summary>
    /// The signed-in user's record and the patient's draft consultation, kept in the local database.
    /// </summary>
    public class CyvovanRepo : ICyvovanRepo
    {
        private readonly ICredentialService _creds;
        private readonly IWebApiComms _webApi;
        private readonly IRepoService<SQLiteAsyncConnection> _repo;
        private readonly ISelectedUser _selectedUser;

        public CyvovanRepo(ICredentialService creds, IWebApiComms webApi, IRepoService<SQLiteAsyncConnection> repo, ISelectedUser selectedUser)
        {
            _creds = creds;
            _webApi = webApi;
            _repo = repo;
            _selectedUser = selectedUser;
        }

        public DBUser CurrentUser { get; private set; }

        /// <summary>
        /// Refreshes the signed-in user's row from the credentials and the server profile, creating
        /// it on first sign-in, and makes it CurrentUser. False when the profile could not be fetched;
        /// the row is saved either way.
        /// </summary>
        public async Task<bool> GetProfileData()
        {
            var userId = _creds.UserId;
            var user = await _repo.Database.Table<DBUser>().Where(o => o.Id == userId).FirstOrDefaultAsync()
                       ?? new DBUser { Id = userId };
            user.Username = _creds.UserName;
            user.DeviceId = _creds.DeviceId;

            var profile = await _webApi.GetAsync<UserProfileDTO>("api/user/profile", "");
            if (profile.Success && profile.Data != null)
            {
                user.FirstName = profile.Data.Firstname;
                user.LastName = profile.Data.Lastname;
            }

            await _repo.InsertOrUpdate(user);
            CurrentUser = user;
            return profile.Success;
        }

        /// <summary>
        /// Loads the signed-in user's stored row into CurrentUser; false when there is none.
        /// </summary>
        public async Task<bool> LoadUser()
        {
            var userId = _creds.UserId;
            CurrentUser = await _repo.Database.Table<DBUser>().Where(o => o.Id == userId).FirstOrDefaultAsync();
            return CurrentUser != null;
        }

        /// <summary>
        /// The consultation a new-consultation page works on, and whether its stored files should be
        /// loaded: the given consultation, or on a return from the camera, gallery or checkout the
        /// current draft (both with files); otherwise a new draft for the signed-in user.
        /// </summary>
        public async Task<Tuple<Consultation, bool>> SetupConsultation(ISelectedUser _selectedUser, bool NavigatedExternallyForFiles = false, Guid? overrideConsultationId = null)
        {
            var draft = (int)Repository.Constants.WorkFlowStatuses.Draft;
            var userId = _creds.UserId;
            Consultation consultation = null;

            if (overrideConsultationId != null)
            {
                var id = overrideConsultationId.Value;
                consultation = await _repo.Database.Table<Consultation>().Where(o => o.Id == id).FirstOrDefaultAsync();
            }
            else if (NavigatedExternallyForFiles)
            {
                var currentId = _selectedUser.ConsultationId ?? Guid.Empty;
                consultation = await _repo.Database.Table<Consultation>().Where(o => o.Id == currentId && o.WorkFlowId == draft).FirstOrDefaultAsync();
                if (consultation == null)
                    consultation = await _repo.Database.Table<Consultation>().Where(o => o.UserId == userId && o.WorkFlowId == draft)
                        .OrderByDescending(o => o.ConsultationDate).FirstOrDefaultAsync();
            }

            if (consultation != null)
            {
                _selectedUser.ConsultationId = consultation.Id;
                return new Tuple<Consultation, bool>(consultation, true);
            }

            consultation = new Consultation
            {
                WorkFlowId = draft,
                OnsetDate = DateTime.Now,
                SymptonPeriod = "Days",
                UserId = userId,
                ConsultationDate = DateTime.Now
            };
            await _repo.InsertOrUpdate(consultation);
            _selectedUser.ConsultationId = consultation.Id;
            return new Tuple<Consultation, bool>(consultation, false);
        }

        /// <summary>
        /// Applies update to every stored row matching where and saves it; when none matches, a new
        /// row is created, updated and saved.
        /// </summary>
        public async Task<bool> AdvancedUpsert<T>(Expression<Func<T, bool>> where, Func<T, Task> update) where T : new()
        {
            var rows = await _repo.Database.Table<T>().Where(where).ToListAsync();
            if (rows.Count == 0)
                rows.Add(new T());

            foreach (var row in rows)
            {
                await update(row);
                await _repo.InsertOrUpdate(row);
            }

            return true;
        }
    }
}
