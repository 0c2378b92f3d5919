/*
 * Keeps a newest-first on-screen log of push-notification, message-broker, sync and connectivity
 * events, and offers buttons that ask a server to send a test push or data message, reset the push
 * token, or reload the log. The constructor builds the commands and attaches every listener. Each
 * listener queues its insert onto the main thread at index 0 of the shared Items collection, so
 * the newest entry is always on top. SendPush and SendData post the same kind of VMNotification
 * body to CommsUrl + "api/notification" and differ only in the flags and text they set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Torretec.Common;
using Torretec.Common.MessagingCenterMessages;
using Torretec.Common.Models;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using FreshMvvm;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Torretec.Common.FormBuilder.PageModels
{
    /// <summary>
    /// Page model bound by the notifications page. Its listeners stay attached to static messaging,
    /// plugin and container objects for as long as those objects hold them.
    /// </summary>
    public class NotificationsViewModel : FreshBasePageModel
    {
        /// <summary>
        /// Backing list for the log. It is only changed inside Device.BeginInvokeOnMainThread
        /// callbacks, so the UI sees changes on the thread that owns it.
        /// </summary>
        private ObservableCollection<Item> _items;
        private Command _loadItemsCommand;
        private Command _sendPushCommand;
        private Command _sendDataCommand;
        /// <summary>
        /// Set true and false within ExecuteLoadItemsCommand, so it stays true only while that
        /// method queues its work and sends its message.
        /// </summary>
        private bool _loading;
        private Command _resetTokenCommand;
        /// <summary>
        /// Provides UserId, the single recipient of both test requests.
        /// </summary>
        private ICredentialService _credentialService;
        /// <summary>
        /// Provides ProjectId and CommsUrl for the test requests.
        /// </summary>
        private IWebApiComms _webApiComms;

        public ObservableCollection<Item> Items
        {
            get => _items;
            set
            {
                // Returning early when the same instance is assigned again avoids a redundant
                // PropertyChanged event. The same guard is repeated in each setter below.
                if (object.Equals(Items, value))
                {
                    return;
                }
                _items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        public Command LoadItemsCommand
        {
            get => _loadItemsCommand;
            set
            {
                if (object.Equals(_loadItemsCommand, value))
                {
                    return;
                }
                _loadItemsCommand = value;
                RaisePropertyChanged(nameof(LoadItemsCommand));
            }
        }

        public Command SendPushCommand
        {
            get => _sendPushCommand;
            set
            {
                if (object.Equals(_sendPushCommand, value))
                {
                    return;
                }
                _sendPushCommand = value;
                RaisePropertyChanged(nameof(SendPushCommand));
            }
        }

        public Command SendDataCommand
        {
            get => _sendDataCommand;
            set
            {
                if (object.Equals(_sendDataCommand, value))
                {
                    return;
                }
                _sendDataCommand = value;
                RaisePropertyChanged(nameof(SendDataCommand));
            }
        }

        public bool Loading
        {
            get => _loading;
            set
            {
                if (_loading == value)
                {
                    return;
                }
                _loading = value;
                RaisePropertyChanged(nameof(Loading));
            }
        }

        public Command ResetTokenCommand
        {
            get => _resetTokenCommand;
            set
            {
                if (object.Equals(_resetTokenCommand, value))
                {
                    return;
                }
                _resetTokenCommand = value;
                RaisePropertyChanged(nameof(ResetTokenCommand));
            }
        }

        /// <summary>
        /// The order of steps sets the starting log. The queued Clear and Token insert run first,
        /// then the CrossConnectivity row, then the Xamarin.Essentials row. Each goes in at index
        /// 0, so the list reads top-down as Essentials NetworkAccess, CrossConnectivity
        /// IsConnected, then Current Token.
        /// </summary>
        public NotificationsViewModel(ICredentialService credentialService, IWebApiComms webApiComms)
        {
            _credentialService = credentialService;
            _webApiComms = webApiComms;

            Items = new ObservableCollection<Item>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            SendPushCommand = new Command(async () => await SendPush());

            SendDataCommand = new Command(async () => await SendData());

            ResetTokenCommand = new Command(async () => await ResetToken());

            // Registers the shared message-name constant as the subscriber object, for
            // "WSO2BrokerMessageReceived" messages that have a string sender and a string
            // argument. The argument is shown as the row description.
            MessagingCenter.Instance.Subscribe<string, string>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "WSO2BrokerMessageReceived",
                async (o, a) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Items.Insert(0, new Item() { Id = Guid.NewGuid().ToString(), Text = "Data message received", Description = a });
                    });
                });

            // Same subscriber object, but here the argument is a bool. True is logged as "Online"
            // and false as "Offline".
            MessagingCenter.Instance.Subscribe<string, bool>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "WSO2BrokerConnected",
                async (o, a) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Items.Insert(0, new Item() { Id = Guid.NewGuid().ToString(), Text = "WSO2 status", Description = a ? "Online" : "Offline" });
                    });
                });

            // Sends "WSO2BrokerStatus" with no argument. Only handlers subscribed to that name
            // with a string sender and no argument type receive it.
            MessagingCenter.Instance.Send(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "WSO2BrokerStatus");

            // A null token is shown as an empty description instead of failing the interpolation.
            Device.BeginInvokeOnMainThread(() =>
            {
                Items.Clear();
                Items.Insert(0, new Item { Id = Guid.NewGuid().ToString(), Text = "Current Token", Description = $"{CrossFirebasePushNotification.Current.Token ?? ""}" });
            });

            // Each Firebase plugin event below logs the event name with its argument object
            // serialized to JSON. The handlers are marked async but contain no await.
            CrossFirebasePushNotification.Current.OnNotificationDeleted += async (source, p) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Items.Insert(0, new Item() { Id = Guid.NewGuid().ToString(), Text = "OnNotificationDeleted", Description = Newtonsoft.Json.JsonConvert.SerializeObject(p) });
                });
            };

            CrossFirebasePushNotification.Current.OnNotificationError += async (source, p) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Items.Insert(0, new Item() { Id = Guid.NewGuid().ToString(), Text = "OnNotificationError", Description = Newtonsoft.Json.JsonConvert.SerializeObject(p) });
                });
            };

            CrossFirebasePushNotification.Current.OnNotificationReceived += async (source, p) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Items.Insert(0, new Item() { Id = Guid.NewGuid().ToString(), Text = "OnNotificationReceived", Description = Newtonsoft.Json.JsonConvert.SerializeObject(p) });
                });
            };

            CrossFirebasePushNotification.Current.OnTokenRefresh += async (source, p) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Items.Insert(0, new Item() { Id = Guid.NewGuid().ToString(), Text = "OnTokenRefresh", Description = Newtonsoft.Json.JsonConvert.SerializeObject(p) });
                });

            };

            CrossFirebasePushNotification.Current.OnNotificationOpened += async (source, p) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Items.Insert(0, new Item() { Id = Guid.NewGuid().ToString(), Text = "OnNotificationOpened", Description = Newtonsoft.Json.JsonConvert.SerializeObject(p) });
                });
            };

            // The provider is resolved from the container at construction time, so it must already
            // be registered by then. Only its OnSuccessProcess event is used.
            FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<ISyncDataProvider<SyncAction>>().OnSuccessProcess += (o, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Items.Insert(0, new Item() { Id = Guid.NewGuid().ToString(), Text = "sync.OnSuccessProcess", Description = Newtonsoft.Json.JsonConvert.SerializeObject(e) });
                });
            };

            // Records a snapshot of connection state from two libraries side by side. The change
            // events attached at the end of the constructor keep adding rows after that.
            Device.BeginInvokeOnMainThread(() =>
            {
                Items.Insert(0, new Item() { Id = Guid.NewGuid().ToString(), Text = "CrossConnectivity.Current.IsConnected", Description = $"{CrossConnectivity.Current.IsConnected}" });
            });

            Device.BeginInvokeOnMainThread(() =>
            {
                Items.Insert(0, new Item() { Id = Guid.NewGuid().ToString(), Text = "Xamarin.Essentials.Connectivity.NetworkAccess", Description = Connectivity.NetworkAccess.ToString() ?? "" });
            });

            // Handlers are attached by method group, so the same two methods receive every later
            // change from both libraries.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        /// <summary>
        /// Logs the Xamarin.Essentials NetworkAccess value carried by each change event.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Items.Insert(0, new Item() { Id = Guid.NewGuid().ToString(), Text = "Xamarin.Essentials.Connectivity.ConnectivityChanged", Description = e.NetworkAccess.ToString() ?? "" });
            });
        }

        /// <summary>
        /// Logs the IsConnected flag carried by each change event from the Plugin.Connectivity
        /// library.
        /// </summary>
        private void Current_ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Items.Insert(0, new Item() { Id = Guid.NewGuid().ToString(), Text = "CrossConnectivity.Current.ConnectivityChanged", Description = $"{e.IsConnected}" });
            });
        }

        /// <summary>
        /// Asks the server to push a visible test notification to the current user. A non-success
        /// HTTP status only shows a "Failed" toast. Exceptions, including the one raised when the
        /// 25-second timeout expires, go to the catch, which hides the spinner and shows an alert.
        /// </summary>
        private async Task SendPush()
        {
            try
            {
                UserDialogs.Instance.ShowLoading();

                using (HttpClient client = new HttpClient())
                {
                    // Because the serializer's default null handling is used, the unset properties
                    // (dates, Sound, Badge, Icon and so on) are sent as JSON nulls.
                    var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new VMNotification
                    {
                        Title = "Test notification",
                        Body = "Notification test successful",
                        ProjectId = _webApiComms.ProjectId,
                        Users = new List<string>
                    {
                        _credentialService.UserId.ToString()
                    },
                        IsPushNotification = true,
                        MessageActions = new List<VMNotificationAction>
                    {
                        new VMNotificationAction
                        {
                            // A fresh action Id is generated for each request, while AffectedId is
                            // the empty Guid rather than null.
                            AffectedId = Guid.Empty,
                            Id = Guid.NewGuid(),
                            MessageActionType = NotificationActionType.Insert,
                            Type = "TestNotification"
                        }
                    }
                    }));

                    content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                    client.Timeout = TimeSpan.FromSeconds(25);
                    // The path is appended to CommsUrl as plain text, so CommsUrl needs a trailing
                    // slash. For example, "…/" + "api/notification" gives ".../api/notification",
                    // while without the slash the two segments join into one.
                    var response = await client.PostAsync(_webApiComms.CommsUrl + "api/notification", content);

                    // The spinner is hidden before the status check, so both the success and the
                    // failure toast appear without it. The catch hides it on the exception path.
                    UserDialogs.Instance.HideLoading();
                    if (response.IsSuccessStatusCode)
                    {
                        UserDialogs.Instance.Toast("Requested push");
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Failed");
                    }
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                // The inner exception message is the alert body and may be null. The outer message
                // is the title.
                UserDialogs.Instance.Alert(ex.InnerException?.Message, title: ex.Message);
            }
        }

        /// <summary>
        /// Same request and error handling as SendPush, but with no Title or Body.
        /// IsPhoneDataTrigger is set to true instead, and IsPushNotification is left null.
        /// </summary>
        private async Task SendData()
        {
            try
            {
            UserDialogs.Instance.ShowLoading();

            using (HttpClient client = new HttpClient())
            {
                var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new VMNotification
                {
                    ProjectId = _webApiComms.ProjectId,
                    Users = new List<string>
                    {
                        _credentialService.UserId.ToString()
                    },
                    MessageActions = new List<VMNotificationAction>
                    {
                        new VMNotificationAction
                        {
                            AffectedId = Guid.Empty,
                            Id = Guid.NewGuid(),
                            MessageActionType = NotificationActionType.Insert,
                            Type = "TestNotification"
                        }
                    },
                    IsPhoneDataTrigger = true
                }));
                content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                client.Timeout = TimeSpan.FromSeconds(25);
                var response = await client.PostAsync(_webApiComms.CommsUrl + "api/notification", content);

                UserDialogs.Instance.HideLoading();
                if (response.IsSuccessStatusCode)
                {
                    UserDialogs.Instance.Toast("Requested data");
                }
                else
                {
                    UserDialogs.Instance.Toast("Failed");
                }
            }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(ex.InnerException?.Message, title: ex.Message);
            }
        }

        /// <summary>
        /// Unregisters the push plugin, waits five seconds on a background task, then registers
        /// again so a new token can be issued. The spinner shows "Resetting..." for that period.
        /// </summary>
        private async Task ResetToken()
        {
            CrossFirebasePushNotification.Current.UnregisterForPushNotifications();
            UserDialogs.Instance.ShowLoading("Resetting...");
            await Task.Factory.StartNew(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(5));
                CrossFirebasePushNotification.Current.RegisterForPushNotifications();
                UserDialogs.Instance.HideLoading();
            });
        }

        /// <summary>
        /// Adds nothing beyond the base behaviour. Async void is used with no awaited work.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
        }

        /// <summary>
        /// Rebuilds the log to a single Current Token row and sends the status request message
        /// again. The catch covers only exceptions thrown synchronously by Send; errors inside the
        /// queued main-thread lambda occur later, outside this try.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {

            Loading = true;

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Items.Clear();
                    Items.Insert(0, new Item { Id = Guid.NewGuid().ToString(), Text = "Current Token", Description = $"{CrossFirebasePushNotification.Current.Token ?? ""}" });
                });
                MessagingCenter.Instance.Send(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "WSO2BrokerStatus");
            }
            catch (Exception)
            {

            }
            finally
            {
                Loading = false;
            }
        }
    }

    /// <summary>
    /// One log row. Id is a new GUID string for each row, Text names the event, and Description
    /// holds its value or serialized payload.
    /// </summary>
    public class Item
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// One action entry inside a notification request. AffectedId is nullable, so callers can send
    /// either null or an explicit Guid.
    /// </summary>
    public class VMNotificationAction
    {
        public NotificationActionType MessageActionType { get; set; }

        public Guid? AffectedId { get; set; }

        public string Type { get; set; }

        public Guid Id { get; set; }
    }

    /// <summary>
    /// Request body for "api/notification", serialized with Newtonsoft using these property names
    /// as the JSON keys. The nullable bool flags let a request leave a mode unset rather than
    /// sending false.
    /// </summary>
    public class VMNotification
    {
        /// <summary>
        /// Taken from IWebApiComms.ProjectId in both requests.
        /// </summary>
        public int ProjectId { get; set; }

        public DateTime? DateToSend { get; set; }

        public DateTime? DateUntilValid { get; set; }

        /// <summary>
        /// Recipient user ids as strings. Both requests here fill it with only the current UserId.
        /// </summary>
        public List<string> Users { get; set; }

        public List<string> DeviceIdsToExclude { get; set; }

        public string Title { get; set; }

        public string Body { get; set; }

        public List<VMNotificationAction> MessageActions { get; set; }

        public string Sound { get; set; }

        public string Badge { get; set; }

        public string ClickAction { get; set; }

        public string BodyLocKey { get; set; }

        public string BodyLocArgs { get; set; }

        public string TitleLocKey { get; set; }

        public string TitleLocArgs { get; set; }

        /// <summary>
        /// Set to true only by SendPush. In SendData it stays null.
        /// </summary>
        public bool? IsPushNotification { get; set; }

        /// <summary>
        /// Set to true only by SendData. In SendPush it stays null.
        /// </summary>
        public bool? IsPhoneDataTrigger { get; set; }

        public string Icon { get; set; }

        public string Tag { get; set; }

        public string Color { get; set; }

        public string Data { get; set; }
    }
}
