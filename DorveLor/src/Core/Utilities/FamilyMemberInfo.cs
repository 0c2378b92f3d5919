using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYVOVAN.Core.Models.Mobile;
using SQLite;
using Torretec.Interfaces;

namespace DorveLor.Core.Utilities
{
    /// <summary>
    /// Downloads a patient's family: the members and whether the primary member's card is loaded.
    /// </summary>
    public class FamilyMemberInfo
    {
        private readonly IRepoService<SQLiteAsyncConnection> _repo;
        private readonly IWebApiComms _webApi;

        public FamilyMemberInfo(IRepoService<SQLiteAsyncConnection> repo, IWebApiComms webApi)
        {
            _repo = repo;
            _webApi = webApi;
        }

        /// <summary>
        /// Stores whether the member card of the family's primary member (the parent) is loaded,
        /// on the parent's local Person row, then downloads the parent's family.
        /// </summary>
        public async Task FindFamilyMemberByParent(Guid parentId)
        {
            var cardLoaded = await _webApi.GetAsync<bool>($"api/patient/primaryMemberCardLoaded/{parentId}", "");
            if (cardLoaded.Success)
            {
                var parent = await _repo.Database.Table<Person>().Where(o => o.Id == parentId).FirstOrDefaultAsync();
                if (parent != null)
                {
                    parent.PrimaryMemberCardLoaded = cardLoaded.Data;
                    await _repo.InsertOrReplace(parent);
                }
            }

            await FindFamilyMemberInfo(parentId);
        }

        /// <summary>
        /// Downloads the family members of the person and stores each as a Patient with its
        /// children and as a Person, where the family lists read them.
        /// </summary>
        public async Task FindFamilyMemberInfo(Guid personId)
        {
            var members = await _webApi.GetAsync<List<Patient>>($"api/patient/familyMembers/{personId}", "");
            if (!members.Success || members.Data == null)
                return;

            foreach (var member in members.Data)
            {
                await _repo.InsertOrReplaceWithChildren(member, true);
                await _repo.Database.InsertOrReplaceAsync(member, typeof(Person));
            }
        }
    }
}
