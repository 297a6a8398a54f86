// A stand-in program for the CVM services that are not in this code: admin (and its configuration contract),
// compression, alarm, licence, MoD, traffic lights, status, log and alarm notification. It hosts each of them on
// net.tcp at localhost with the addresses in its app.config, writes to its standard output the log events, commands,
// alarm notifications and licence checks it is sent, and runs until it is killed.
namespace NorsaVex.CVM.Stubs.CvmServices
{
    using System;
    using System.Collections.Concurrent;
    using System.ServiceModel;
    using System.Threading;

    public static class Program
    {
        /// <summary>
        /// Ids of the clients that registered or sent a heartbeat to the admin or compression stand-in, with the time
        /// of their last contact; the status stand-in answers from it.
        /// </summary>
        public static readonly ConcurrentDictionary<string, DateTime> SeenClients = new ConcurrentDictionary<string, DateTime>();

        public static readonly AdminService Admin = new AdminService();

        public static void Main()
        {
            // Mono's WCF keeps a pool thread waiting per listener and session: without spare threads, new
            // connections wait seconds for the pool to grow.
            ThreadPool.SetMinThreads(100, 100);
            foreach (var service in new object[] { Admin, new AdminConfigurationService(), new CompressionService(),
                new AlarmService(), new LicenceService(), new MoDService(), new TrafficLightsService(),
                new StatusService(), new LogService(), new AlarmNotificationService() })
            {
                new ServiceHost(service).Open();
            }
            Write("CVM services stand-in ready");
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Write(string format, params object[] args)
        {
            Console.WriteLine(format, args);
            Console.Out.Flush();
        }
    }
}
