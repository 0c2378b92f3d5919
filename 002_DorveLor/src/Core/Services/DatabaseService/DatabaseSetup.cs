using System;
using System.Threading.Tasks;
using DorveLor.Bootstrap;
using Xamarin.Forms;

namespace DorveLor.Core.Services.DatabaseService
{
    public static class DatabaseSetup
    {
        /// <summary>
        /// Creates the tables again when recreateTables is set (the start-up sequence has already
        /// created them), then restores the signed-in context. Item1 reports whether credentials
        /// exist and Item2 whether the initial sync is complete.
        /// </summary>
        public static async Task<Tuple<bool, bool>> SetupTables(bool recreateTables, bool backgroundInit)
        {
            if (recreateTables)
                await new SetupDatabase().Run(backgroundInit);

            return await ((App)Application.Current).SetupBackgroundTasks();
        }
    }
}
