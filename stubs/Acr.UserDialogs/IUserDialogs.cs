// Stand-in for Acr.UserDialogs' IUserDialogs, IProgressDialog, the config classes and PromptResult the app uses.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        /// <summary>
        /// Returns void in this stub, whereas the library's Alert returns an IDisposable that
        /// dismisses the dialog.
        /// </summary>
        void Alert(string message, string title = null, string okText = null);

        void Alert(AlertConfig config);

        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);

        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);

        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);

        Task<PromptResult> PromptAsync(string message, string title = null, CancellationToken? cancelToken = null);

        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);

        void Toast(string title, TimeSpan? dismissTimer = null);

        void ShowLoading(string title = null);

        void HideLoading();

        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null);
    }

    public interface IProgressDialog
    {
        int PercentComplete { get; set; }

        void Hide();
    }

    /// <summary>
    /// Only two input kinds exist here, whereas the library's InputType has more, such as Email,
    /// Password and Phone.
    /// </summary>
    public enum InputType
    {
        Default,
        Number
    }

    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Text { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public InputType InputType { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
        public string Value => Text;
    }
}
