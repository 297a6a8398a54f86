/*
 * Integration tests that run the OPC export service inside the test process and check what reaches
 * an OPC server over TCP. The OpcExport fixture is shared by every test in OpcExportTests through
 * IClassFixture. It writes temporary config files, builds and fills two plant databases, and
 * starts the CVM services process, an OPC server that saves each received message as an XML file,
 * and a controller host. It then runs the export's Program and waits until the controller reports
 * it started. Tests see results only by polling those XML files with Until. ByMethodName makes
 * them run alphabetically, so later tests build on earlier ones' saved alarms and config, and O5,
 * which stops the service, comes last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using CommonServiceLocator;
using NorsaVex.CVM.Common.BackgroundClients;
using NorsaVex.CVM.Common.Core.Configuration;
using NorsaVex.CVM.Common.Core.Enumerations;
using NorsaVex.CVM.Common.Core.Events;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Tools;
using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
using NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector;
using NorsaVex.CVM.Common.Domain;
using NorsaVex.CVM.Common.Domain.Arguments;
using NorsaVex.CVM.Common.Domain.Common;
using NorsaVex.CVM.Common.Domain.Compression;
using NorsaVex.CVM.Common.Domain.LogView;
using NorsaVex.CVM.Program.Application;
using NorsaVex.CVM.Services.Background.OPCExport;
using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer;
using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.Enums;
using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.OPCExportNodes;
using NorsaVex.CVM.Services.Background.OPCExport.Interfaces;
using NorsaVex.CVM.Services.Background.OPCExport.OPCExportServiceCommunication;
using NorsaVex.CVM.Services.Background.Shared.Interfaces;
using OpcServerStandIn;
using Unity;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using OpcExportProgram = NorsaVex.CVM.Services.Background.OPCExport.Program;

namespace NorsaVex.CVM.Tests
{
    /// <summary>Runs the tests of a class in the order of their method names.</summary>
    public class ByMethodName : ITestCaseOrderer
    {
        /// <summary>
        /// The full method name alone decides the order, so the several O2_ tests run among
        /// themselves by the rest of their names.
        /// </summary>
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            return testCases.OrderBy(test => test.TestMethod.Method.Name);
        }
    }

    /// <summary>
    /// The OPC export service in this process through its Program (modules, WcfServiceController, plant manager),
    /// registered with and driven by 003's controller host, with the CVM services stand-in as its own process, the plant databases
    /// OpcPlant and OpcPlant2 made by 011's plantdb.sh and filled from 005's samples/plant-tree.sql, and the OPC
    /// server stand-in on 8620. Its data files live in a temporary folder.
    /// </summary>
    public sealed class OpcExport : IDisposable
    {
        /// <summary>
        /// These names are used both as the database names passed to plantdb.sh and in the
        /// namespace root captions the tests look for, such as "OpcPlant [Main]".
        /// </summary>
        public const string Plant = "OpcPlant", Plant2 = "OpcPlant2";
        /// <summary>
        /// This goes five levels up from the test binary's folder to reach the repository root.
        /// Paths below are appended to it directly, so the trailing slash is needed.
        /// </summary>
        private static readonly string Repo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../");
        /// <summary>
        /// A fresh GUID per fixture keeps each run's config and received files apart. Dispose
        /// deletes the whole folder recursively.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "opcexport-" + Guid.NewGuid());
        private readonly ServiceHost controllerHost;

        public OpcExport()
        {
            // Mono's thread pool grows slowly; the clients' blocking calls would starve it.
            ThreadPool.SetMinThreads(100, 100);
            // These paths are static globals, so they must be set before the export program is
            // created below.
            GlobalConstants.PathToOpcExportServiceDirectory = Path.Combine(folder, "OpcExport");
            GlobalConstants.PathToOpcExportServiceConfigFile = Path.Combine(folder, "OpcExport", "ServerConfig.xml");
            GlobalConstants.PathToMachineStateNamesConfiguration = Path.Combine(folder, "MachineStateNames.txt");
            Directory.CreateDirectory(GlobalConstants.PathToOpcExportServiceDirectory);
            // Machine state value 3 gets the names Running and Run. O1 expects "Running" for node
            // 3, and O3 rewrites this file.
            File.WriteAllText(GlobalConstants.PathToMachineStateNamesConfiguration, "3: \"Running\", \"Run\"\n");
            // The script must finish before the SQL below runs against the databases it creates.
            // Its exit code is not checked.
            using (var process = Process.Start("bash", $"\"{Repo}NorsaVex.CVM.Common.DataAccessLayer/plantdb.sh\" {Plant} {Plant2}")) process.WaitForExit();
            foreach (var plant in new[] { Plant, Plant2 })
            {
                // The same tree script fills both plants, so OpcPlant and OpcPlant2 have the same
                // node ids.
                CmmPlant.Execute(plant, File.ReadAllText(Repo + "NorsaVex.CVM.Services.Background.OPCExport/samples/plant-tree.sql"));
            }

            StandIn = new CvmServicesProcess();
            // This server saves into the "received" subfolder, which Namespaces() and Data() read
            // by default.
            Server = StartServer("received");
            // The controller is hosted before Program.Run, so the export's controller client has
            // something to register with.
            controllerHost = SupervisorTests.HostController(Controller, SupervisorTests.Service(GlobalConstants.OPCExportServiceName, 1));

            Program = new OpcExportProgram();
            // The container is taken from the service locator only after the Program has been
            // constructed.
            Container = ServiceLocator.Current.GetInstance<IUnityContainer>();
            var compression = Container.Resolve<ICompressionService>();
            foreach (var plant in new[] { Plant, Plant2 })
            {
                Container.Resolve<IAdminServer>().CreateEntry(plant);
                compression.Start(plant);
                // the admin client learns of the new plant through the stand-in's callback
                Assert.True(Until(() => Container.Resolve<IAdminServer>().GetConnectionString(plant) != ""));
                Assert.True(Until(() => compression.GetCompressionStatusOfPlant(plant) == CompressionStatus.Started));
            }
            // These two values, timestamped a minute back, are what O1 expects as last values: 3.3
            // for node 5 and 1.2 for node 6.
            compression.AddMeasurements(Plant, new[] { Scalar(5, 3.3, DateTime.UtcNow.AddMinutes(-1)), Scalar(6, 1.2, DateTime.UtcNow.AddMinutes(-1)) });
            // Only Plant is exported at first. O3 adds Plant2 by rewriting this config.
            SaveServerConfig(Plant);

            // The export registers with the controller through its own controller client (BackgroundClientModule).
            Program.Run();
            Controller.Start();
            // Starting gets 60 s instead of the default 30 s.
            Assert.True(Until(() => Controller.GetServiceState(GlobalConstants.OPCExportServiceName) == WCFServiceState.Started, 60000));
        }

        public OpcExportProgram Program { get; }

        public IUnityContainer Container { get; }

        public WcfServiceControllerHost Controller { get; } = new WcfServiceControllerHost();

        public CvmServicesProcess StandIn { get; }

        /// <summary>
        /// The setter lets O4 swap in a restarted server. Dispose stops whichever server is current
        /// at the end.
        /// </summary>
        public OpcServer Server { get; set; }

        /// <summary>The OPC host port that SaveServerConfig writes.</summary>
        public string Port { get; set; } = "8620";

        /// <summary>
        /// Each server saves into its own subfolder of folder. The assertion makes a port that is
        /// already taken fail at once.
        /// </summary>
        public OpcServer StartServer(string name, int port = 8620)
        {
            var server = new OpcServer(Path.Combine(folder, name));
            Assert.True(server.Start(port));
            return server;
        }

        public static ScalarEntity Scalar(int id, double value, DateTime timeStamp)
        {
            // NodeKeyId, NodeKey.Id and NodeKey.NodeId all get the same id, so the value addresses
            // the tree node with that id, such as 5 for "[00] Overall".
            return new ScalarEntity { NodeKeyId = id, NodeKey = new NodeKey { Id = id, NodeId = id }, Value = value, TimeStamp = timeStamp };
        }

        public void SaveServerConfig(params string[] plants)
        {
            // With no arguments the plant list is empty, which removes every plant. Dispose relies
            // on that.
            var configuration = new OpcExportConfiguration { Plants = plants.ToList() };
            // There is exactly one OPC host, localhost, with the current Port. O3 changes Port to
            // move the export between 8620 and 8621.
            configuration.OpcAddresses.Add(new KeyValuePairSeriable<string, string>("localhost", Port));
            configuration.ToFile(GlobalConstants.PathToOpcExportServiceConfigFile);
        }

        /// <summary>
        /// Saves the alarms in the plant's database through 011 and returns their ids; outside any transaction that
        /// earlier WCF calls under Mono may have left ambient on this thread.
        /// </summary>
        public List<int> SaveAlarms(params Alarm[] alarms)
        {
            List<int> ids;
            using (new TransactionScope(TransactionScopeOption.Suppress))
            using (var connection = Container.Resolve<IDbConnectionFactory>().Create(Plant))
            {
                // The database assigns the ids and returns them through the out parameter. Tests
                // pass them to ChangedAlarms.
                Container.Resolve<IAlarmDbConnector>().SaveAlarms(connection, alarms, out ids);
            }
            return ids;
        }

        public static Alarm Alarm(int id, AlarmCodeType code, AlarmKind kind)
        {
            // Each alarm is saved as active and timestamped now in UTC.
            return new Alarm { NodeKeyId = id, AlarmCode = code, AlarmKind = kind, Active = true, TimeStamp = DateTime.UtcNow };
        }

        /// <summary>Calls the export's event service through its contract, as samples/ImportScalarValue.csx does.</summary>
        public static void Send(Action<IOPCExportEventService> call)
        {
            // This is the event service endpoint on port 8603 with no security, the same one O5
            // expects to be closed after Stop.
            var factory = new ChannelFactory<IOPCExportEventService>(new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:8603/OPCExportEventService");
            try
            {
                call(factory.CreateChannel());
            }
            finally
            {
                // Abort tears down the factory and the channel it made without a graceful close.
                // That also works when the call left them faulted.
                factory.Abort();
            }
        }

        public static List<T> Received<T>(OpcServer server, string kind)
        {
            var received = new List<T>();
            // Only files whose names end in "_" plus kind plus ".xml" are read, in file-name
            // order, so "namespace" and "data" messages are kept apart.
            foreach (var file in Directory.GetFiles(server.OutputFolder, "*_" + kind + ".xml").OrderBy(name => name))
            {
                // A file that cannot be read or turned into T is skipped. Callers poll through
                // Until, so a later call can pick it up.
                try { received.Add(File.ReadAllBytes(file).ToObj<T>()); }
                catch (Exception) { }
            }
            return received;
        }

        /// <summary>
        /// Without an argument this reads from the current Server. After O4 that is the restarted
        /// one.
        /// </summary>
        public List<OPCExportPlantNode> Namespaces(OpcServer server = null) => Received<OPCExportPlantNode>(server ?? Server, "namespace");

        public List<OPCExportDynamicsTransferContainer> Data(OpcServer server = null) => Received<OPCExportDynamicsTransferContainer>(server ?? Server, "data");

        /// <summary>
        /// SpinWait.SpinUntil returns false on timeout instead of throwing. Callers wrap it in
        /// Assert.True, except Dispose, which ignores the result.
        /// </summary>
        public static bool Until(Func<bool> condition, int milliseconds = 30000) => SpinWait.SpinUntil(condition, milliseconds);

        public void Dispose()
        {
            // Removing every plant closes the export's OPC clients, which would otherwise reconnect to port 8620.
            var removed = Namespaces().Count(root => !root.Children.Any());
            SaveServerConfig();
            Until(() => Namespaces().Count(root => !root.Children.Any()) > removed, 20000);
            Server.Stop();
            StandIn.Dispose();
            // The clients that the export's modules registered must not act in later tests (closing one whose service
            // is gone may throw); the subscription table is static. The container stays: the export's finalizers
            // resolve from it.
            foreach (var registration in Container.Registrations.Where(item => item.RegisteredType.Namespace == typeof(IAdminServer).Namespace).ToList())
            {
                // Errors from disposing are swallowed so that one failing client does not stop the
                // rest of the cleanup.
                try { (Container.Resolve(registration.RegisteredType, registration.Name) as IDisposable)?.Dispose(); }
                catch (Exception) { }
            }
            // Its controller client unregisters and stops pinging before the controller goes.
            (Container.Resolve<IWCFStartStopService>() as IDisposable)?.Dispose();
            // The controller stops only after its client has been disposed, and its host is then
            // aborted rather than closed.
            Controller.Stop();
            controllerHost.Abort();
            // Clear on a new instance empties the shared subscriptions, so handlers from this
            // export do not fire in later tests.
            new EventAggregator().Clear();
            Directory.Delete(folder, true);
        }
    }

    /// <summary>O1-O5 and W12 (001's OpcExportEventClient), in this order, on one running OPC export.</summary>
    [TestCaseOrderer("NorsaVex.CVM.Tests.ByMethodName", "NorsaVex.CVM.Tests")]
    public class OpcExportTests : IClassFixture<OpcExport>
    {
        /// <summary>
        /// All tests share this single fixture instance and the running export inside it.
        /// </summary>
        private readonly OpcExport export;

        public OpcExportTests(OpcExport export)
        {
            this.export = export;
        }

        /// <summary>
        /// This flattens a tree in pre-order: the node itself, then each child's subtree in turn.
        /// </summary>
        private static IEnumerable<OPCExportBaseNode> Tree(OPCExportBaseNode node) => new[] { node }.Concat(node.Children.SelectMany(Tree));

        [Fact]
        public void O1_InitExportsThePlantTreeFromItsDatabaseWithItsLastValuesAndActiveAlarms()
        {
            Assert.True(OpcExport.Until(() => export.Namespaces().Any(root => root.Caption == "OpcPlant [Main]")));
            // First() is the earliest namespace file by name, taken here as the OpcPlant tree.
            var tree = Tree(export.Namespaces().First()).ToList();
            // Ids are compared after sorting, so the shape of the tree does not matter, only that
            // nodes 1 to 7 are all there.
            Assert.Equal(new uint[] { 1, 2, 3, 4, 5, 6, 7 }, tree.Select(node => node.Id).OrderBy(id => id));
            var overall = (OPCExportMeasurementNode)tree.Single(node => node.Id == 5);
            Assert.Equal(new object[] { "[00] Overall", "mm/s", 4.5, 7.1, 20.0 }, new object[] { overall.Caption, overall.MeasurementUnit, overall.AlertHigh, overall.DangerHigh, overall.UpperScale });
            // The export also keeps each plant's tree in a file named after the plant in its own
            // directory.
            Assert.True(OpcExport.Until(() => File.Exists(Path.Combine(GlobalConstants.PathToOpcExportServiceDirectory, "OpcPlant.xml"))));

            // This waits for the 3.3 saved in the fixture. The remaining checks then read one
            // snapshot of all data files.
            Assert.True(OpcExport.Until(() => export.Data().SelectMany(data => data.SampleValues).Any(value => value.Id == 5 && value.Value == 3.3)));
            var data = export.Data();
            Assert.Contains(data.SelectMany(item => item.SampleValues), value => value.Id == 6 && value.Value == 1.2 && value.Quality == OPCQuality.GOOD);
            // Value 3 of node 3 is named "Running" through the machine state file written by the
            // fixture.
            Assert.Contains(data.SelectMany(item => item.MachineStateValues), value => value.Id == 3 && value.Value == 3 && value.MachineState == "Running");
            // Node 5 starts with its alert-high flag set and danger-high clear. O2 later adds a
            // DangerHigh alarm to this.
            Assert.Contains(data.SelectMany(item => item.AlarmNodes), alarm => alarm.Id == 5 && alarm.AlertHigh.State && !alarm.DangerHigh.State);

            // A stored scale reads the same under a culture with a decimal comma.
            CmmPlant.Execute(OpcExport.Plant, "UPDATE generic_parameter SET value = '0.5' WHERE name = 'LowerScale'");
            var culture = Thread.CurrentThread.CurrentCulture;
            // Resetting the culture in finally keeps de-DE from leaking into later tests on the
            // same thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // This reads straight from the database, bypassing the OPC server, so only parsing
                // under the culture is tested.
                var root = export.Container.Resolve<IOPCExportTreeReader>().ReadFromDatabase(OpcExport.Plant);
                Assert.Equal(0.5, ((OPCExportMeasurementNode)Tree(root).Single(node => node.Id == 5)).LowerScale);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void O2_EventsThroughTheServiceReachTheOpcServerAsDynamicData()
        {
            // -9999 is the tests' CustomInvalidValue (App.config): it is dropped as invalid.
            OpcExport.Send(service => service.ImportScalarValues(OpcExport.Plant, new List<ScalarEntity> { OpcExport.Scalar(6, -9999, DateTime.UtcNow), OpcExport.Scalar(5, 4.2, DateTime.UtcNow) }));
            Assert.True(OpcExport.Until(() => export.Data().SelectMany(data => data.SampleValues).Any(value => value.Id == 5 && value.Value == 4.2)));
            // No data message at all may carry -9999, not only the newest one.
            Assert.DoesNotContain(export.Data().SelectMany(data => data.SampleValues), value => value.Value == -9999);

            var ids = export.SaveAlarms(OpcExport.Alarm(5, AlarmCodeType.DangerHigh, AlarmKind.Red));
            OpcExport.Send(service => service.ChangedAlarms(OpcExport.Plant, ids));
            // The alert-high flag from O1 stays set, and the new DangerHigh alarm adds the
            // danger-high flag.
            Assert.True(OpcExport.Until(() => export.Data().SelectMany(data => data.AlarmNodes).Any(alarm => alarm.Id == 5 && alarm.AlertHigh.State && alarm.DangerHigh.State)));
        }

        [Fact]
        public void O2_DataForANewStructureWhileTheHostIsUnreachableStaysBuffered()
        {
            // Nothing listens on 8621 while this runs, because O3, which starts a server there,
            // comes later by name.
            var client = new OpcExportServiceCommunicator(export.Container);
            client.Connect("127.0.0.1", 8621);
            try
            {
                client.SendData(1, new OPCSampleValue { Id = 5, Value = 1 });
                // A send for a second structure id must return within 10 s instead of blocking
                // behind the first, undelivered one.
                Assert.True(Task.Run(() => client.SendData(2, new OPCSampleValue { Id = 5, Value = 2 })).Wait(10000));
            }
            finally
            {
                client.Close();
            }
        }

        [Fact]
        public void O2_W12_TheEventClientAsksTheLicenceServiceAndForwardsNothingWithoutALicence()
        {
            Assert.IsType<OpcExportEventClient>(export.Container.Resolve<IOPCExportEventService>());
            // This is the line the CVM services process writes when the licence check for this
            // service is refused. Count reports how many such lines it has written.
            var check = $"Licence: check {GlobalConstants.OPCExportServiceName} Yes refused";
            // The baseline makes only a check triggered by the publish below count.
            var checks = export.StandIn.Count(check);
            export.Container.Resolve<IEventAggregator>().Publish(new AddedScalarEntitiesArg(OpcExport.Plant, new MeasurementId[] { OpcExport.Scalar(5, 9.9, DateTime.UtcNow) }));
            Assert.True(OpcExport.Until(() => export.StandIn.Count(check) > checks));
            // The sleep gives a wrongly forwarded 9.9 time to reach the server before its absence
            // is checked.
            Thread.Sleep(2000);
            Assert.DoesNotContain(export.Data().SelectMany(data => data.SampleValues), value => value.Value == 9.9);
        }

        [Fact]
        public void O2_RulesAlarmCodesSetAlertDangerAndSystemFlagsAndSystemAlarmsMakeValuesBad()
        {
            // Three alarms go on node 6 at once: alert-low, danger-low, and an Overload of kind
            // Blue.
            var ids = export.SaveAlarms(OpcExport.Alarm(6, AlarmCodeType.AlertLow, AlarmKind.Yellow), OpcExport.Alarm(6, AlarmCodeType.DangerLow, AlarmKind.Red),
                OpcExport.Alarm(6, AlarmCodeType.Overload, AlarmKind.Blue));
            OpcExport.Send(service => service.ChangedAlarms(OpcExport.Plant, ids));
            // Waiting for the BAD quality shows the system alarm has been applied.
            Assert.True(OpcExport.Until(() => export.Data().SelectMany(data => data.SampleValues).Any(value => value.Id == 6 && value.Quality == OPCQuality.BAD)));
            var data = export.Data();
            // Last() takes the newest node 6 entry by file name. It must show only the two low
            // flags.
            var alarm = data.SelectMany(item => item.AlarmNodes).Last(node => node.Id == 6);
            Assert.Equal(new[] { false, true, false, true }, new[] { alarm.AlertHigh.State, alarm.AlertLow.State, alarm.DangerHigh.State, alarm.DangerLow.State });
            var system = data.SelectMany(item => item.SystemAlarmNodes).Last(node => node.Id == 6);
            // Overload shows up as SensorFailureDetected. The other two system flags stay clear.
            Assert.Equal(new[] { true, false, false }, new[] { system.SensorFailureDetected.State, system.DataConnectionLost.State, system.CVMSystemAlarm.State });
        }

        [Fact]
        public void O3_ServerConfigAddsAndRemovesPlantsAndMachineStateNamesApply()
        {
            export.SaveServerConfig(OpcExport.Plant, OpcExport.Plant2);
            // Adding Plant2 sends its root with children.
            Assert.True(OpcExport.Until(() => export.Namespaces().Any(root => root.Caption == "OpcPlant2 [Main]" && root.Children.Any())));
            export.SaveServerConfig(OpcExport.Plant);
            // Removing Plant2 sends its root again, now empty.
            Assert.True(OpcExport.Until(() => export.Namespaces().Any(root => root.Caption == "OpcPlant2 [Main]" && !root.Children.Any())));

            File.WriteAllText(GlobalConstants.PathToMachineStateNamesConfiguration, "3: \"Pump running\", \"Run\"\n");
            // The pause gives the export time to pick up the rewritten names before the value is
            // sent.
            Thread.Sleep(2000);
            OpcExport.Send(service => service.ImportScalarValues(OpcExport.Plant, new List<ScalarEntity> { OpcExport.Scalar(3, 3, DateTime.UtcNow) }));
            Assert.True(OpcExport.Until(() => export.Data().SelectMany(data => data.MachineStateValues).Any(value => value.Id == 3 && value.MachineState == "Pump running")));

            // A changed port of a host moves the export there, and back.
            var moved = export.StartServer("moved", 8621);
            // This counts the namespaces seen so far on the 8620 server, so the move back can be
            // detected.
            var sent = export.Namespaces().Count;
            export.Port = "8621";
            export.SaveServerConfig(OpcExport.Plant);
            Assert.True(OpcExport.Until(() => export.Namespaces(moved).Any(root => root.Caption == "OpcPlant [Main]")));
            export.Port = "8620";
            export.SaveServerConfig(OpcExport.Plant);
            // A namespace resent to 8620 after the move back raises the count above the baseline.
            Assert.True(OpcExport.Until(() => export.Namespaces().Count > sent));
            moved.Stop();
        }

        [Fact]
        public void O3_TheWorkLoopOfAPlantWithoutATreeEndsOnDispose()
        {
            var model = new OPCPlantModel(export.Container);
            // NoTree is not one of the plants created by the fixture.
            model.Initialize("NoTree");
            Assert.True(OpcExport.Until(() => !model.WorkIsAvailable));
            // the first pass (connecting the OPC host, finding no tree) ends well within this
            Thread.Sleep(1000);
            model.Dispose();
            // WorkTask is private, so it is read by reflection. It must end within 5 s of Dispose.
            Assert.True(((Task)typeof(OPCPlantModel).GetField("WorkTask", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(model)).Wait(5000));
        }

        [Fact]
        public void O4_TheOpcServersRequestForAllValuesResendsThem()
        {
            export.Server.Stop();
            // The new server saves into a fresh "restarted" folder, so everything read from now on
            // was resent.
            export.Server = export.StartServer("restarted");
            Assert.True(OpcExport.Until(() => export.Namespaces().Any(root => root.Caption == "OpcPlant [Main]")));
            // Values for all three ids 3, 5 and 6 must come back, taken from both sample and
            // machine state values.
            Assert.True(OpcExport.Until(() => new uint[] { 3, 5, 6 }.All(id => export.Data().Any(data => data.SampleValues.Concat(data.MachineStateValues).Any(value => value.Id == id)))));
        }

        [Fact]
        public void O5_StopClosesTheServiceAndDisposesItsClients()
        {
            // The concrete type is needed to read CommunicationOpen.
            var admin = (AdminServer)export.Container.Resolve<IAdminServer>();
            Assert.True(admin.CommunicationOpen);
            // The controller stops its services before the program itself is stopped.
            export.Controller.Stop();
            Assert.True(OpcExport.Until(() => export.Controller.AllServiecesStopped));
            export.Program.Stop();
            Assert.False(admin.CommunicationOpen);
            Assert.False(((CompressionServiceClient)export.Container.Resolve<ICompressionService>()).CommunicationOpen);
            var factory = new ChannelFactory<IOPCExportEventService>(new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:8603/OPCExportEventService");
            // After Stop, any call on the event service endpoint must fail.
            Assert.ThrowsAny<Exception>(() => factory.CreateChannel().PingPong());
        }
    }
}
