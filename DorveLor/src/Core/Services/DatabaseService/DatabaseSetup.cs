using System;
using System.Threading.Tasks;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Bootstrap;
using FreshMvvm;
using SQLite;
using Xamarin.Forms;

namespace DorveLor.Core.Services.DatabaseService
{
    public static class DatabaseSetup
    {
        /// <summary>
        /// Creates the tables again when recreateTables is set (the start-up sequence has already
        /// created them), adds the tables of the synced types that SetupDatabase leaves out, then
        /// restores the signed-in context. Item1 reports whether credentials exist and Item2
        /// whether the initial sync is complete.
        /// </summary>
        public static async Task<Tuple<bool, bool>> SetupTables(bool recreateTables, bool backgroundInit)
        {
            if (recreateTables)
                await new SetupDatabase().Run(backgroundInit);

            // Types the sync maps (SetupDatabaseMapping) or the pages query that have no table yet;
            // a download or upload of them would otherwise fail with "no such table".
            var db = FreshIOC.Container.Resolve<SQLiteAsyncConnection>();
            await db.CreateTablesAsync<
                ConsultationVital,
                ConsultationExaminationItem,
                ConsultationExaminationPropertyItem,
                ConsultationExaminationTypeItemValue,
                PersonMedicalHistoryItem>();
            await db.CreateTablesAsync<
                PersonMedicalHistoryPropertyItem,
                MedicalAidScheme,
                MedicalAid,
                PatientMedicalAidScheme>();

            return await ((DorveLor.App)Application.Current).SetupBackgroundTasks();
        }
    }
}
