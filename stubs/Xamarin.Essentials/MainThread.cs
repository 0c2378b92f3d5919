// Stands in for Xamarin.Essentials.MainThread: runs work on the Forms main thread through Device.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action();
            else Device.BeginInvokeOnMainThread(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action) => Device.InvokeOnMainThreadAsync(action);

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => Device.InvokeOnMainThreadAsync(funcTask);
    }
}
