/*
 * Runs data sync as an Android started and bound service, delegating the work to the
 * ISyncDataProvider resolved from the FreshTinyIoC container. A start command reads a JSON list of
 * sync actions from the intent and, on Android O and later, puts the service in the foreground
 * with an ongoing notification. Binding returns a SyncDataBinder that wraps this instance. Each
 * sync call records its provider task in activeTasks, and when no recorded task remains it posts
 * "Complete" through MessagingCenter, first waiting five seconds if the start command has not
 * finished. Unbinding calls the provider's OnDestroy.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Renderscripts;
using Android.Util;
using Android.Widget;
using Torretec.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.Core.App;
using FreshTinyIoC;
using Newtonsoft.Json;
using Xamarin.Forms;
using Torretec.Common.MessagingCenterMessages;
using Xamarin.Essentials;

namespace Torretec.Common.Sync.BackgroundService.Android
{
    [Service]
    [IntentFilter(new[] {  "net.torretec.SyncService" })]
    public class SyncDataService : Service
    {

        // Each sync call uses a fresh Guid as its key, so overlapping calls from DoDataSync and
        // DoDataSyncAsync never collide. An empty dictionary is the sign that every sync has
        // ended.
        private ConcurrentDictionary<Guid, Task<bool>> activeTasks = new ConcurrentDictionary<Guid, Task<bool>>();

        private const string NOTIFICATION_CHANNEL_ID = "net.torretec.SyncService";

        private IBinder binder;
        private CancellationTokenSource _cts;
        private const int SERVICE_RUNNING_NOTIFICATION_ID = 124;
        static readonly string TAG = typeof(SyncDataService).FullName;
        // Set to false in OnCreate and at the beginning of OnStartCommand, and to true only once
        // OnStartCommand reaches its end. Both sync methods read it to decide whether to hold back
        // the completion message.
        bool _started = false;

        // Filled from the start intent's "SYNCACTIONS" extra. It keeps its previous value when
        // that extra is missing or does not deserialize.
        private List<SyncAction> OutstandingSync;

        /// <summary>
        /// actually does the data sync
        /// </summary>
        public void DoDataSync(List<SyncAction> syncActions = null)
        {
            #region

            // Each call replaces _cts. Its token is passed to Task.Run, and it is checked again
            // after the sync to post a cancel message.
            _cts = new CancellationTokenSource();

            Task.Run(async () =>
            {
                #region

                try
                {
                    // A null syncActions is passed to the provider unchanged.
                    var task = FreshTinyIoCContainer.Current.Resolve<ISyncDataProvider<SyncAction>>()
                        .SyncDataFromService(syncActions);

                    var id = Guid.NewGuid();

                    // The task is registered only after the provider call has already begun. It is
                    // removed again whether it completes or faults.
                    activeTasks.TryAdd(id, task);

                    try
                    {
                        await task;
                    }
                    finally
                    {
                        activeTasks.TryRemove(id, out _);
                    }


                }
                catch (Exception e)
                {
                }
                finally
                {
                    if (_cts.IsCancellationRequested) MessagingCenter.Send("SyncMessages", "Cancel");
                }

                // This count is taken after this call's own task has been removed, so only a sync
                // that finds no others still running sends "Complete". For example, with two
                // overlapping syncs, the first to finish sees a count of 1 and sends nothing.
                if (activeTasks.Count == 0)
                {
                    if (_started)
                    {
                        MessagingCenter.Send(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "Complete");
                    }
                    else
                    {
                        // Before the start command has finished, the completion message is delayed
                        // by five seconds. The listener for that message unbinds and stops the
                        // service.
                        await Task.Delay(TimeSpan.FromSeconds(5));
                        MessagingCenter.Send(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "Complete");
                    }
                }

                #endregion
            }, _cts.Token);

            #endregion
        }

        /// <summary>
        /// actually does the data sync
        /// </summary>
        public async Task<bool> DoDataSyncAsync(List<SyncAction> syncActions = null)
        {
            // This becomes true whenever the awaited task finishes without throwing. The task's
            // bool result is ignored, so a provider that returns false still produces true here.
            var succeeded = false;
            #region

            try
            {

                var task = FreshTinyIoCContainer.Current.Resolve<ISyncDataProvider<SyncAction>>()
                        .SyncDataFromService(syncActions);

                var id = Guid.NewGuid();

                activeTasks.TryAdd(id, task);

                try
                {
                    await task;
                    succeeded = true;
                }
                finally
                {
                    activeTasks.TryRemove(id, out _);
                }
            }
            catch (Exception e)
            {
               
            }

            // Uses the same last-sync-out completion rule as DoDataSync, including the five-second
            // delay.
            if (activeTasks.Count == 0)
            {
                if (_started)
                {
                    MessagingCenter.Send(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "Complete");
                }
                else
                {
                    await Task.Delay(TimeSpan.FromSeconds(5));
                    MessagingCenter.Send(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "Complete");
                }
            }

            // Returns false when the provider sync threw.
            return succeeded;

            #endregion

        }


        /// <summary>
        /// called when starting the service
        /// </summary>
        /// <param name="intent"></param>
        /// <param name="flags"></param>
        /// <param name="startId"></param>
        /// <returns></returns>
        [Obsolete("deprecated in base class")]
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            #region

            try
            {
                // Reset so that any sync finishing while this start runs delays its "Complete"
                // message.
                _started = false;

                System.Console.WriteLine("SyncService started");

                try
                {
                    // A null intent, which Android passes when it recreates a sticky service,
                    // leaves syncJSON null and OutstandingSync unchanged.
                    var syncJSON = intent?.Extras?.GetString("SYNCACTIONS");

                    if (syncJSON != null)
                    {
                        OutstandingSync = JsonConvert.DeserializeObject<List<SyncAction>>(syncJSON);
                    }


                }
                catch
                {
                }


                // The service is moved to the foreground only on O and later, the same versions on
                // which the caller uses StartForegroundService.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var notification = new NotificationCompat.Builder(this, NOTIFICATION_CHANNEL_ID)
                                    .SetContentTitle("Data syncing")
                                    .SetContentText("Syncing data")
                                    .SetOngoing(true).Build();



                    // A failure while creating the channel is swallowed, and StartForeground still
                    // runs with the notification built above.
                    try
                    {
                        var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
                        var channel = new NotificationChannel(NOTIFICATION_CHANNEL_ID, "On-going Notification", NotificationImportance.Min);
                        notificationManager.CreateNotificationChannel(channel);
                    }
                    catch
                    {
                    }


                    StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);

                    
                }

                // This is skipped if anything above throws into the outer catch, which leaves
                // _started false.
                _started = true;

            }
            catch (Exception e)
            {
            }

            #endregion

            // Sticky asks Android to recreate the service after the system kills it.
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// if created
        /// </summary>
        public override void OnCreate()
        {
            _started = false;

            base.OnCreate();
            global::Android.Util.Log.Debug(TAG, "OnCreate");
        }

        /// <summary>
        /// triggered when bound
        /// </summary>
        /// <param name="intent"></param>
        /// <returns></returns>
        public override IBinder OnBind(Intent intent)
        {
            global::Android.Util.Log.Debug(TAG, "OnBind");

            // Creates a new binder on each call. SyncDataServiceConnection marks it as bound and
            // starts a DoDataSync with no actions.
            binder = new SyncDataBinder(this);



            return binder;
        }

        /// <summary>
        /// triggered on unbound
        /// </summary>
        /// <param name="intent"></param>
        /// <returns></returns>
        public override bool OnUnbind(Intent intent)
        {
            global::Android.Util.Log.Debug(TAG, "OnUnbind");

            // Calls OnDestroy on the provider instance that the container resolves at unbind time.
            FreshTinyIoCContainer.Current.Resolve<ISyncDataProvider<SyncAction>>().OnDestroy();

            return base.OnUnbind(intent);
        }

        /// <summary>
        /// on destroy
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            global::Android.Util.Log.Debug(TAG, "OnDestroy");
        }
    }
}
