// Stands in for Microsoft.AppCenter (+ Analytics, Crashes, Distribute): the service is not rebuilt; what the app reports is appended to appcenter.log in the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        internal static readonly object Gate = new object();

        internal static string DataFile(string name) => Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, name);

        internal static void Log(string line)
        {
            lock (Gate) File.AppendAllText(DataFile("appcenter.log"), $"{DateTime.UtcNow:o} {line}{Environment.NewLine}");
        }

        public static void Start(string appSecret, params Type[] services)
        {
            // The app secret is ignored and nothing is sent. Only Crashes is started; Analytics
            // and Distribute are just logged by name.
            Log("start " + string.Join(", ", services.Select(s => s.Name)));
            if (services.Contains(typeof(Crashes.Crashes))) Crashes.Crashes.Start();
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// Carries no data, unlike App Center's ErrorReport, which holds the crash's id, times and
    /// exception details.
    /// </summary>
    public class ErrorReport
    {
    }

    public static class Crashes
    {
        static bool _enabled = true;
        static bool _started;
        static ErrorReport _lastSessionCrash;

        // The crash of the previous run, if one was written, becomes the last-session report; this run's unhandled exceptions are written for the next.
        internal static void Start()
        {
            lock (AppCenter.Gate)
            {
                if (_started) return;
                _started = true;
                var file = AppCenter.DataFile("appcenter-crash.txt");
                if (File.Exists(file))
                {
                    _lastSessionCrash = new ErrorReport();
                    File.Delete(file);
                }
            }
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                if (_enabled) File.WriteAllText(AppCenter.DataFile("appcenter-crash.txt"), e.ExceptionObject.ToString());
            };
        }

        public static Task SetEnabledAsync(bool enabled)
        {
            _enabled = enabled;
            return Task.CompletedTask;
        }

        public static Task<bool> HasCrashedInLastSessionAsync() => Task.FromResult(_lastSessionCrash != null);

        public static Task<ErrorReport> GetLastSessionCrashReportAsync() => Task.FromResult(_lastSessionCrash);

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (!_enabled) return;
            var props = properties == null ? "" : " {" + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")) + "}";
            AppCenter.Log($"error{props} {exception}");
        }
    }
}

namespace Microsoft.AppCenter.Distribute
{
    public enum UpdateTrack { Public = 1 }
}
