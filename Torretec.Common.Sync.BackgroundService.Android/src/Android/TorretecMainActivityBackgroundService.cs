using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FreshTinyIoC;
using Torretec.Interfaces;
using Android.Content;
using Android.OS;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Torretec.Common.MessagingCenterMessages;
using Android.App;
using Application = Android.App.Application;

namespace Torretec.Common.Sync.BackgroundService.Android
{
   /// <summary>
   /// Uses the native service to sync data, dont push up to xam forms project, but keep here, it is correctly referenced
   /// </summary>
    public class TorretecMainActivityBackgroundService : INativeSync<SyncAction>
    {
        /// <summary>
        /// Starts with a binder of null, so every path checks Binder before it uses the service. It
        /// is replaced with a fresh, unbound connection on "Complete".
        /// </summary>
        private SyncDataServiceConnection ServiceConnection;
        private Activity App;
        /// <summary>
        /// Guards against a second StartService/BindService while a start is already in flight. It
        /// is cleared only by the "Complete" handler.
        /// </summary>
        private bool StartServiceCalled;

        public TorretecMainActivityBackgroundService(Activity app)
        {
            App = app;
        }

        /// <summary>
        /// call in mainactivity oncreate, registers the servicde
        /// </summary>
        public void OnCreate()
        {
            // Must run before OnStart, because ExecuteService reads ServiceConnection.Binder
            // without a null check on the connection itself.
            ServiceConnection = new SyncDataServiceConnection(null);
            RegisterServices();
        }

        /// <summary>
        /// call in main activity start, syncs up all sync data - will kick of a service to sync any remaining items
        /// </summary>
        public void OnStart()
        {
            // Runs off the calling thread so that OnStart never waits on the sync. The result is
            // discarded.
            Task.Run(async () => await ExecuteService());
        }

        /// <summary>
        /// provide no other functions in the native code, all sync operations are in this namespace
        /// </summary>
        public void OnStop()
        {
           
        }

        /// <summary>
        /// just sets up the messages from the app
        /// </summary>
        public void RegisterServices()
        {
           
            // Unsubscribes first so that calling this again does not stack duplicate handlers for
            // the same message.
            MessagingCenter.Unsubscribe<string, List<SyncAction>>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessageBackGroundSync);
            MessagingCenter.Subscribe<string, List<SyncAction>>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessageBackGroundSync, async (a, actions) =>
            {
                #region

                System.Console.WriteLine( "MAIN THREAD SyncDataServiceMessageBackGroundSync " + MainThread.IsMainThread);


                // Moves the sync off the messaging thread. The subscriber awaits it only to keep
                // failures inside this lambda.
                await Task.Run(async () =>
                {
                    await ExecuteService(actions);
                });

                #endregion
            });

            // Sent by the service once no tracked sync tasks remain. It tears down the bind and
            // the service so the next ExecuteService starts again.
            MessagingCenter.Subscribe<string>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "Complete", (a) =>
            {
                #region

                try
                {
                    // Unbinding and stopping are done on the main thread. Any exception is
                    // swallowed so the teardown never throws into the messaging call.
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                // UnbindService is only called when the connection reported a
                                // bind, which avoids unbinding a connection that was never bound.
                                if (ServiceConnection?.Binder?.IsBound == true)
                                {
                                    Application.Context.UnbindService(ServiceConnection);
                                }
                                ServiceConnection?.Binder?.Service?.StopSelf();
                                // On Android O and later the service was started in the
                                // foreground, so its ongoing notification is also removed here.
                                if (Build.VERSION.SdkInt >= BuildVersionCodes.O) 
                                {
                                    ServiceConnection?.Binder?.Service?.StopForeground(true);
                                }
                                // The connection is replaced with one whose Binder is null, so the
                                // next ExecuteService takes the start-and-bind path.
                                ServiceConnection = new SyncDataServiceConnection(null);
                                // The new connection has no binder, so this call finds a null
                                // Service and does nothing.
                                ServiceConnection?.Binder?.Service?.StopService(new Intent(Application.Context, typeof(SyncDataService)));
                                StartServiceCalled = false;
                            }
                            catch (Exception)
                            {
                            }
                        });
                }
                catch (Exception ex)
                {
                }

                #endregion
            });
           
        }

        /// <summary>
        /// used to send up any syn data provided, normally on app start, and send up all sync data, this app is calling out, not the service
        /// </summary>
        public async Task<bool> ExecuteService(List<SyncAction> syncActions = null)
        {
            #region

            // If the service is already bound, the work goes straight to it and no new start or
            // bind happens.
            if (ServiceConnection.Binder != null && ServiceConnection.Binder.IsBound)
            {
                return await ServiceConnection.Binder.Service?.DoDataSyncAsync(syncActions);
            }

            if (!StartServiceCalled)
            {
                StartServiceCalled = true;
                System.Console.WriteLine("App", "Calling Sync StartService");
                Intent intent;
                // On Android O and later a background start must use StartForegroundService. The
                // service then calls StartForeground in OnStartCommand.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var startServiceIntent = new Intent(Application.Context, typeof(SyncDataService));
                    // Actions travel as JSON under "SYNCACTIONS". A null list serializes to the
                    // text "null", which the service deserializes back to null.
                    startServiceIntent.PutExtra("SYNCACTIONS", JsonConvert.SerializeObject(syncActions));
                    Application.Context.StartForegroundService(startServiceIntent);
                }
                else
                {
                    var startServiceIntent = new Intent(Application.Context, typeof(SyncDataService));
                    startServiceIntent.PutExtra("SYNCACTIONS", JsonConvert.SerializeObject(syncActions));
                    Application.Context.StartService(startServiceIntent);
                }
                
                intent = new Intent(Application.Context, typeof(SyncDataService));
                 System.Console.WriteLine("App", "Calling sync service binding");

                    // AutoCreate creates the service for the bind if it is not already running.
                    // Binding completes later in OnServiceConnected, not here.
                    Application.Context.BindService(intent, ServiceConnection, Bind.AutoCreate);
            }
            // Binding is asynchronous, so straight after BindService this is normally still false
            // and the fallback below runs instead.
            if (ServiceConnection.Binder != null && ServiceConnection.Binder.IsBound)
            {
                return await ServiceConnection.Binder.Service?.DoDataSyncAsync(syncActions);
            }

            // If no bound service is available, the shared provider is resolved from the container
            // and synced in this process directly.
            return await FreshTinyIoCContainer.Current.Resolve<ISyncDataProvider<SyncAction>>().SyncDataFromService(syncActions);


            #endregion
        }
    }

    /// <summary>
    /// data binder for sharing data between the native and main app
    /// </summary>
    public class SyncDataBinder : global::Android.OS.Binder
    {
        protected SyncDataService service;

        /// <summary>
        /// the bidner
        /// </summary>
        public SyncDataBinder(SyncDataService service)
        {
            this.service = service;
        }

        /// <summary>
        /// service
        /// </summary>
        public SyncDataService Service
        {
            get { return service; }
        }

        /// <summary>
        /// weather bound
        /// </summary>
        public bool IsBound { get; set; }
    }

    /// <summary>
    /// connection class allows Dependency injecting system to access native services
    /// </summary>
    public class SyncDataServiceConnection : Java.Lang.Object, IServiceConnection
    {
        #region

        protected SyncDataBinder binder;

        public SyncDataServiceConnection(SyncDataBinder binder)
        {
            if (binder != null)
            {
                this.binder = binder;
            }
        }

        public SyncDataBinder Binder
        {
            get { return binder; }
            set { binder = value; }
        }

        #endregion

        /// <summary>
        /// if connected get the servide
        /// </summary>
        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // The binder only arrives as SyncDataBinder when the service runs in the same process.
            // Any other binder is ignored.
            if (service is SyncDataBinder serviceBinder)
            {
                binder = serviceBinder;
                binder.IsBound = true;

                global::Android.Util.Log.Debug("ServiceConnection", "OnServiceConnected Called");

                // Once a bind succeeds, a sync of every pending item is started at once (null
                // actions) without waiting for a caller.
                serviceBinder.Service.DoDataSync();
            }
        }

        /// <summary>
        /// if disconnected destroy
        /// </summary>
        public void OnServiceDisconnected(ComponentName name)
        {
            // Android calls this when the service connection is lost, which only happens after a
            // successful connect, so binder is set here.
            binder.IsBound = false;

            global::Android.Util.Log.Debug("ServiceConnection", "Service unbound");
        }
    }
}
