/*
 * Connects a device to two channels that carry server-side change notices: a RabbitMQ topic queue
 * named after the app, user and device, and Firebase push notifications whose token is registered
 * with the web API and checked against the Firebase instance-ID service. Execute is the entry
 * point: it can register push handling, and when there is no push token or the broker is requested
 * it probes the broker and starts a consumer. Messages from either channel are JSON lists of
 * VMMessageAction. Each becomes a SyncAction row plus an acknowledgement row, which are saved
 * through the repository and passed to the sync provider. SetProperties must run before Execute or
 * StartConsume so the shared factory has a host and credentials, and the connection, channel and
 * stopped flag are shared by the start and stop paths.
 */
using Acr.UserDialogs;
using FreshTinyIoC;
using Torretec.Common.MessagingCenterMessages;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.FirebasePushNotification;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQ.Client.Exceptions;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Torretec.Common.PushNotifications
{
    public class RegisterMessageBrokerAndFCM
    {
        public delegate void LastSyncedHandler(string date);
        public LastSyncedHandler LastSynced;
        public delegate void ConnectionStatusHandler(bool status);
        /// <summary>
        /// Set by Execute and read by the token-refresh handler, which stops
        /// MessageBrokerImplementation only when this is false.
        /// </summary>
        public bool UseWso2 = false;
        /// <summary>
        /// Set true when the consumer registers and false when it shuts down, and sent in reply to
        /// a WSO2BrokerStatus request.
        /// </summary>
        public bool IsConnected;
        /// <summary>
        /// Invoked by ExecuteOnResult(bool) with the outcome of the broker probe in Execute.
        /// </summary>
        public ConnectionStatusHandler ConnectionStatus;
        IConnection conn;
        IModel channel;
        string _username = "";
        bool _pollOnly = false;
        string _appName = "";
        ConnectionFactory factory;
        /// <summary>
        /// Starts true, is cleared just before BasicConsume and is set again by Stop. Execute
        /// starts a consumer only while this is true, so a repeated Execute does not open a second
        /// consumer while one is running.
        /// </summary>
        bool stopped = true;
        IWebApiComms _api;
        string _firebaseServerKey = "";
        IRepoService<SQLiteAsyncConnection> _db;
        string _deviceId;
        int _projectId;

        ISyncDataProvider<SyncAction> _sync;
        /// <summary>
        /// With automatic and topology recovery on, the client reconnects after a network loss,
        /// retries every 20 seconds and re-declares the exchange, queue and binding. The three
        /// services are resolved from the container here, so their registrations must exist before
        /// this object is built.
        /// </summary>
        public RegisterMessageBrokerAndFCM(bool pollOnly, string appName)
        {
            factory = new ConnectionFactory();
            factory.AutomaticRecoveryEnabled = true;
            factory.TopologyRecoveryEnabled = true;
            factory.NetworkRecoveryInterval = TimeSpan.FromSeconds(20);
            factory.RequestedHeartbeat = TimeSpan.FromSeconds(30);

            _pollOnly = pollOnly;
            _api = FreshTinyIoCContainer.Current.Resolve<IWebApiComms>();
            _db = FreshTinyIoCContainer.Current.Resolve<IRepoService<SQLiteAsyncConnection>>();
            _sync = FreshTinyIoCContainer.Current.Resolve<ISyncDataProvider<SyncAction>>();
            _appName = appName;
        }

        /// <summary>
        /// Actions whose Type is in this list get SyncPriority.Instant, and all others get
        /// SyncPriority.Low.
        /// </summary>
        List<string> priorityTypes = new List<string>() { "TripPayment" };

        /// <summary>
        /// The virtual host is fixed and only host, port and credentials vary. The username and
        /// deviceId stored here make up the queue and topic names, so they must be set before
        /// consuming or registering.
        /// </summary>
        public void SetProperties(string host, int port, string uid, string pwd, string username, string deviceId, int projectId, string firebaseServerKey = "")
        {
            factory.VirtualHost = "/carbon";
            factory.UserName = uid;
            factory.Password = pwd;
            factory.HostName = host;
            factory.Port = port;
            factory.HandshakeContinuationTimeout = TimeSpan.FromSeconds(30);
            _username = username;
            _deviceId = deviceId;
            _projectId = projectId;
            _firebaseServerKey = firebaseServerKey;
            // Replies to a WSO2BrokerStatus request by sending WSO2BrokerConnected with the
            // current IsConnected value.
            MessagingCenter.Instance.Subscribe<string>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "WSO2BrokerStatus", async (o) =>
            {
                MessagingCenter.Send<string, bool>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "WSO2BrokerConnected", IsConnected);
            });
        }
        int AutoRetryCount = 0;
        /// <summary>
        /// Checks IsOpen on each object, so it does nothing harmful before a start or when called
        /// twice. Abort closes without waiting for the broker's reply, and setting stopped lets the
        /// next Execute start a fresh consumer.
        /// </summary>
        public void Stop()
        {
            if (channel != null && channel.IsOpen)
            {
                channel.Abort();
            }

            if (conn != null && conn.IsOpen)
            {
                conn.Abort();
            }

            stopped = true;
        }

        /// <summary>
        /// Shape of the instance-ID info response. Only Error is read: a non-empty value marks the
        /// token as invalid.
        /// </summary>
        public class FCMValidateToken
        {
            public string Error { get; set; }
            public FCMRel Rel { get; set; }
            public string ApplicationVersion { get; set; }
        }

        public class FCMRel
        {

            public object Topics { get; set; }
        }

        /// <summary>
        /// Leaves two topics: the bare app name, and app, cleaned upper-cased username and device
        /// id joined by underscores. For example, app "Fleet", user "jo smith" and device "D1" give
        /// "Fleet_JO_SMITH_D1".
        /// </summary>
        public void UnregisterPushNotifications()
        {
            CrossFirebasePushNotification.Current.Unsubscribe(new string[] { _appName, _appName + "_" + RemoveInvalidChars(_username).ToUpper() + "_" + _deviceId });

        }

        /// <summary>
        /// Turns each listed character into an underscore, except "@", which is dropped. Dots and
        /// letters are kept, so "a.b@x-y" becomes "a.bx_y". A null value throws a
        /// NullReferenceException.
        /// </summary>
        string RemoveInvalidChars(string val)
        {
            return val.Replace("~", "_").Replace("!", "_")
                .Replace("@", "")
                .Replace("#", "_")
                .Replace(";", "_")
                .Replace("%", "_")
                .Replace("^", "_")
                .Replace(" ", "_")
                .Replace("*", "_")
                .Replace("+", "_")
                .Replace("=", "_")
                .Replace("{", "_")
                .Replace("}", "_")
                .Replace("|", "_")
                .Replace("<", "_")
                .Replace(">", "_")
                .Replace("-", "_");
        }
        /// <summary>
        /// The queue name and the routing key are the same string, app.user.device, with the
        /// username cleaned but not upper-cased, for example "Fleet.jo_smith.D1". The queue is
        /// durable, not exclusive and not auto-deleted, so messages wait in it while the device is
        /// offline.
        /// </summary>
        public void StartConsume()
        {
            try
            {
                conn = factory.CreateConnection();
                channel = conn.CreateModel();
                // amq.topic is the broker's built-in topic exchange, so this declare only confirms
                // that its type and durability match.
                channel.ExchangeDeclare("amq.topic", "topic", true);
                var queueName = channel.QueueDeclare(_appName + "." + RemoveInvalidChars(_username) + "." + _deviceId, true, false, false).QueueName;
                channel.QueueBind(queueName, "amq.topic", _appName + "." + RemoveInvalidChars(_username) + "." + _deviceId);


                // Consuming runs with manual acknowledgement. A message is acked only when
                // DoResult returns true. If DoResult throws, the message is logged and left
                // unacked, and the broker redelivers it once the channel closes.
                var consumer = new EventingBasicConsumer(channel);
                consumer.Received += (o, e) =>
                {
                    Console.WriteLine("WSO2 message received");
                    try
                    {

                        var body = e.Body.ToArray();
                        if (DoResult(body))
                        {
                            channel.BasicAck(e.DeliveryTag, false);
                            Console.WriteLine("WSO2 message processed");
                        }

                    }
                    catch (Exception ce)
                    {
                        Console.WriteLine("WSO2 Error Received - " + ce.Message + " - " + ce.InnerException?.Message);
                    }
                };

                // If Stop ran while the subscription was still pending, stopped is true again, so
                // the new consumer is torn down as soon as it registers.
                consumer.Registered += (object model, ConsumerEventArgs ea) =>
                {
                    IsConnected = true;
                    Console.WriteLine("WSO2 Registered");
                    if (stopped)
                    {
                        Console.WriteLine("WSO2 Stopped again after it was init");
                        Stop();
                    }
                    MessagingCenter.Send<string, bool>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "WSO2BrokerConnected", IsConnected);
                };

                // Fires whenever the channel closes, including through Stop's Abort or a network
                // loss. If automatic recovery re-registers the consumer later, Registered sets
                // IsConnected back to true.
                consumer.Shutdown += (a, e) =>
                {
                    IsConnected = false;
                    Console.WriteLine("WSO2 Stopped");
                    MessagingCenter.Send<string, bool>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "WSO2BrokerConnected", IsConnected);
                };

                consumer.Unregistered += (a, b) =>
                {
                    Console.WriteLine("WSO2 UnRegistered");
                };
                // Set before consuming: the Registered handler runs on the client's dispatch thread and may see the flag first.
                stopped = false;
                // The false argument turns off automatic acknowledgement, so the BasicAck in the
                // Received handler is required.
                channel.BasicConsume(queueName, false, consumer);
                // The retry counter is reset only after a successful start, so three interrupted
                // attempts in a row use up the retries.
                AutoRetryCount = 0;
            }
            catch (RabbitMQ.Client.Exceptions.OperationInterruptedException o)
            {
                // Each retry stops and restarts recursively from inside this catch. Once three
                // retries have been used without a success, further interruptions are only logged.
                if (AutoRetryCount < 3)
                {
                    ++AutoRetryCount;
                    Stop();
                    StartConsume();
                }
                Console.WriteLine("WSO2 Error OperationInterruptedException - " + o.Message + " - " + o.InnerException?.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("WSO2 Error - " + e.Message + " - " + e.InnerException?.Message);
            }
            // Runs whether consuming started or failed, so a background sync is requested in every
            // case.
            MessagingCenter.Send<string, List<SyncAction>>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessageBackGroundSync, null);

        }

        /// <summary>
        /// Registers the current push token with the web API, then checks it. Callers start this on
        /// a background task and do not wait for it.
        /// </summary>
        async Task<bool> SendRegistrationDetails()
        {
            await _api.SubscribeNotifications(_username, CrossFirebasePushNotification.Current.Token,_deviceId, _projectId);
            await ValidateToken();
            return true;
        }

        /// <summary>
        /// Lets only the first validation that finds a bad token run the unregister and register
        /// sequence. Later ones return at once.
        /// </summary>
        public bool ResettingToken { get; set; }
        /// <summary>
        /// Returns false only when the device is offline or no server key was given. Otherwise it
        /// returns true. Re-registration is triggered by an empty token or by a response whose
        /// Error field is set. Network and parsing errors are swallowed and the token is treated as
        /// valid.
        /// </summary>
        async Task<bool> ValidateToken()
        {
            if (!CrossConnectivity.Current.IsConnected || String.IsNullOrEmpty(_firebaseServerKey))
            {
                return false;
            }
            bool reRegister = false;
            if (string.IsNullOrEmpty(CrossFirebasePushNotification.Current.Token))
            {
                reRegister = true;
            }
            if (!reRegister)
            {
                HttpClient httpClient = new HttpClient(new HttpClientHandler { AutomaticDecompression = System.Net.DecompressionMethods.Deflate | System.Net.DecompressionMethods.GZip });
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("key", "=" + _firebaseServerKey);
                var token = CrossFirebasePushNotification.Current.Token;
                try
                {
                    // An environment variable can replace the base host. Without it, the default
                    // Google instance-ID host is queried for this token.
                    HttpResponseMessage res = await httpClient.GetAsync((Environment.GetEnvironmentVariable("DORVELOR_SERVER") ?? "https://iid.googleapis.com") + "/iid/info/" + token + "?details=true");
                    if (res.IsSuccessStatusCode)
                    {
                        var resType = Newtonsoft.Json.JsonConvert.DeserializeObject<FCMValidateToken>(await res.Content.ReadAsStringAsync());
                        if (resType != null && !String.IsNullOrEmpty(resType.Error))
                        {
                            reRegister = true;
                        }

                    }
                }
                catch (Exception) { }
            }

            // Waits 5 seconds before unregistering and 5 more before registering again. The new
            // token then arrives through OnTokenRefresh, which sends the registration details
            // again.
            if (reRegister)
            {
                if (ResettingToken)
                    return true;
                ResettingToken = true;
                await Task.Delay(TimeSpan.FromSeconds(5));

                CrossFirebasePushNotification.Current.UnregisterForPushNotifications();
                await Task.Delay(TimeSpan.FromSeconds(5));
                CrossFirebasePushNotification.Current.RegisterForPushNotifications();

            }
            return true;
        }

        /// <summary>
        /// Any API error is ignored, so this always returns true.
        /// </summary>
        public async Task<bool> SendUnRegistrationDetails()
        {
            try
            {
                await _api.UnSubscribeNotifications(_username, CrossFirebasePushNotification.Current.Token,_deviceId, _projectId);
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Starts the registration in the background without waiting. When the broker was not
        /// requested and the event carries a token, push is relied on and
        /// MessageBrokerImplementation.Stop is called.
        /// </summary>
        void Current_OnTokenRefresh(object source, FirebasePushNotificationTokenEventArgs e)
        {
            try
            {
                var ret = Task.Factory.StartNew(() =>
                {
                    return SendRegistrationDetails();
                });
                if(!UseWso2 && !String.IsNullOrEmpty(e.Token))
                {
                    Console.WriteLine("Token valid so stop wso2");
                    MessageBrokerImplementation.Stop();
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// The body is UTF-8 JSON holding a list of VMMessageAction. The sync provider and API are
        /// resolved again here, and a failed resolve leaves them null, which skips SyncData. Each
        /// SyncAction keeps the message's Id, so a redelivered action is not inserted twice. The
        /// ack row always gets a new Guid, so each delivery adds its own ack.
        /// </summary>
        public bool DoResult(byte[] data)
        {
            try
            {
                string message = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);

                var dicRoot = JsonConvert.DeserializeObject<List<VMMessageAction>>(message);
                var sync = (ISyncDataProvider<SyncAction>)null;
                IWebApiComms _api = null;
                try
                {
                    sync = FreshTinyIoCContainer.Current.Resolve<ISyncDataProvider<SyncAction>>();
                    _api = FreshTinyIoCContainer.Current.Resolve<IWebApiComms>();
                }
                catch { }
                foreach (var dic in dicRoot)
                {
                    var syncAction = new SyncAction() { AffectedId = dic.AffectedId, DateAdded = DateTime.Now, MessageActionType = (byte)dic.MessageActionType, Priority = priorityTypes.Contains(dic.Type) ? SyncPriority.Instant : SyncPriority.Low, Type = dic.Type, MobileDbType = dic.Type, iAffectedId = dic.iAffectedId, FromBroker = true, Id = dic.Id, UseTypeMapping = true, ExtraData = dic.ExtraData };
                    if (dic.Route != null)
                    {
                        // Path.Combine joins the API base and the route. With "/" as the
                        // separator, base "api" and route "trip/5" give "api/trip/5". A rooted
                        // route replaces the base entirely.
                        syncAction.Url = System.IO.Path.Combine(_api.CommsUrl, dic.Route);
                    }
                    // StartNew with an async lambda returns a task wrapping a task. The double
                    // Result blocks the consumer thread until storing and syncing this action are
                    // done, so actions run in list order and any failure surfaces here as an
                    // AggregateException.
                    Task.Factory.StartNew(async () =>
                    {
                        if (await _db.Database.Table<SyncAction>().Where(o => o.Id == syncAction.Id).CountAsync() == 0)
                        {
                            await _db.InsertOrUpdate(syncAction);
                        }
                        SyncAction ack = new SyncAction() { AffectedId = dic.Id, DateAdded = DateTime.Now, Type = "Wso2MobileAck", MobileDbType = "Wso2MobileAck", Id = Guid.NewGuid() };
                        await _db.InsertOrUpdate(ack);
                        if (sync != null)
                        {
                            await sync.SyncData(new List<SyncAction>() { syncAction, ack });
                        }
                        return true;
                    }).Result.Result.ToString();
                }

                // After all actions are stored, a background sync is requested and the raw message
                // is broadcast as WSO2BrokerMessageReceived.
                MessagingCenter.Send<string, List<SyncAction>>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessageBackGroundSync, null);
                MessagingCenter.Send<string, string>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "WSO2BrokerMessageReceived", message);
                return true;

            }
            catch (Exception ec)
            {
                // Rethrows, so the Received handler logs the error and the delivery stays
                // unacknowledged.
                throw ec;
            }
        }


        /// <summary>
        /// Push-registration errors are swallowed so the broker path still runs. The broker is used
        /// when there is no push token or useWSO2 is true. The probe connection is separate from
        /// the consumer's and is disposed after the check.
        /// </summary>
        public void Execute(bool registerFCM, bool useWSO2 = false)
        {
            UseWso2 = useWSO2;
            try
            {
                if (registerFCM)
                {
                    RegisterPushNotifications();
                }
            }
            catch (Exception) { }
            if (String.IsNullOrEmpty(CrossFirebasePushNotification.Current.Token) | useWSO2)
            {
                try
                {

                    using (IConnection conn = factory.CreateConnection())
                    {
                        ExecuteOnResult(conn.IsOpen);
                        // A poll-only instance still probes and reports status but never consumes.
                        // A running consumer is not started twice.
                        if (stopped && !_pollOnly)
                        {
                            StartConsume();
                        }

                    }
                }
                catch (Exception)
                {
                    // A failed probe reports false and aborts any existing channel and connection.
                    ExecuteOnResult(false);
                    Stop();
                }
            }
            else
            {
                // With a push token and no broker requested, only a background sync is requested.
                MessagingCenter.Send<string, List<SyncAction>>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessageBackGroundSync, null);
            }
        }

        public void RegisterPushNotifications()
        {
            // Token refreshes re-run registration, and registration is also started now without
            // waiting.
            CrossFirebasePushNotification.Current.OnTokenRefresh += Current_OnTokenRefresh;
            Task.Factory.StartNew(() =>
            {
                return SendRegistrationDetails();
            });
            // The "ext" entry holds the same JSON action list as broker messages. Each OpenUrl
            // action with non-empty ExtraData is opened as a URL without waiting for the launch.
            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                if (p.Data.ContainsKey("ext"))
                {
                    var vmr = JsonConvert.DeserializeObject<List<VMMessageAction>>(p.Data["ext"].ToString());
                    if (vmr.Any(o => o.Type == "OpenUrl"))
                    {
                        foreach (var o in vmr)
                        {
                            if(o.Type == "OpenUrl" && !String.IsNullOrEmpty(o.ExtraData))
                            {
                                Launcher.OpenAsync(o.ExtraData);
                            }
                        }
                    }
                }
            };
            // On iOS only, received notifications are handled here. A "remove" key removes a shown
            // notification by its tag and integer id. Otherwise "body" is read and then overridden
            // by "aps.alert.body" when present.
            if (Device.RuntimePlatform == "iOS")
            {
                CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
                {
                    try
                    {
                        // Exceptions inside the async lambda end up in the returned task. The
                        // surrounding catch only covers starting it.
                        var t = Task.Factory.StartNew(async () =>
                        {
                            if (p.Data.ContainsKey("remove"))
                            {
                                try
                                {
                                    CrossFirebasePushNotification.Current.RemoveNotification(p.Data["tag"].ToString(), int.Parse(p.Data["id"].ToString()));
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("Exception while removing notification: " + ex.Message + ex.InnerException?.Message);
                                }
                            }
                            else
                            {
                                string body = "";
                                if (p.Data.ContainsKey("body"))
                                {
                                    body = p.Data["body"].ToString();
                                }

                                if (p.Data.ContainsKey("aps.alert.body"))
                                {
                                    body = p.Data["aps.alert.body"].ToString();
                                }
                                // Stores actions the same way as DoResult, using the services
                                // resolved in the constructor and a PushMobileAck acknowledgement.
                                // A toast is shown only when there is no "ext" entry and the body
                                // is not empty.
                                if (p.Data.ContainsKey("ext"))
                                {
                                    var vmr = JsonConvert.DeserializeObject<List<VMMessageAction>>(p.Data["ext"].ToString());
                                    foreach (var dic in vmr)
                                    {
                                        var syncAction = new SyncAction() { AffectedId = dic.AffectedId, DateAdded = DateTime.Now, MessageActionType = (byte)dic.MessageActionType, Priority = priorityTypes.Contains(dic.Type) ? SyncPriority.Instant : SyncPriority.Low, Type = dic.Type, MobileDbType = dic.Type, iAffectedId = dic.iAffectedId, FromBroker = true, Id = dic.Id, UseTypeMapping = true, ExtraData = dic.ExtraData };
                                        if (dic.Route != null)
                                        {
                                            syncAction.Url = System.IO.Path.Combine(_api.CommsUrl, dic.Route);
                                        }

                                        if (await _db.Database.Table<SyncAction>().Where(o => o.Id == syncAction.Id).CountAsync() == 0)
                                        {
                                            await _db.InsertOrUpdate(syncAction);
                                        }
                                        SyncAction ack = AddAckSyncAction(dic.Id);
                                        await _db.InsertOrUpdate(ack);
                                        if (_sync != null)
                                        {
                                            await _sync.SyncData(new List<SyncAction>() { syncAction, ack });
                                        }

                                    }
                                    MessagingCenter.Send<string, List<SyncAction>>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessageBackGroundSync, null);

                                }
                                else if (body != "")
                                {
                                    UserDialogs.Instance.Toast(body);
                                }
                            }

                        });
                    }
                    catch (Exception)
                    {
                    }
                };
            }
        }

        /// <summary>
        /// Each call creates a new Guid. AffectedId holds the Id of the action being acknowledged.
        /// </summary>
        SyncAction AddAckSyncAction(Guid id)
        {
            return new SyncAction() { AffectedId = id, DateAdded = DateTime.Now, Type = "PushMobileAck", MobileDbType = "PushMobileAck", Id = Guid.NewGuid() };
        }


        /// <summary>
        /// Forwards the probe outcome to the ConnectionStatus subscriber, if one is attached.
        /// </summary>
        public void ExecuteOnResult(bool success)
        {
            ConnectionStatus?.Invoke(success);
        }

        public void ExecuteOnResult(int number)
        {
        }

        public void ExecuteOnResult(byte[] data)
        {

        }

        
    }
}
