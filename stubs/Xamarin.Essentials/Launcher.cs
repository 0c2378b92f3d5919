// Stands in for Xamarin.Essentials Launcher, Browser and PhoneDialer: each request is recorded in Launcher.Requests for the host screen to show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath) { FullPath = fullPath; }

        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public enum BrowserLaunchMode { External = 1 }

    public static class Launcher
    {
        // What the app asked the device to open, oldest first ("open <uri>", "file <path>", "browser <uri>", "dial <number>").
        public static List<string> Requests { get; } = new List<string>();

        internal static void Record(string request)
        {
            lock (Requests) Requests.Add(request);
        }

        /// <summary>
        /// Any absolute URI gives true here, unlike Essentials, which answers whether an installed
        /// app can handle it.
        /// </summary>
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(Uri.TryCreate(uri, UriKind.Absolute, out _));

        public static Task OpenAsync(string uri)
        {
            if (!Uri.TryCreate(uri, UriKind.Absolute, out _)) throw new ArgumentException("Not an absolute uri", nameof(uri));
            Record("open " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            if (request?.File?.FullPath == null || !System.IO.File.Exists(request.File.FullPath))
                throw new FileNotFoundException("File to open not found", request?.File?.FullPath);
            Record("file " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            if (!Uri.TryCreate(uri, UriKind.Absolute, out _)) throw new ArgumentException("Not an absolute uri", nameof(uri));
            Launcher.Record("browser " + uri);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            Launcher.Record("dial " + number);
        }
    }
}
