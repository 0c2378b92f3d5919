// Stands in for Xamarin.Essentials.Connectivity: network access read from this machine's network interfaces, unless the host has switched the device's network off (Offline).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    // A wired or wireless LAN link of this machine counts as the phone's WiFi.
    public enum ConnectionProfile { Unknown, WiFi }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public static class Connectivity
    {
        static readonly NetworkInterfaceType[] LanTypes =
        {
            NetworkInterfaceType.Ethernet, NetworkInterfaceType.Ethernet3Megabit, NetworkInterfaceType.FastEthernetT,
            NetworkInterfaceType.FastEthernetFx, NetworkInterfaceType.GigabitEthernet, NetworkInterfaceType.Wireless80211
        };

        static EventHandler<ConnectivityChangedEventArgs> _changed;
        static NetworkAccess _lastAccess;
        static List<ConnectionProfile> _lastProfiles;

        static bool _offline;

        // The host's "network off": no network is reported, and ConnectivityChanged is raised, until it is switched on again.
        public static bool Offline
        {
            get => _offline;
            set
            {
                _offline = value;
                OnNetworkChange(null, EventArgs.Empty);
            }
        }

        static IEnumerable<NetworkInterface> Up() => _offline ? Enumerable.Empty<NetworkInterface>() :
            NetworkInterface.GetAllNetworkInterfaces().Where(n =>
                n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

        public static NetworkAccess NetworkAccess
        {
            get
            {
                var up = Up().ToList();
                if (up.Count == 0) return NetworkAccess.None;
                // Any up interface with a gateway counts as Internet, with no reachability check,
                // so ConstrainedInternet is never returned, unlike Essentials, which can report it
                // for limited access.
                return up.Any(n => n.GetIPProperties().GatewayAddresses.Count > 0) ? NetworkAccess.Internet : NetworkAccess.Local;
            }
        }

        /// <summary>
        /// Any other up interface becomes Unknown, whereas Essentials would report Cellular or
        /// Bluetooth profiles, which this stub's enum lacks.
        /// </summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            Up().Select(n => LanTypes.Contains(n.NetworkInterfaceType) ? ConnectionProfile.WiFi : ConnectionProfile.Unknown).Distinct().ToList();

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (LanTypes)
                {
                    if (_changed == null)
                    {
                        _lastAccess = NetworkAccess;
                        _lastProfiles = ConnectionProfiles.ToList();
                        NetworkChange.NetworkAddressChanged += OnNetworkChange;
                        NetworkChange.NetworkAvailabilityChanged += OnNetworkChange;
                    }
                    _changed += value;
                }
            }
            remove
            {
                lock (LanTypes)
                {
                    _changed -= value;
                    if (_changed == null)
                    {
                        NetworkChange.NetworkAddressChanged -= OnNetworkChange;
                        NetworkChange.NetworkAvailabilityChanged -= OnNetworkChange;
                    }
                }
            }
        }

        static void OnNetworkChange(object sender, EventArgs e)
        {
            EventHandler<ConnectivityChangedEventArgs> handler;
            var access = NetworkAccess;
            var profiles = ConnectionProfiles.ToList();
            lock (LanTypes)
            {
                if (_changed == null || access == _lastAccess && profiles.SequenceEqual(_lastProfiles)) return;
                _lastAccess = access;
                _lastProfiles = profiles;
                handler = _changed;
            }
            handler?.Invoke(null, new ConnectivityChangedEventArgs(access, profiles));
        }
    }
}
