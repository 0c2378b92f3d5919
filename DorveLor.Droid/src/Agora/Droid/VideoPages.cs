using System;
using System.Collections.Generic;
using System.Linq;
using Torretec.Interfaces;
using Xamarin.Forms;

namespace Agora.Droid
{
    /// <summary>
    /// The video call screen of a consultation. The video service is not rebuilt on this machine, so a
    /// call that opens is recorded and shown as a page (its channel, no video) until it is ended or
    /// switched to a text consultation.
    /// </summary>
    public class VideoPages : IVideoCallProvider
    {
        string _channel;
        ContentPage _page;

        /// <summary>
        /// Back on the call page ends the call.
        /// </summary>
        class CallPage : ContentPage
        {
            readonly Action _back;
            public CallPage(Action back) { _back = back; }
            protected override bool OnBackButtonPressed()
            {
                _back();
                return true;
            }
        }

        /// <summary>
        /// The channels of the calls opened so far, last one last.
        /// </summary>
        public static List<string> Calls { get; } = new List<string>();

        public bool IsOpen { get; private set; }
        public bool IsVideoConsultation { get; set; }
        public EventHandler<object> OnRequestTextConsultation { get; set; }
        public event EventHandler OnClose;

        public void Initialise(params object[] args)
        {
            _channel = args?.FirstOrDefault()?.ToString();
        }

        public void Start()
        {
            if (IsOpen) return;
            IsOpen = true;
            lock (Calls) Calls.Add(_channel);

            var end = new Button { Text = "End call" };
            end.Clicked += async (s, e) => await Close(() => OnClose?.Invoke(this, EventArgs.Empty));
            var chat = new Button { Text = "Switch to text consultation" };
            chat.Clicked += async (s, e) => await Close(() => OnRequestTextConsultation?.Invoke(this, _channel));
            _page = new CallPage(() => end.SendClicked())
            {
                Title = IsVideoConsultation ? "Video call" : "Call",
                Content = new StackLayout
                {
                    Children =
                    {
                        new Label { Text = "Consultation " + _channel },
                        new Label { Text = "Connected (no video on this device)" },
                        chat,
                        end,
                    }
                }
            };
            Application.Current.MainPage.Navigation.PushModalAsync(_page);
        }

        async System.Threading.Tasks.Task Close(Action then)
        {
            if (!IsOpen) return;
            IsOpen = false;
            var nav = Application.Current.MainPage.Navigation;
            if (nav.ModalStack.LastOrDefault() == _page) await nav.PopModalAsync();
            then();
        }
    }
}
