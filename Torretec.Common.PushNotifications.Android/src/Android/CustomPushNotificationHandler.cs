/*
 * Decides what a push means by which keys it carries. A "remove" push clears a shown notification
 * by its tag and id. An "ext" push carries message actions, which are stored and synced, and then
 * a background-sync message is broadcast. A "body" push becomes a toast. The ext path blocks the
 * receiving thread until StoreAndSync finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FreshTinyIoC;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using SQLite;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Xamarin.Forms;

namespace Torretec.Common.PushNotifications.Android
{
    /// <summary>
    /// Receives the pushes of the Android app. A push that arrives while no app is loaded first runs
    /// the background start-up, then its actions are stored as sync actions (with an ack) and synced.
    /// </summary>
    public class CustomPushNotificationHandler : IPushNotificationHandler
    {
        /// <summary>
        /// The host sets this start-up routine, and its return value is ignored.
        /// </summary>
        public Func<object> onBackgroundInit;
        public int ProjectId;

        /// <summary>
        /// This flag is static, so every handler instance shares it. It is set only after
        /// onBackgroundInit returns, so a callback that throws is run again on the next push.
        /// </summary>
        static bool _backgroundInitDone;
        /// <summary>
        /// Message types listed here get SyncPriority.Instant, and every other type gets Low.
        /// </summary>
        List<string> priorityTypes = new List<string>() { "TripPayment" };

        public void OnReceived(IDictionary<string, object> parameters)
        {
            try
            {
                // The init runs before StoreAndSync, which resolves its services from the
                // container.
                if (Xamarin.Forms.Application.Current == null && !_backgroundInitDone && onBackgroundInit != null)
                {
                    onBackgroundInit();
                    _backgroundInitDone = true;
                }

                // The keys are tested in this order, so a push that has both "remove" and "ext"
                // only removes. The id must parse as an int, or the catch below logs the failure.
                if (parameters.ContainsKey("remove"))
                {
                    CrossFirebasePushNotification.Current.RemoveNotification(parameters["tag"].ToString(), int.Parse(parameters["id"].ToString()));
                }
                else if (parameters.ContainsKey("ext"))
                {
                    var vmr = JsonConvert.DeserializeObject<List<VMMessageAction>>(parameters["ext"].ToString());
                    // Wait blocks until every action is stored and synced, so the broadcast below
                    // comes after that. A failure inside arrives wrapped in an AggregateException,
                    // and the log reads its inner message.
                    Task.Run(() => StoreAndSync(vmr)).Wait();
                    // The list sent is null, so subscribers get only the signal and not the
                    // actions.
                    MessagingCenter.Send<string, List<SyncAction>>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessageBackGroundSync, null);
                }
                else if (parameters.ContainsKey("body") && Xamarin.Forms.Application.Current != null)
                {
                    // When no app is loaded, the body is not shown.
                    UserDialogs.Instance.Toast(parameters["body"].ToString());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Torretec.Common.PushNotifications.Android -> push not handled: " + ex.Message + ex.InnerException?.Message);
            }
        }

        async Task StoreAndSync(List<VMMessageAction> actions)
        {
            var db = FreshTinyIoCContainer.Current.Resolve<IRepoService<SQLiteAsyncConnection>>();
            // If resolving the provider throws, sync stays null, and the actions and acks are
            // stored but not passed to SyncData.
            ISyncDataProvider<SyncAction> sync = null;
            try
            {
                sync = FreshTinyIoCContainer.Current.Resolve<ISyncDataProvider<SyncAction>>();
            }
            catch { }
            foreach (var dic in actions)
            {
                // The action keeps the message's own Id, so a redelivered message maps to the same
                // Id, which the count check below uses to skip a second insert.
                var syncAction = new SyncAction() { AffectedId = dic.AffectedId, DateAdded = DateTime.Now, MessageActionType = (byte)dic.MessageActionType, Priority = priorityTypes.Contains(dic.Type) ? SyncPriority.Instant : SyncPriority.Low, Type = dic.Type, MobileDbType = dic.Type, iAffectedId = dic.iAffectedId, FromBroker = true, Id = dic.Id, UseTypeMapping = true, ExtraData = dic.ExtraData };
                if (dic.Route != null)
                {
                    // On Android, Path.Combine joins with '/', and a route that starts with '/'
                    // counts as rooted, so it replaces CommsUrl.
                    syncAction.Url = System.IO.Path.Combine(FreshTinyIoCContainer.Current.Resolve<IWebApiComms>().CommsUrl, dic.Route);
                }
                if (await db.Database.Table<SyncAction>().Where(o => o.Id == syncAction.Id).CountAsync() == 0)
                {
                    await db.InsertOrUpdate(syncAction);
                }
                // Every message gets a new ack with a fresh Id, even when its action was already
                // stored. The ack's AffectedId is the message's Id.
                var ack = new SyncAction() { AffectedId = dic.Id, DateAdded = DateTime.Now, Type = "PushMobileAck", MobileDbType = "PushMobileAck", Id = Guid.NewGuid() };
                await db.InsertOrUpdate(ack);
                if (sync != null)
                {
                    // Each message's action and ack are synced together before the next message is
                    // handled.
                    await sync.SyncData(new List<SyncAction>() { syncAction, ack });
                }
            }
        }

        public void OnOpened(IDictionary<string, object> parameters)
        {
        }

        public void OnError(string error)
        {
            Console.WriteLine("Torretec.Common.PushNotifications.Android -> push error: " + error);
        }
    }
}
