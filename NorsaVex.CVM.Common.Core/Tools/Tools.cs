/*
 * Static helpers that list the machine's IPv4 addresses and test an address against them, turn a
 * numeric machine state into a display name, time code with a stopwatch and log the elapsed time,
 * convert Unix seconds to DateTime, return the shared invalid-value marker and test whether any
 * task is running. The helpers share no state, and each IP lookup enumerates the network
 * interfaces again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using NorsaVex.CVM.Common.Core.Log;
using log4net;

namespace NorsaVex.CVM.Common.Core.Tools
{
    public static class Tools
    {
        /// <summary>
        /// Gets the local ip addresses.
        /// </summary>
        /// <returns>All IP-Addresses available on local machine</returns>
        public static List<IPAddress> GetLocalIpAddresses()
        {
            var ipAddresses = new List<IPAddress>();

            // Walks every interface the OS reports without filtering on operational status, so
            // loopback and disconnected adapters add their addresses too.
            foreach (NetworkInterface Interface in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation IP in Interface.GetIPProperties().UnicastAddresses)
                {
                    // Keeps only IPv4 addresses; IPv6 unicast addresses are skipped.
                    if (IP.Address.AddressFamily == AddressFamily.InterNetwork)
                        ipAddresses.Add(IP.Address);
                }
            }

            return ipAddresses;
        }

        /// <summary>
        /// Checks whether the given IP-Adress 
        /// equals the one of the local machine.
        /// </summary>
        /// <param name="adress">The adress.</param>
        /// <returns></returns>
        public static bool IsThisTheLocalAdress(IPAddress adress)
        {
            // Compares addresses by IPAddress value equality. Because the list holds only IPv4
            // addresses, an IPv6 argument always yields false.
            return GetLocalIpAddresses().Contains(adress);
        }

        public static string GetMachineStateName(int machineState)
        {
            // Codes 6 and 7, and any value outside 0 to 5 and 8, return "Wrong State".
            switch (machineState)
            {
                case 0:
                    return "Stopped";
                case 1:
                    return "Turning";
                case 2:
                    return "Run Up";
                case 3:
                    return "Running";
                case 4:
                    return "Coast Down";
                case 5:
                    return "Otherwise";
                case 8:
                    return "State 8";
                default:
                    return "Wrong State";
            }
        }

        public static Stopwatch StartStopWatch()
        {
            var tickStopWatch = new Stopwatch();
            tickStopWatch.Start();

            return tickStopWatch;
        }

        public static void LogElapsedTimeAndStopWatch(Stopwatch watch, ILog log, string functionName)
        {
            // The elapsed time is read before the watch stops, so the logged milliseconds cover
            // the time up to this call; the watch is stopped but not reset.
            log.Performance(string.Format("{0}: Execution time: {1}ms", functionName, watch.ElapsedMilliseconds));
            watch.Stop();
        }

        /// <summary>
        /// Converts a datetime from unix double format into
        /// standard .net format.
        /// </summary>
        /// <param name="unixTime">The unix time to convert.</param>
        /// <returns></returns>
        public static DateTime DateTimeFromUnixTimeStamp(double unixTime)
        {
            // The base DateTime is not marked as UTC. Fractional seconds are kept, so 90.5 gives
            // the base plus one minute and 30.5 seconds.
            var unixBaseTime = new DateTime(1970, 1, 1);
            return unixBaseTime.AddSeconds(unixTime);
        }

        public static float InvalidValue()
        {
            return GlobalConstants.MWSInvalidValue;
        }

        public static bool AnyTaskIsRunning(params Task[] tasks)
        {
            // Only the Running status counts, so tasks waiting to run or already finished do not;
            // an empty argument list returns false.
            return tasks.Any(t => t.Status == TaskStatus.Running);
        }
    }
}
