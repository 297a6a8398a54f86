using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using CommonServiceLocator;
using log4net;
using log4net.Repository.Hierarchy;
using NorsaVex.CVM.Common.BackgroundClients;
using NorsaVex.CVM.Common.Core;
using NorsaVex.CVM.Common.Core.AlarmNotification;
using NorsaVex.CVM.Common.Core.Events;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Log;
using NorsaVex.CVM.Common.Core.Tools;
using NorsaVex.CVM.Common.Domain;
using NorsaVex.CVM.Common.Domain.Arguments;
using NorsaVex.CVM.Common.Domain.Common;
using NorsaVex.CVM.Common.Domain.Compression;
using NorsaVex.CVM.Common.Domain.LogView;
using NorsaVex.CVM.Services.Background.Shared.Command;
using NorsaVex.CVM.Services.Background.Shared.Interfaces;
using Unity;
using Xunit;

namespace NorsaVex.CVM.Tests
{
    /// <summary>The CVM services stand-in as its own process, as the README starts it, and the lines it writes.</summary>
    public sealed class CvmServicesProcess : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// OutputDataReceived fires on another thread, so every read and write of this list holds
        /// its lock.
        /// </summary>
        private readonly List<string> output = new List<string>();

        public CvmServicesProcess()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NorsaVex.CVM.Stubs.CvmServices.exe");
            // The quotes keep a base directory that contains spaces as one argument; redirecting
            // output requires UseShellExecute to be false.
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // At the end of the stream Data is null; such entries are stored but never equal a
            // searched line.
            process.OutputDataReceived += (sender, line) => { lock (output) output.Add(line.Data); };
            process.BeginOutputReadLine();
            Assert.True(Wrote("CVM services stand-in ready"));
        }

        /// <summary>Whether the stand-in wrote the line within the given time.</summary>
        public bool Wrote(string line, int milliseconds = 20000) => SpinWait.SpinUntil(() => Count(line) > 0, milliseconds);

        public int Count(string line)
        {
            // Whole-line equality, counting repeats, so a caller can detect a new occurrence of a
            // line already seen.
            lock (output) return output.Count(item => item == line);
        }

        public void Dispose()
        {
            // Kill only signals the process; WaitForExit makes disposal wait until it has ended.
            process.Kill();
            process.WaitForExit(); // its listeners must be gone before the next stand-in starts
            process.Dispose();
        }
    }

    /// <summary>
    /// Starts the CVM services stand-in and registers 001's clients the way a CVM program does (bootstrap
    /// registrations, CoreModule, BackgroundClientModule).
    /// </summary>
    public sealed class CvmServicesStandIn : IDisposable
    {
        /// <summary>
        /// The order matters: the process must be ready before any client exists, and the
        /// notification file is written after CoreModule is initialized but before
        /// BackgroundClientModule builds the clients, so they start with email notification off.
        /// </summary>
        public CvmServicesStandIn()
        {
            // Mono's thread pool grows slowly; the clients' blocking calls would starve it.
            ThreadPool.SetMinThreads(100, 100);
            Services = new CvmServicesProcess();
            Container = new UnityContainer();
            // Components that ask the container for IUnityContainer get this same instance.
            Container.RegisterInstance(Container);
            Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            // Code that resolves through ServiceLocator reaches the same registrations as Resolve
            // here.
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(Container));
            new CoreModule().Initialize(Container);
            // SaveConfiguration writes into this directory, which may not exist on a fresh
            // machine.
            Directory.CreateDirectory(Path.GetDirectoryName(GlobalConstants.PathToAlarmNotificationConfigFile));
            SaveNotifications(false);
            new BackgroundClientModule().Initialize(Container);
        }

        public IUnityContainer Container { get; }

        public CvmServicesProcess Services { get; }

        public void SaveNotifications(bool serviceIsActive)
        {
            // Only EmailConfiguration.ServiceIsActive is set; every other setting keeps its
            // default.
            Container.Resolve<IConfigurationProvider<AlarmNotificationConfigurationContainer>>().SaveConfiguration(
                new AlarmNotificationConfigurationContainer { EmailConfiguration = { ServiceIsActive = serviceIsActive } });
        }

        public void Dispose()
        {
            try
            {
                // Disposing the container disposes the clients it built, which close their
                // connections.
                Container.Dispose();
            }
            catch (SocketException)
            {
                // The OPC export's client (005) cannot close towards its service, which does not run here.
            }
            // The subscription table is static: later publishers must not reach these clients.
            new EventAggregator().Clear();
            // Removes the file so a later run does not start with this run's notification setting.
            File.Delete(GlobalConstants.PathToAlarmNotificationConfigFile);
            // The process goes last, after every client has closed towards it.
            Services.Dispose();
        }
    }

    /// <summary>
    /// The fixture, and so the plants, alarms and subscriptions, is shared by all tests in this
    /// class; each test uses its own plant name (W1, W3, …) so tests do not see each other's data.
    /// </summary>
    public class ServiceStandInTests : IClassFixture<CvmServicesStandIn>
    {
        private readonly CvmServicesStandIn standIn;

        public ServiceStandInTests(CvmServicesStandIn standIn)
        {
            this.standIn = standIn;
        }

        private T Resolve<T>() => standIn.Container.Resolve<T>();

        /// <summary>
        /// Publishes again where a client changed its subscriptions meanwhile (the aggregator walks its table unlocked).
        /// </summary>
        private void Publish<T>(T arg)
        {
            // Retries for up to 10 s, failing the test if every attempt threw
            // InvalidOperationException.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                try { Resolve<IEventAggregator>().Publish(arg); return true; }
                catch (InvalidOperationException) { return false; }
            }, 10000));
        }

        [Fact]
        public void W1AdminListsPlantsAndCallsBackChanges()
        {
            var admin = Resolve<IAdminServer>();
            Assert.Contains("Plant1", admin.GetAllPlantNames());
            Assert.Equal("Host=127.0.0.1;Port=54329;Database=Plant1;Username=postgres", admin.GetConnectionString("Plant1"));
            var listChanged = new ManualResetEventSlim();
            var acquisitionChanged = new ManualResetEventSlim();
            // Handlers are attached before CreateEntry so the callback cannot arrive unobserved.
            admin.PlantListChanged += (sender, e) => listChanged.Set();
            admin.PlantDataAcquisitionChanged += (sender, plant) => acquisitionChanged.Set();

            Assert.Equal("Host=127.0.0.1;Port=54329;Database=W1;Username=postgres", admin.CreateEntry("W1"));
            Assert.True(listChanged.Wait(10000));
            Assert.Contains("W1", admin.GetAllPlantNames());
            admin.StartDataAcquisition("W1");
            Assert.True(acquisitionChanged.Wait(10000));
            Assert.True(admin.VerifyIfDataAcquisitionIsRunning("W1"));

            // A client that no list change reaches keeps its cache outdated after it creates a plant, whatever acquisition
            // change comes in.
            using (var unregistered = new AdminServer())
            {
                Assert.True(unregistered.ContainsPlant("Plant1"));
                // Reads the private uniqueId field by reflection, because unregistering needs this
                // client's id.
                unregistered.UnregisterToChanges((string)typeof(AdminServer).GetField("uniqueId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(unregistered));
                unregistered.CreateEntry("W1b");
                // Calls the acquisition handler directly, as an incoming callback would.
                unregistered.DataAcquisitionChanged("Plant1", false);
                Assert.True(unregistered.ContainsPlant("W1b"));
            }
        }

        [Fact]
        public void W2AdminConfigurationKeepsTheSqlServer()
        {
            var configuration = Resolve<IAdminServerConfig>();
            Assert.Equal("127.0.0.1:54329", configuration.GetSqlServer());
            // The new value stays in effect for later tests that share this fixture.
            configuration.SetSqlServer("127.0.0.1:5432");
            Assert.Equal("127.0.0.1:5432", configuration.GetSqlServer());
        }

        [Fact]
        public void W3CompressionCallsBackStatusAndKeepsPublishedMeasurements()
        {
            var compression = Resolve<ICompressionService>();
            var changed = new ManualResetEventSlim();
            // Filters on plant and status, so status events from other plants or other states do
            // not release the wait.
            compression.CompressionStatusChanged += (sender, e) => { if (e.Plant == "W3" && e.Status == CompressionStatus.Started) changed.Set(); };
            compression.Start("W3");
            Assert.True(changed.Wait(10000));

            // Measurements reach the compression client only through the event aggregator, not
            // through a direct call.
            Publish(new AddedMeasurementEntitiesArg("W3", new MeasurementId[] { new ScalarEntity { NodeKeyId = 42, Value = 1.5 } }));
            ScalarEntity last = null;
            // Polls until exactly one scalar for node 42 comes back; SingleOrDefault throws if
            // more than one does.
            Assert.True(SpinWait.SpinUntil(() => (last = compression.GetLastMeasurementValue("W3", new[] { 42 }).OfType<ScalarEntity>().SingleOrDefault()) != null, 10000));
            Assert.Equal(1.5, last.Value);
        }

        [Fact]
        public void W4AlarmKeepsAlarmsAndRecordsCommands()
        {
            var alarms = Resolve<IAlarmServer>();
            var node = new NodeKey { Database = "W4", NodeId = 3 };
            var saved = alarms.SaveAlarms("W4", new List<Alarm> { new Alarm { NodeKey = node }, new Alarm { NodeKey = new NodeKey { Database = "W4", NodeId = 4 } } });
            // Indices follow list order: the first alarm gets 0 and the second gets 1.
            Assert.Equal(new[] { 0, 1 }, saved.Select(info => info.Index));
            Assert.Equal(3, alarms.GetAlarms("W4", node).Single().NodeKey.NodeId);
            Assert.True(alarms.ExecuteCVMCommand(CVMCommandNames.ModifyDatabaseAccessRights, new ModifyDatabaseAccessRightsArgs()));
            Assert.True(standIn.Services.Wrote("Alarm: command ModifyDatabaseAccessRights (ModifyDatabaseAccessRightsArgs)"));
        }

        [Fact]
        public void W5LicenceIsRefused()
        {
            var licence = Resolve<ILicenceService>();
            // Empty string means the call returned normally and no licence is held.
            Assert.Equal(string.Empty, licence.GetSerialized()); // answered, not failed
            Assert.Equal(LicenceStatus.NoValidLicenceFound, licence.CheckLicence(GlobalConstants.AlarmNotificationServiceName, LicenceCheckType.Yes));
        }

        [Fact]
        public void W6MoDHandsOutWhatWasPushed()
        {
            var mod = Resolve<IMoDServer>();
            mod.Push("CMM6", new List<string> { "a", "b" });
            var pulled = new List<string>();
            // Pull may return null or only part of the requests, so results are collected across
            // polls until both node keys arrive.
            Assert.True(SpinWait.SpinUntil(() => { pulled.AddRange(mod.Pull("CMM6")?.Select(request => request.NodeKey) ?? Enumerable.Empty<string>()); return pulled.Count == 2; }, 10000));
            Assert.Equal(new[] { "a", "b" }, pulled);
        }

        [Fact]
        public void W7TrafficLightsReceivePublishedAlarms()
        {
            var traffic = Resolve<ITrafficLightsService>();
            Publish(new AlarmChangedArg("W7", new List<int> { 11, 12 }));
            // Waits until the published alarms show up in a delta for W7, then queries again below
            // to check its content.
            Assert.True(SpinWait.SpinUntil(() => traffic.GetTrafficDelta(new List<DeltaStatus> { new DeltaStatus { Plant = "W7" } }).Any(), 10000));
            Assert.Equal(new[] { 11, 12 }, traffic.GetTrafficDelta(new List<DeltaStatus> { new DeltaStatus { Plant = "W7" } }).Single().AlarmIds);
            // Two alarm ids published for W7 give an AlarmCount of 2.
            Assert.Equal(2, traffic.GetTrafficLights(new List<NodeKey> { new NodeKey { Database = "W7" } }).Single().AlarmCount);
        }

        [Fact]
        public void W8StatusListsTheClientsSeen()
        {
            // The call is made for its side effect: the admin client registers itself, so the
            // status service has a client to list.
            Resolve<IAdminServer>().ContainsPlant("Plant1"); // the admin client registers to changes
            Assert.NotEmpty(Resolve<IStatusService>().GetConnectedClients());
        }

        [Fact]
        public void W10LogServiceAppenderSendsEventsToTheLogService()
        {
            ((Hierarchy)LogManager.GetRepository()).Configured = true;
            // With the repository marked as configured just above, the appender is attached to the
            // W10 logger alone rather than to the root.
            var logger = (Logger)LogManager.GetLogger("W10").Logger;
            var appender = new LogServiceAppender();
            logger.AddAppender(appender);
            try
            {
                LogManager.GetLogger("W10").Warn("sent to the log service");
                Assert.True(standIn.Services.Wrote("Log: WARN W10 sent to the log service"));
            }
            finally
            {
                // Removing the appender in finally keeps later log events of this process from
                // going to the log service.
                logger.RemoveAppender(appender);
            }
        }

        [Fact]
        public void W13AlarmNotificationAsksTheLicenceServiceAndForwardsNothingWithoutALicence()
        {
            // The real client must be resolved here, not a substitute, or the licence check below
            // would never happen.
            Assert.IsType<AlarmNotificationClient>(Resolve<IAlarmNotificationService>());
            standIn.SaveNotifications(true);
            Thread.Sleep(2000); // the client reads Notifications.xml in the background, half a second after it is made
            var check = $"Licence: check {GlobalConstants.AlarmNotificationServiceName} Yes refused";
            // Earlier checks may already be logged, so only a count above this baseline shows a
            // check caused by the publish below.
            var checks = standIn.Services.Count(check);
            Publish(new AlarmChangedArg("W13", new List<int> { 1 }));
            Assert.True(SpinWait.SpinUntil(() => standIn.Services.Count(check) > checks, 20000));
            // Gives the client 2 s to forward anything; forwarding is expected to stay absent
            // because the licence is refused.
            Assert.False(standIn.Services.Wrote("AlarmNotification: alarms W13 1", 2000));
        }
    }
}
