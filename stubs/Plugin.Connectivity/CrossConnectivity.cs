// Stands in for Xam.Plugin.Connectivity: the state of this machine's network (read through the Xamarin.Essentials stand-in) and a real TCP reachability test (none while the network is off).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Essentials = Xamarin.Essentials;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType { WiFi = 1, Other = 5 }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }
        IEnumerable<ConnectionType> ConnectionTypes { get; }
        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }

    class ConnectivityImplementation : IConnectivity
    {
        EventHandler<ConnectivityChangedEventArgs> _changed;

        public bool IsConnected => Essentials.Connectivity.NetworkAccess != Essentials.NetworkAccess.None;

        /// <summary>
        /// Every profile other than WiFi is reported as Other, where the plugin would name
        /// cellular, Bluetooth or wired links by their own types.
        /// </summary>
        public IEnumerable<ConnectionType> ConnectionTypes =>
            Essentials.Connectivity.ConnectionProfiles.Select(p => p == Essentials.ConnectionProfile.WiFi ? ConnectionType.WiFi : ConnectionType.Other).ToList();

        // The host may be given as a URL: its scheme and path are dropped, and a port written in it wins over the one passed.
        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            if (string.IsNullOrWhiteSpace(host)) throw new ArgumentNullException(nameof(host));
            if (!IsConnected) return false;
            if (Uri.TryCreate(host, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
            {
                host = uri.Host;
                if (!uri.IsDefaultPort) port = uri.Port;
            }
            using (var client = new TcpClient())
            {
                try
                {
                    var connect = client.ConnectAsync(host, port);
                    return await Task.WhenAny(connect, Task.Delay(msTimeout)) == connect && !connect.IsFaulted && client.Connected;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (this)
                {
                    if (_changed == null) Essentials.Connectivity.ConnectivityChanged += OnChanged;
                    _changed += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _changed -= value;
                    if (_changed == null) Essentials.Connectivity.ConnectivityChanged -= OnChanged;
                }
            }
        }

        void OnChanged(object sender, Essentials.ConnectivityChangedEventArgs e) =>
            _changed?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = e.NetworkAccess != Essentials.NetworkAccess.None });
    }
}
