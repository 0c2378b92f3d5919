/*
 * Feeds the medicine and medicine-category pickers from the local SQLite tables. Two methods turn
 * the selected data object into the picker's current entry, and two search a table by name. Each
 * result is a ControlLookup made of the row's Id as text and its Name.
 */
using CYVOVAN.Core.Models.Mobile;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;

namespace Repository.Services
{
    /// <summary>
    /// Lookup sources of the medicine and medicine-category pickers. The "current" lookups come from
    /// the selected user's data when it is a medicine or a medicine category.
    /// </summary>
    public static class MedicineBindableSource
    {
        /// <summary>
        /// Reads no table: a Medicine gives its own Id and Name, and anything else, null included,
        /// gives null.
        /// </summary>
        public static async Task<ControlLookup> GetAppMedicineLookupId(IRepoService<SQLiteAsyncConnection> repo, Guid? projectId, object data)
        {
            var medicine = data as Medicine;
            if (medicine == null) return null;
            return new ControlLookup(medicine.Id.ToString(), medicine.Name);
        }

        /// <summary>
        /// Only medicines of categoryId are returned. The filter matches case-insensitively
        /// anywhere in the name, and a null or empty filter matches all. Results are sorted by name
        /// and capped at 100, so a broad filter may not list every match.
        /// </summary>
        public static async Task<List<ControlLookup>> GetMedicineLookups(string filter, IRepoService<SQLiteAsyncConnection> repo, Guid? projectId, Guid categoryId)
        {
            var search = filter?.ToLower();
            // Filtering, ordering and the limit run as one SQLite query; only the mapping to
            // ControlLookup happens in memory.
            return (await repo.Database.Table<Medicine>()
                .Where(z => z.MedicineCategoryId == categoryId && (search == null || search == "" || z.Name.ToLower().Contains(search)))
                .OrderBy(o => o.Name)
                .Take(100)
                .ToListAsync()).Select(o => new ControlLookup(o.Id.ToString(), o.Name)).ToList();
        }

        public static async Task<ControlLookup> GetAppMedicineCategoryLookupId(IRepoService<SQLiteAsyncConnection> repo, Guid? projectId, object data)
        {
            // A MedicineCategory gives its own Id and a Medicine gives its MedicineCategoryId, so
            // a selected medicine shows the category it belongs to.
            Guid? categoryId = (data as MedicineCategory)?.Id ?? (data as Medicine)?.MedicineCategoryId;
            if (categoryId == null) return null;
            // The row is read so the lookup carries the stored name; a category id with no row
            // gives null.
            var category = await repo.Database.Table<MedicineCategory>().Where(o => o.Id == categoryId).FirstOrDefaultAsync();
            if (category == null) return null;
            return new ControlLookup(category.Id.ToString(), category.Name);
        }

        /// <summary>
        /// Same search as GetMedicineLookups, but over all categories with no category restriction.
        /// </summary>
        public static async Task<List<ControlLookup>> GetMedicineCategoryLookups(string filter, IRepoService<SQLiteAsyncConnection> repo)
        {
            var search = filter?.ToLower();
            return (await repo.Database.Table<MedicineCategory>()
                .Where(z => search == null || search == "" || z.Name.ToLower().Contains(search))
                .OrderBy(o => o.Name)
                .Take(100)
                .ToListAsync()).Select(o => new ControlLookup(o.Id.ToString(), o.Name)).ToList();
        }
    }
}
