/*
 * Exercises the Android head's background sync service and its card checkout. StartAndroid starts
 * the main loop if it isn't running, creates the Application object and initialises Forms on a new
 * PayingActivity, and both tests build on that activity. The sync test points a SyncDataProvider
 * and the token client's static configuration at a local HttpListener that records each request as
 * "METHOD path". It then drives the service through a held first run and a second run carrying one
 * queued action, and checks the upload, the action's Processed flag and the lifecycle lines the
 * service writes to standard error. The checkout test opens a checkout on the main loop and
 * expects a null transaction and the checkout opened with the given id, result URL and brands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Com.Oppwa.Mobile.Connect.Checkout.Dialog;
using CYVOVAN.Core.Models.Mobile;
using FreshTinyIoC;
using SQLite;
using Torretec.Common;
using Torretec.Common.Repo;
using Torretec.Common.Sync;
using Torretec.Common.Sync.BackgroundService.Android;
using Torretec.Interfaces;
using Torretec.PeachPayment.Android;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace DorveLor.Tests
{
    /// <summary>
    /// The Android head's background sync service (006) and card checkout (007), on the Android
    /// stand-in's main loop.
    /// </summary>
    public class AndroidHeadTests
    {
        // An activity that hands checkout results to the payment, as MainActivity does.
        class PayingActivity : Activity
        {
            /// <summary>
            /// Must be set before a checkout starts, since every activity result is forwarded to
            /// it.
            /// </summary>
            public IPeachPayment Payment;
            /// <summary>
            /// The Android result enum is passed on as its integer code.
            /// </summary>
            protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) => Payment.OnActivityResult(requestCode, (int)resultCode, data);
        }

        static Activity StartAndroid()
        {
            // Started once per process; later tests reuse the running loop.
            if (!MainLoop.IsRunning) MainLoop.Start();
            new Android.App.Application(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            var activity = new PayingActivity();
            // Forms is bound to this activity before any service or payment is built on it.
            Xamarin.Forms.Forms.Init(activity, null);
            return activity;
        }

        [Fact]
        public async Task QueuedUploadRunsThroughTheStartedAndBoundSyncService()
        {
            var activity = StartAndroid();

            // The server: records what is uploaded.
            var url = TestSetup.FreeLocalUrl();
            // Every request is answered 200 with an empty body; only its method and path are kept.
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var uploads = new List<string>();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContextAsync throws once the listener is stopped in the finally block,
                    // which ends the loop.
                    try { context = await listener.GetContextAsync(); }
                    catch { return; }
                    // Locked because the test thread reads the list while requests arrive.
                    lock (uploads) uploads.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                }
            });

            var dbPath = TestSetup.TempFile("service.db3");
            var db = new SQLiteAsyncConnection(dbPath);
            // Only the sync queue and the follow-up type tables exist, which is all this upload
            // touches.
            await db.CreateTablesAsync<SyncAction, FollowUpType>();
            var repo = new RepoService(db);
            var creds = new TestCredentials();
            // Static configuration: it stays pointed at this listener for any later test in the
            // process.
            TokenClientService.Configuration = new IdentityConfiguration { ServicesApi = url };
            var sync = new SyncDataProvider(new WebApiCommsService(repo, creds, null, "1", url + "comms/"), repo, creds);
            FreshTinyIoCContainer.Current.Register<ISyncDataProvider<SyncAction>>(sync);

            var log = new StringWriter();
            var stderr = Console.Error;
            // The service logs from other threads, so the writer is synchronised; the original is
            // restored in finally.
            Console.SetError(TextWriter.Synchronized(log));
            // Continuations run asynchronously, so the Complete callback does not run the test's
            // code on the messaging thread.
            var complete = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            MessagingCenter.Subscribe<string>(this, "Complete", _ => complete.TrySetResult(true));
            try
            {
                var service = new TorretecMainActivityBackgroundService(activity);
                service.OnCreate();

                // Held until the service is bound, as at app start while the app loads.
                sync.BlockTillAppIsLoaded = true;
                // Queued while BlockTillAppIsLoaded is true, so this empty run waits.
                var first = service.ExecuteService(new List<SyncAction>());
                // Android starts the service and connects the binding on the main thread.
                await MainLoop.InvokeAsync(() => { });

                // addSync: true queues a SyncAction for the new row; the table was empty, so the
                // next line gets that one.
                await repo.InsertOrUpdate(new FollowUpType { Name = "Review in a week" }, addSync: true);
                var queued = await db.Table<SyncAction>().FirstAsync();
                var second = service.ExecuteService(new List<SyncAction> { queued });
                // Unblocked only after the second run is queued, so both runs are released
                // together.
                sync.BlockTillAppIsLoaded = false;

                Assert.True(await second);
                await first;
                // Waits at most 30 s; WhenAny returns the delay task if Complete never arrives.
                Assert.True(await Task.WhenAny(complete.Task, Task.Delay(30000)) == complete.Task, "the service never reported Complete");
                // Unbinding follows Complete asynchronously, so the log is polled every 100 ms for
                // up to 10 s.
                for (var end = DateTime.Now.AddSeconds(10); DateTime.Now < end && !log.ToString().Contains("SyncDataService: OnUnbind"); await Task.Delay(100)) { }

                // Exactly one request is expected: the create for the queued follow-up type, none
                // from the empty run.
                Assert.Equal(new[] { "POST /api/FollowUpType/create" }, uploads.ToArray());
                Assert.True((await db.Table<SyncAction>().Where(o => o.Id == queued.Id).FirstAsync()).Processed);
                var lines = log.ToString();
                Assert.Contains("SyncDataService: OnCreate", lines);
                Assert.Contains("SyncDataService: OnBind", lines);
                Assert.Contains("OnServiceConnected Called", lines);
                // On Complete the activity's side unbinds and the service stops itself.
                Assert.Contains("SyncDataService: OnUnbind", lines);
            }
            finally
            {
                Console.SetError(stderr);
                MessagingCenter.Unsubscribe<string>(this, "Complete");
                MessagingCenter.Unsubscribe<string>(Torretec.Common.MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "Complete");
                listener.Stop();
                await db.CloseAsync();
            }
        }

        [Fact]
        public async Task CheckoutLeftWithoutPayingEndsWithNoTransaction()
        {
            var activity = (PayingActivity)StartAndroid();
            // The result URL and brand list given here are the values checked on the opened
            // checkout below.
            var payment = new TorretecPeachPayment(activity, "covidprodpeachpayment://result", new List<string> { "VISA", "MASTER" });
            activity.Payment = payment;
            var result = new TaskCompletionSource<IPeachPaymentTransaction>(TaskCreationOptions.RunContinuationsAsynchronously);
            payment.OnResult += (s, t) => result.TrySetResult(t);
            // An error faults the task with its description, so the await below rethrows it.
            payment.OnError += (s, e) => result.TrySetException(new Exception(e.ErrorDescription));

            // Opened through the main loop, where the checkout activity must be started.
            await MainLoop.InvokeAsync(() => payment.ProcessCheckout("checkout-1"));

            Assert.True(await Task.WhenAny(result.Task, Task.Delay(30000)) == result.Task, "no result from the checkout");
            // A null transaction is what a checkout left without paying yields.
            Assert.Null(await result.Task);
            // Opened records each checkout started; the last entry is this test's.
            var opened = CheckoutActivity.Opened.Last();
            Assert.Equal("checkout-1", opened.CheckoutId);
            Assert.Equal("covidprodpeachpayment://result", opened.ShopperResultUrl);
            Assert.Equal(new[] { "VISA", "MASTER" }, opened.PaymentBrands);
        }
    }
}
