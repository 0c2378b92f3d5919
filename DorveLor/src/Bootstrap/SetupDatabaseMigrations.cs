/*
 * Runs once-per-start database upkeep for the app's local SQLite store, guarded by keys in
 * Xamarin.Essentials Preferences. Each one-time step checks a boolean preference and sets it after
 * its work, so later runs skip it. The steps seed two fixed Workflow rows, copy each lookup row's
 * Id into its second id column, and prune SyncAction rows. The SyncAction pruning runs at most
 * once every three days, while a narrower infinite-retry purge at the end runs on every call. Any
 * exception stops the remaining steps and is rethrown to the caller.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Torretec.Interfaces;
using Torretec.Common.Sync;
using Torretec.Interfaces.Strategy;
using CYVOVAN.Core.Models.Mobile;
using FreshMvvm;
using SQLite;
using System.Linq;
using System.Collections.Generic;

namespace DorveLor.Bootstrap
{
    public class SetupDatabaseMigrations : IStrategy
    {
        public Object Parameter { get; set; }
        public object Result { get; private set; }

        /// <summary>
        /// backgroundInit is not read; every call performs the same steps, resolving its services
        /// from the FreshIOC container.
        /// </summary>
        public async Task Run(bool backgroundInit = false)
        {
            try
            {                
                var _repo = FreshIOC.Container.Resolve<IRepoService<SQLiteAsyncConnection>>();
                var _creds = FreshIOC.Container.Resolve<ICredentialService>();

                var workflowRequestVCAdded = Preferences.Get("requestVC_workflow", false);
                // The flag is set only inside the insert branch, so if row 999 already exists the
                // lookup repeats on every run.
                if(!workflowRequestVCAdded)
                {
                    var workflow = await _repo.Database.Table<Workflow>().Where(o => o.Id == 999).FirstOrDefaultAsync();
                    if(workflow == null)
                    {
                        // Id 999 is set explicitly, and the two false arguments go to the
                        // repository's Insert.
                        await _repo.Insert(new Workflow
                        {
                            Id = 999,
                            IsActiveStatus = true,
                            Name = "Request Virtual Consultation",
                            Datestamp = DateTime.Now,
                            Status = 1,
                            ServerCreated = false
                        }, false, false);
                        Preferences.Set("requestVC_workflow", true);
                    }
                }

                var workflowRequestVCPracitionerOfflineAdded = Preferences.Get("requestVCOffline_workflow", false);
                if (!workflowRequestVCPracitionerOfflineAdded)
                {
                    var workflow = await _repo.Database.Table<Workflow>().Where(o => o.Id == 1000).FirstOrDefaultAsync();
                    if (workflow == null)
                    {
                        // Same pattern as workflow 999, with the fixed Id 1000 and its own
                        // preference key.
                        await _repo.Insert(new Workflow
                        {
                            Id = 1000,
                            IsActiveStatus = true,
                            Name = "Request Virtual Consultation - No doctors available",
                            Datestamp = DateTime.Now,
                            Status = 1,
                            ServerCreated = false
                        }, false, false);
                        Preferences.Set("requestVCOffline_workflow", true);
                    }
                }

                // The default of year 2000 makes the first run after install always prune.
                var lastCleanupDate = Preferences.Get("lastCleanup", new DateTime(2000, 01, 01));
                if (DateTime.Now > lastCleanupDate.AddDays(3))
                {
                    // The timestamp is saved before the queries, so a failing delete still waits
                    // three more days before retrying.
                    Preferences.Set("lastCleanup", DateTime.Now);

                    // Dates are truncated to midnight: if today is the 10th, yesterday is the 9th
                    // at 00:00, so only actions added on the 8th or earlier (or exactly at
                    // midnight on the 9th) qualify.
                    var yesterday = DateTime.Now.Date.AddDays(-1);
                    var twoDays = DateTime.Now.Date.AddDays(-2);
                    var completedSyncActions = await _repo.Database.Table<SyncAction>()
                        .Where(o => o.Processed && o.DateAdded <= yesterday).ToListAsync();
                    var veryOld = await _repo.Database.Table<SyncAction>()
                        .Where(o => !o.Processed && o.DateAdded <= yesterday && o.FailedCount > 100).ToListAsync();
                    var infiniteOld = await _repo.Database.Table<SyncAction>()
                        .Where(o => o.AllowInfiniteRetries && !o.Processed && o.DateAdded <= twoDays && o.FailedCount >= 5).ToListAsync();
                    // The three result lists are merged into one batch delete.
                    completedSyncActions.AddRange(veryOld);
                    completedSyncActions.AddRange(infiniteOld);
                    if (completedSyncActions != null && completedSyncActions.Count > 0)
                        await _repo.Database.DeleteAllAsync(completedSyncActions);
                }


                var questionnaireLookupGroup_migration = Preferences.Get("QuestionnaireLookupGroup_migration", false);
                if(!questionnaireLookupGroup_migration)
                {
                    var groups = await _repo.Database.Table<QuestionnaireLookupGroup>().ToListAsync();
                    foreach(var group in groups)
                    {
                        // Each row's Id is copied into its QuestionnaireLookupGroupId field and
                        // saved back. The flag is set only after the loop, so an exception partway
                        // through repeats the whole pass next run.
                        group.QuestionnaireLookupGroupId = group.Id;
                        await _repo.InsertOrUpdate(group);
                    }
                    Preferences.Set("QuestionnaireLookupGroup_migration", true);
                }


                var questionnaireLookupGroupValue_migration = Preferences.Get("QuestionnaireLookupGroupValue_migration", false);
                if (!questionnaireLookupGroupValue_migration)
                {
                    var groups = await _repo.Database.Table<QuestionnaireLookupValue>().ToListAsync();
                    foreach (var group in groups)
                    {
                        // Same one-time copy for lookup values, stored under its own preference
                        // key.
                        group.QuestionnaireLookupValueId = group.Id;
                        await _repo.InsertOrUpdate(group);
                    }
                    Preferences.Set("QuestionnaireLookupGroupValue_migration", true);
                }

                var stale = DateTime.Now.Date.AddDays(-1);
                // Unlike the three-day cleanup, this runs on every call with a one-day cutoff.
                // Infinite-retry actions with at least five failures are deleted once added on or
                // before yesterday's midnight.
                var infiniteStale = await _repo.Database.Table<SyncAction>().Where(o => o.AllowInfiniteRetries && !o.Processed && o.DateAdded <= stale && o.FailedCount >= 5).ToListAsync();
                if (infiniteStale != null && infiniteStale.Count > 0)
                    await _repo.Database.DeleteAllAsync(infiniteStale);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
