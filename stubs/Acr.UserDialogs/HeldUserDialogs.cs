// Stand-in for Acr.UserDialogs' dialog implementation: each dialog is held in UserDialogs.Open until answered; toasts and loading are recorded.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs.Forms;

namespace Acr.UserDialogs.Infrastructure
{
    public class HeldUserDialogs : IUserDialogs
    {
        public void Alert(string message, string title = null, string okText = null)
        {
            AlertAsync(message, title, okText);
        }

        public void Alert(AlertConfig config)
        {
            AlertAsync(config.Message, config.Title, config.OkText);
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            // Nothing is drawn here: the alert waits in UserDialogs.Open until
            // PendingDialog.Answer completes it with any text, whereas the library shows a native
            // dialog on screen.
            var result = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Hold(new PendingDialog("Alert", title, message, new[] { okText ?? "Ok" }, answer => result.TrySetResult(true)), result, cancelToken);
            return result.Task;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            return ConfirmAsync(new ConfirmConfig { Message = message, Title = title, OkText = okText ?? "Ok", CancelText = cancelText ?? "Cancel" }, cancelToken);
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            var result = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            PendingDialog dialog = null;
            dialog = new PendingDialog("Confirm", config.Title, config.Message, new[] { config.OkText, config.CancelText }, answer =>
            {
                var choice = dialog.Choice(answer);
                return choice != null && result.TrySetResult(choice == config.OkText);
            });
            Hold(dialog, result, cancelToken);
            return result.Task;
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var result = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            PendingDialog dialog = null;
            dialog = new PendingDialog("ActionSheet", title, null, (buttons ?? new string[0]).Concat(new[] { destructive, cancel }), answer =>
            {
                var choice = dialog.Choice(answer);
                return choice != null && result.TrySetResult(choice);
            });
            Hold(dialog, result, cancelToken);
            return result.Task;
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, CancellationToken? cancelToken = null)
        {
            return PromptAsync(new PromptConfig { Message = message, Title = title }, cancelToken);
        }

        public Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            var result = new TaskCompletionSource<PromptResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            var dialog = new PendingDialog("Prompt", config.Title, config.Message, new[] { config.OkText, config.CancelText }, answer =>
            {
                if (string.Equals(answer, config.CancelText, StringComparison.OrdinalIgnoreCase)) return result.TrySetResult(new PromptResult(false, config.Text));
                var text = string.Equals(answer, config.OkText, StringComparison.OrdinalIgnoreCase) ? config.Text : answer;
                if (config.InputType == InputType.Number && !string.IsNullOrEmpty(text) && !decimal.TryParse(text, out _)) return false;
                return result.TrySetResult(new PromptResult(true, text));
            }) { Text = config.Text, InputType = config.InputType };
            Hold(dialog, result, cancelToken);
            return result.Task;
        }

        /// <summary>
        /// The dismissTimer argument is ignored and the toast stays listed in UserDialogs.Toasts,
        /// whereas the library shows a toast only for a limited time.
        /// </summary>
        public void Toast(string title, TimeSpan? dismissTimer = null)
        {
            UserDialogs.AddToast(title);
        }

        public void ShowLoading(string title = null)
        {
            // Only the title and a flag are recorded for the host to read, whereas the library
            // puts a loading overlay over the app.
            UserDialogs.LoadingTitle = title;
            UserDialogs.IsLoading = true;
        }

        public void HideLoading()
        {
            UserDialogs.IsLoading = false;
            UserDialogs.LoadingTitle = null;
        }

        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null)
        {
            var progress = new HeldProgressDialog();
            progress.Dialog = new PendingDialog("Progress", title, "0%", onCancel == null ? new string[0] : new[] { cancelText ?? "Cancel" }, answer =>
            {
                if (progress.Dialog.Choice(answer) == null) return false;
                onCancel();
                return true;
            });
            UserDialogs.Hold(progress.Dialog);
            return progress;
        }

        static void Hold<T>(PendingDialog dialog, TaskCompletionSource<T> result, CancellationToken? cancelToken)
        {
            UserDialogs.Hold(dialog);
            cancelToken?.Register(() =>
            {
                UserDialogs.Release(dialog);
                result.TrySetCanceled();
            });
        }
    }

    public class HeldProgressDialog : IProgressDialog
    {
        int _percentComplete;

        internal PendingDialog Dialog { get; set; }

        public int PercentComplete
        {
            get => _percentComplete;
            set
            {
                _percentComplete = Math.Max(0, Math.Min(100, value));
                Dialog.Message = _percentComplete + "%";
            }
        }

        public void Hide()
        {
            UserDialogs.Release(Dialog);
        }
    }
}
