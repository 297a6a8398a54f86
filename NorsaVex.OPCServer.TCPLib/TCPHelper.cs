/*
 * Static network helpers. They turn a host string into IPv4 endpoints, directly for dotted-quad
 * text and by DNS otherwise, and split "host:port" strings. They also read the local host name and
 * list the IPv4 addresses of Ethernet, Wi-Fi and loopback adapters. The endpoint, host-name and
 * parse helpers log errors and return an empty or null result instead of throwing. The adapter
 * listings have no catch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace NorsaVex.OPCServer.TCPLib {
    public static class TCPHelper {

        #region methods
        /// <summary>
        /// returns the filtered list of endpoint(s) that match the specified value
        /// if host is none or none could be found, returns 0 endpoints in list
        /// </summary>
        public static List<IPEndPoint> getIPEndPoints(string host, int port) {
            List<IPEndPoint> endpoints = new List<IPEndPoint>();
            try {
                // A null, empty or whitespace host returns an empty list without any DNS query.
                if (!String.IsNullOrWhiteSpace(host)) {
                    if (IsValidIPAddress(host)) {
                        endpoints.Add(new IPEndPoint(IPAddress.Parse(host), port));
                    }
                    else {
                        // Only IPv4 results are kept, so a host with only IPv6 addresses yields an
                        // empty list. A failed lookup is logged by the catch below and also yields
                        // an empty list.
                        foreach (IPAddress addr in Dns.GetHostAddresses(host)) {
                            if (addr.AddressFamily == AddressFamily.InterNetwork) {
                                endpoints.Add(new IPEndPoint(addr, port));
                            }
                        }
                    }
                }
            }
            catch (Exception e) {
                Logger.Log.Error(new StackFrame().GetMethod().Name + " Exception: " + e.GetType() + " from " + e.Source + ": " + e.Message);
            }
            return endpoints;
        }

        /// <summary>
        /// returns the name of this host computer
        /// </summary>
        public static string getHostName() {
            string hostname;
            try {
                hostname = Dns.GetHostName();
            }
            catch (Exception e) {
                // Returns an empty string when the lookup throws.
                hostname = string.Empty;
                Logger.Log.Error(new StackFrame().GetMethod().Name + " Exception: " + e.GetType() + " from " + e.Source + ": " + e.Message);
            }
            return hostname;
        }

        public static string parseIPAddressString(string ipAddressString, out int port) {
            string host = null;
            port = 0;
            try {
                string[] hostParts = ipAddressString.Split(":".ToCharArray());
                if (hostParts.Length != 2) {
                    throw new FormatException("illegal format of connection string");
                }
                port = Int32.Parse(hostParts[1]);
                host = hostParts[0];
            }
            catch(Exception e) {
                Logger.Log.Error(new StackFrame().GetMethod().Name + " Exception: " + e.GetType() + " from " + e.Source + ": " + e.Message);
            }
            return host;
        }

        public static List<TCPAdapterProperties> GetAdapterProperties() {

            List<TCPAdapterProperties> result = new List<TCPAdapterProperties>();

            // Only Wi-Fi, Ethernet and loopback adapters are listed, with one entry for each IPv4
            // unicast address.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces()) {
                if ((adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) ||
                    (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet) ||
                    (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)) {
                    // The index restarts for each adapter, so an adapter with two IPv4 addresses
                    // gives Ids ending in "_0" and "_1".
                    adapterEnumerator = 0;
                    foreach (UnicastIPAddressInformation addr in adapter.GetIPProperties().UnicastAddresses) {
                        if (addr.Address.AddressFamily == AddressFamily.InterNetwork) {
                            result.Add(new TCPAdapterProperties() {
                                Id = adapter.Id + "_" + adapterEnumerator.ToString(),
                                Name = adapter.Name,
                                Description = adapter.Description,
                                IPAddress = addr.Address,
                                Status = adapter.OperationalStatus,
                            });
                            adapterEnumerator++;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Takes a raw adapter Id, without the "_n" suffix the other overload appends. Returns
        /// every IPv4 address of the first adapter with that Id, or an empty list.
        /// </summary>
        public static List<TCPAdapterProperties> GetAdapterProperties(string id) {

            List<TCPAdapterProperties> result = new List<TCPAdapterProperties>();

            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces()) {
                if ((adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) ||
                    (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet) ||
                    (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)) {
                    // String.Compare with two arguments is case-sensitive, so the id has to match
                    // exactly, including case.
                    if (String.Compare(id, adapter.Id) == 0) {
                        foreach (UnicastIPAddressInformation addr in adapter.GetIPProperties().UnicastAddresses) {
                            if (addr.Address.AddressFamily == AddressFamily.InterNetwork) {
                                result.Add(new TCPAdapterProperties() {
                                    Id = adapter.Id,
                                    Name = adapter.Name,
                                    Description = adapter.Description,
                                    IPAddress = addr.Address,
                                    Status = adapter.OperationalStatus,
                                });
                            }
                        }
                        // The search stops at the first adapter whose Id matches.
                        break;
                    }
                }
            }
            return result;
        }

        private static bool IsValidIPAddress(string ipAddress) {
            bool result = false;
            string[] octets = ipAddress.Split(".".ToCharArray());
            if (octets.Length == 4) {
                result = true;
                byte octet = 0;
                foreach (string oct in octets) {
                    if (!Byte.TryParse(oct, out octet)) {
                        result = false;
                    }
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Shared by all calls of GetAdapterProperties and reset for each adapter; it only numbers
        /// the Ids.
        /// </summary>
        private static int adapterEnumerator = 0;
    }
}
