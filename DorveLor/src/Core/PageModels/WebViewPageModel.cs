/*
 * Drives a web view page opened with a URL, a title, a button label and a back command packed into
 * one tuple. It exposes them as notifying properties and can hand the same URL to the device's
 * external browser.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
    using System;
    using System.Windows.Input;

    public class WebViewPageModel : FreshMvvm.FreshBasePageModel
    {
        private string _title;
        private string _buttonText;
        private ICommand _backCommand;
        private string _paymentUrl;
        private bool _canGoBack;
        private bool _canGoForward;

        public override void Init(object initData)
        {
            // Only a four-item tuple of string, string, string and Command is accepted, read in
            // the order URL, title, button text, back command. Any other init data leaves all four
            // properties null.
            if (initData is Tuple<string, string, string, Command> tuple)
            {
                PaymentUrl = tuple.Item1;
                Title = tuple.Item2;
                ButtonText = tuple.Item3;
                BackCommand = tuple.Item4;
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
        }

        public string Title
        {
            get => _title;
            set
            {
                // Ordinal comparison skips the notification when the same text is set again, so a
                // repeated Init does not redraw the title.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        public string ButtonText
        {
            get => _buttonText;
            set
            {
                if (string.Equals(_buttonText, value, StringComparison.Ordinal))
                    return;
                _buttonText = value;
                RaisePropertyChanged("ButtonText");
            }
        }

        public ICommand BackCommand
        {
            get => _backCommand;
            set
            {
                // Setting the same command again raises no change notification.
                if (Equals(_backCommand, value))
                    return;

                _backCommand = value;
                RaisePropertyChanged("BackCommand");
            }
        }

        /// <summary>
        /// A new Command is built on every read. It opens PaymentUrl outside the app with the
        /// Xamarin.Essentials external launch mode rather than in the embedded view.
        /// </summary>
        public ICommand OpenInBrowserCommand => new Command(async () => await Browser.OpenAsync(PaymentUrl, BrowserLaunchMode.External));

        public string PaymentUrl
        {
            get => _paymentUrl;
            set
            {
                if (!string.Equals(_paymentUrl, value, StringComparison.Ordinal))
                {
                    _paymentUrl = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Nothing in this model sets CanGoBack or CanGoForward. They only raise a change
        /// notification when the value actually flips.
        /// </summary>
        public bool CanGoBack
        {
            get => _canGoBack;
            set
            {
                if (_canGoBack != value)
                {
                    _canGoBack = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool CanGoForward
        {
            get => _canGoForward;
            set
            {
                if (_canGoForward != value)
                {
                    _canGoForward = value;
                    RaisePropertyChanged();
                }
            }
        }
    }
}
