using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Linq;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using NorsaVex.CVM.Common.BackgroundClients;
using WCFStartStopServiceClient = NorsaVex.CVM.Common.BackgroundClients.WCFServiceController.WCFStartStopServiceClient;
using NorsaVex.CVM.Common.Core.BaseClasses;
using NorsaVex.CVM.Common.Core.Configuration;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Tools;
using NorsaVex.CVM.Program.Application;
using NorsaVex.CVM.TestService;
using Unity;
using Xunit;

namespace NorsaVex.CVM.Tests
{
    /// <summary>A CVM service module hosting Echo on net.tcp://127.0.0.1:port/Echo; notes each command it gets.</summary>
    public class EchoModule : BaseCommunicationService
    {
        /// <summary>
        /// Shared by every EchoModule in the process, and cleared at the start of each test that
        /// reads it.
        /// </summary>
        public static readonly List<string> Journal = new List<string>();
        private readonly int port;

        /// <summary>For ModuleInitializer, which builds every module beside Core.</summary>
        public EchoModule() : this("Echo", 8603)
        {
        }

        public EchoModule(string id, int port) : base(id)
        {
            this.port = port;
        }

        protected override void CreateHost()
        {
            Host = new ServiceHost(typeof(Echo));
            Host.AddServiceEndpoint(typeof(IEcho), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/Echo");
        }

        public override void Init() { Note("Init"); base.Init(); }
        public override void Start() { Note("Start"); base.Start(); }
        public override void Stop() { Note("Stop"); base.Stop(); }

        private void Note(string command)
        {
            // Commands can arrive on service threads while the test reads, so both sides lock the
            // journal itself.
            lock (Journal) Journal.Add(ServiceId + " " + command);
        }
    }

    /// <summary>Hands each event logged in this process to an action, holding no lock of its own while it runs.</summary>
    public class ActionAppender : IAppender
    {
        private readonly Action<LoggingEvent> action;

        public ActionAppender(Action<LoggingEvent> action)
        {
            this.action = action;
        }

        public string Name { get; set; }

        /// <summary>
        /// Runs on whichever thread logs, so the action must guard any state it shares with the
        /// test.
        /// </summary>
        public void DoAppend(LoggingEvent loggingEvent) => action(loggingEvent);

        public void Close()
        {
        }
    }

    /// <summary>
    /// The supervisor (003): its controller host in this process, and the program itself under mono-service with
    /// the test service (tests/NorsaVex.CVM.TestService) installed in the SCM stand-in.
    /// </summary>
    public class SupervisorTests
    {
        private static readonly string CvmXml = Path.Combine(GlobalConstants.ProgramDataCVM, "cvm.xml");
        private static readonly string ServiceLock = Path.Combine(Path.GetTempPath(), "NorsaVex.TestService.lock");

        [Fact]
        public void ControllerHostStartsRegisteredServicesLevelByLevelAndStopsThemInReverse()
        {
            var controller = new WcfServiceControllerHost();
            // The services are passed with Level2 first, so the expected order in the journal
            // comes from the levels and not from the order of registration.
            var host = HostController(controller, Service("Level2", 2), Service("Level1", 1));
            var clients = new[] { new WCFServiceControllerClient("Level1"), new WCFServiceControllerClient("Level2") };
            var modules = new[] { new EchoModule("Level1", 8603), new EchoModule("Level2", 8601) };
            var services = new[] { Register(clients[0], modules[0]), Register(clients[1], modules[1]) };
            try
            {
                EchoModule.Journal.Clear();
                controller.Start();
                Assert.True(Until(() => controller.GetServiceState("Level2") == WCFServiceState.Started));
                Assert.True(Echoes(8601));
                controller.Stop();
                Assert.True(Until(() => controller.GetServiceState("Level1") == WCFServiceState.Stopped));
                lock (EchoModule.Journal)
                {
                    // Distinct keeps the first occurrence of each entry, so a command that is
                    // noted again later does not change the compared order.
                    Assert.Equal(new[] { "Level1 Init", "Level1 Start", "Level2 Init", "Level2 Start", "Level2 Stop", "Level1 Stop" }, EchoModule.Journal.Distinct());
                }
            }
            finally
            {
                foreach (var service in services) service.Dispose();
                foreach (var client in clients) client.Dispose();
                // A stopped module would report its stop again, and that call could reach the next test's controller.
                foreach (var module in modules.Where(module => module.CurrentState != WCFServiceState.Stopped)) module.Stop();
                // The result is ignored, so a module that never stops only delays cleanup by up to
                // a minute.
                Until(() => modules.All(module => module.CurrentState == WCFServiceState.Stopped));
                host.Abort();
            }
        }

        [Fact]
        public void ControllerHostRestartsForAnUncontrolledClientGoneSilentButNotWhileItStops()
        {
            var controller = new WcfServiceControllerHost();
            var host = HostController(controller, Service("Level1", 1));
            var client = new WCFServiceControllerClient("Level1");
            var module = new EchoModule("Level1", 8603);
            var service = Register(client, module);
            // Registers and reports, then never pings: dropped after half the check interval.
            var silent = new WCFStartStopServiceClient(new InstanceContext(new WCFServiceControllerClient("Silent")));
            var status = new List<string>();
            var appender = Log(logged => { lock (status) status.Add(logged.RenderedMessage); });
            try
            {
                EchoModule.Journal.Clear();
                controller.Start();
                Assert.True(Until(() => controller.GetServiceState("Level1") == WCFServiceState.Started));
                // S3: a client that is no controlled service goes silent: it is dropped and the levels are restarted.
                silent.RegisterClient("Silent");
                // A Start that follows a Stop proves Level1 was restarted and not merely left
                // running.
                Assert.True(Until(() => { lock (EchoModule.Journal) return EchoModule.Journal.SkipWhile(command => command != "Level1 Stop").Contains("Level1 Start")
                    && controller.GetServiceState("Level1") == WCFServiceState.Started; }));

                // Gone silent while the host stops, it is dropped, and the system stays stopped.
                silent.RegisterClient("Silent");
                silent.SetState("Silent", WCFServiceState.Started);
                lock (status) status.Clear();
                controller.Stop();
                // The status list is filled from logging threads, so every read and clear takes
                // its lock.
                Assert.True(Until(() => { lock (status) return status.Contains("------CVM v10 System Stopped-----"); }));
                lock (status) Assert.DoesNotContain("------- Restart CVM v10 System -----------", status);
            }
            finally
            {
                ((Hierarchy)LogManager.GetRepository()).Root.RemoveAppender(appender);
                // Abort, not Close, so a faulted channel cannot throw during cleanup.
                silent.Abort();
                service.Dispose();
                client.Dispose();
                if (module.CurrentState != WCFServiceState.Stopped) module.Stop();
                Until(() => module.CurrentState == WCFServiceState.Stopped);
                host.Abort();
            }
        }

        [Fact]
        public void ControllerClientPingsAnIdRegisteredWhileItsHeartbeatWalksTheIds()
        {
            var host = HostController(new WcfServiceControllerHost(), Service("W11", 1));
            var client = new WCFServiceControllerClient("W11");
            var registered = 0;
            var pinged = new ManualResetEventSlim();
            var appender = Log(logged =>
            {
                // The heartbeat logs each ping inside its walk over the ids: one more id registers there.
                if (logged.RenderedMessage.StartsWith("Ping: <W11a>") && Interlocked.Exchange(ref registered, 1) == 0) client.RegisterClient("W11b");
                if (logged.RenderedMessage.StartsWith("Ping: <W11b>")) pinged.Set();
            });
            try
            {
                client.RegisterClient("W11a");
                Assert.True(pinged.Wait(20000));
            }
            finally
            {
                ((Hierarchy)LogManager.GetRepository()).Root.RemoveAppender(appender);
                client.Dispose();
                host.Abort();
            }
        }

        [Fact]
        public void SupervisorUnderMonoServiceDrivesAnswersWatchesAndStopsTheConfiguredService()
        {
            var bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var supervisorLock = Path.Combine(folder, "supervisor.lock");
            Directory.CreateDirectory(folder);
            // This takes the program's build output for the same configuration and target folder
            // as this test assembly, five levels up from its bin.
            foreach (var file in Directory.GetFiles(Path.Combine(bin.FullName, "../../../../../NorsaVex.CVM.Program.Application/bin", bin.Parent.Name, bin.Name)))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            var config = Path.Combine(folder, "NorsaVex.CVM.Program.Application.exe.config");
            var xml = XDocument.Load(config);
            var settings = xml.Root.Element("appSettings");
            // Each Single throws if its key is missing or appears more than once in the copied
            // config.
            settings.Elements().Single(item => (string)item.Attribute("key") == "ServiceCheckInterval").SetAttributeValue("value", "6000");
            settings.Elements().Single(item => (string)item.Attribute("key") == "RedirectOutput").SetAttributeValue("value", "true");
            settings.Add(new XElement("add", new XAttribute("key", "NorsaVex.TestService"), new XAttribute("value", Path.Combine(bin.FullName, "TestService", "NorsaVex.CVM.TestService.exe"))));
            settings.Elements().Single(item => (string)item.Attribute("key") == "log.configfile").SetAttributeValue("value", Path.Combine(folder, "Supervisor.log4net.config"));
            xml.Save(config);
            // 003's log4net file, writing into this folder
            var log = Path.Combine(folder, "Supervisor.log");
            var logConfig = XDocument.Load(Path.Combine(bin.FullName, "../../../../../NorsaVex.CVM.Program.Application/Supervisor.log4net.config"));
            logConfig.Descendants("file").Single().SetAttributeValue("value", log);
            logConfig.Save(Path.Combine(folder, "Supervisor.log4net.config"));
            // TestService is Automatic with order 1. NotInstalled is Manual with order 2 and has
            // no executable, so it is never started.
            File.WriteAllBytes(Path.Combine(folder, "WinServices.xml"), new List<WinService> { Service("NorsaVex.TestService", 1), Service("NorsaVex.NotInstalled", 2, ServiceStartMode.Manual) }.ToBytes());
            Directory.CreateDirectory(Path.Combine(GlobalConstants.ProgramDataCVM, "Log"));
            // cvm.xml lives in the shared ProgramData folder and is overwritten so that every run
            // begins with the target state Stopped.
            File.WriteAllBytes(CvmXml, new CvmConfig { CvmTargetStateIsStarted = false }.ToBytes());
            // The -l file receives the supervisor's process id, which the kill calls read. The -d
            // option sets its working directory.
            var start = $"-l:{supervisorLock} -d:{folder} {folder}/NorsaVex.CVM.Program.Application.exe";
            Run("mono-service", start);
            try
            {
                // The supervisor answers on 8601, so its client calls wait until that port accepts
                // connections.
                Assert.True(Until(() => Listens(8601)));
                using (var supervisor = new SuperVisorClient())
                {
                    // S1 and S2: the target state Stopped starts nothing; StartCvmServices stores Started, starts the
                    // service through the SCM stand-in, and the controller drives it to Started.
                    Assert.False(supervisor.CvmServicesStarted());
                    Assert.False(File.Exists(ServiceLock));
                    Assert.True(supervisor.StartCvmServices());
                    Assert.True(supervisor.CvmServicesStarted());
                    Assert.True(File.ReadAllBytes(CvmXml).ToObj<CvmConfig>().CvmTargetStateIsStarted);
                    Assert.True(Until(() => Echoes(8603)));
                    Assert.Equal(new[] { "NorsaVex.TestService Running Automatic 1", "NorsaVex.NotInstalled Stopped Manual 2" },
                        supervisor.GetServiceStates().OrderBy(state => state.StartOrder).Select(state => $"{state.ServiceName} {state.State} {state.StartMode} {state.StartOrder}"));
                    supervisor.ChangeStartOrder("NorsaVex.NotInstalled", 3);
                    supervisor.ChangeStartMode("NorsaVex.NotInstalled", WinServiceStartMode.Disabled);
                    var changed = File.ReadAllBytes(Path.Combine(folder, "WinServices.xml")).ToObj<List<WinService>>()[1];
                    // The text format is name|start mode|start order.
                    Assert.Equal("NorsaVex.NotInstalled|Disabled|3", changed.ToString());
                    // A WinServices.xml that cannot be read (being written) is left as it is.
                    File.WriteAllText(Path.Combine(folder, "WinServices.xml"), "");
                    supervisor.ChangeStartOrder("NorsaVex.NotInstalled", 4);
                    supervisor.ChangeStartMode("NorsaVex.NotInstalled", WinServiceStartMode.Manual);
                    Assert.Equal("", File.ReadAllText(Path.Combine(folder, "WinServices.xml")));
                    // Restores the file with the changed entry so later reads of WinServices.xml
                    // succeed.
                    File.WriteAllBytes(Path.Combine(folder, "WinServices.xml"), new List<WinService> { Service("NorsaVex.TestService", 1), changed }.ToBytes());

                    // S3: with the check off, a killed service is only dropped; with it on, started again and driven to Started.
                    Assert.True(supervisor.ServiceCheckActive());
                    supervisor.SetServiceCheck(false);
                    Assert.False(supervisor.ServiceCheckActive());
                    var killed = File.ReadAllText(ServiceLock);
                    Run("kill", "-KILL " + killed);
                    Assert.True(Until(() => File.ReadAllText(log).Contains("Client <NorsaVex.TestService> is no longer available.")));
                    supervisor.SetServiceCheck(true);
                    Assert.True(supervisor.ServiceCheckActive());
                    Assert.True(Until(() => Echoes(8603) && File.ReadAllText(ServiceLock) != killed));
                }

                // S4: TERM stops the service, then the supervisor, and keeps the target state for the next start.
                Run("kill", "-TERM " + File.ReadAllText(supervisorLock));
                Assert.True(Until(() => !File.Exists(supervisorLock) && !File.Exists(ServiceLock)));
                Assert.True(File.ReadAllBytes(CvmXml).ToObj<CvmConfig>().CvmTargetStateIsStarted);

                // S1 from cvm.xml (its output goes on in Supervisor.txt), then StopCvmServices stores Stopped and stops the service.
                Run("mono-service", start);
                Assert.True(Until(() => Echoes(8603)));
                Assert.DoesNotContain("Unexpected Excepetion received during start", File.ReadAllText(log));
                using (var supervisor = new SuperVisorClient())
                {
                    Assert.True(supervisor.StopCvmServices());
                    Assert.False(supervisor.CvmServicesStarted());
                }
                Assert.False(File.ReadAllBytes(CvmXml).ToObj<CvmConfig>().CvmTargetStateIsStarted);
                Assert.False(File.Exists(ServiceLock));
                Run("kill", "-TERM " + File.ReadAllText(supervisorLock));
                Assert.True(Until(() => !File.Exists(supervisorLock)));
            }
            finally
            {
                // Kills any process still named by a lock file so a failed run leaves no
                // supervisor or service running.
                foreach (var lockFile in new[] { supervisorLock, ServiceLock }.Where(File.Exists))
                {
                    Run("kill", "-KILL " + File.ReadAllText(lockFile));
                    File.Delete(lockFile);
                }
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WinServiceManagerStartsAutomaticServicesInStartOrderStopsThemInReverseAndSkipsOnesNotInstalled()
        {
            // NotInstalled has the lowest order, so it would come first if it were not skipped.
            // TestA (1) must start before TestB (2) although it is listed after it.
            var services = new List<WinService> { Service("NorsaVex.TestB", 2), Service("NorsaVex.NotInstalled", 0), Service("NorsaVex.TestA", 1) };
            var manager = new WinServiceManager();
            var console = Console.Out;
            var written = new StringWriter();
            // Manager output is captured here and restored in finally, even when an assertion
            // fails.
            Console.SetOut(written);
            try
            {
                Assert.True(manager.StartServices(services));
                Assert.True(manager.VerifyServiceState(services[0], ServiceControllerStatus.Running) && manager.VerifyServiceState(services[2], ServiceControllerStatus.Running));
                Assert.True(manager.StopServices(services));
            }
            finally
            {
                Console.SetOut(console);
                // A TERM within a service's first moments ends it without removing its lock file.
                File.Delete(Path.Combine(Path.GetTempPath(), "NorsaVex.TestA.lock"));
                File.Delete(Path.Combine(Path.GetTempPath(), "NorsaVex.TestB.lock"));
            }
            // The manager writes a change once it has seen the service in the new state.
            const string changed = "Successfully changed Service ";
            // Expected order: start by ascending StartOrder, then stop in reverse. NotInstalled
            // writes no change line.
            Assert.Equal(new[] { "NorsaVex.TestA to state Running", "NorsaVex.TestB to state Running", "NorsaVex.TestB to state Stopped", "NorsaVex.TestA to state Stopped" },
                written.ToString().Split('\n').Where(line => line.StartsWith(changed)).Select(line => line.Substring(changed.Length).Trim()));
        }

        /// <summary>
        /// Hosts 003's controller on its address for the given services, as the supervisor does. The controller keeps
        /// its services in static fields, one controller per process: those of an earlier one here are cleared first.
        /// </summary>
        public static ServiceHost HostController(WcfServiceControllerHost controller, params WinService[] services)
        {
            foreach (var name in new[] { "RegisteredServices", "servicesToControl", "orderedList" })
            {
                // Each name must match a private static field of WcfServiceControllerHost; after a
                // rename GetField returns null and GetValue throws a NullReferenceException.
                var value = typeof(WcfServiceControllerHost).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                (value as IList)?.Clear();
                (value as IDictionary)?.Clear();
            }
            controller.AddControlledServices(services);
            var host = new ServiceHost(controller);
            // A ServiceHost built around an existing instance needs InstanceContextMode.Single, or
            // WCF refuses to open it.
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
            // Clients of the controller reach it on port 8602, so only one such host can be open
            // at a time.
            host.AddServiceEndpoint(typeof(IWCFStartStopService), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:8602/WcfServiceController");
            host.Open();
            return host;
        }

        public static WinService Service(string name, int order, ServiceStartMode mode = ServiceStartMode.Automatic)
        {
            return new WinService { ServiceName = name, DisplayName = name, ServiceStartType = mode, StartOrder = order };
        }

        /// <summary>
        /// Gives the per-service controller its client through a Unity container, adds the module,
        /// and starts it.
        /// </summary>
        private static WcfServiceController Register(IWCFStartStopService client, EchoModule module)
        {
            var unity = new UnityContainer();
            unity.RegisterInstance(client);
            var controller = new WcfServiceController(unity, module.ServiceId);
            controller.AddServices(module);
            controller.Run();
            return controller;
        }

        /// <summary>
        /// Any failure to call, whatever exception it throws, counts as the port not echoing. The
        /// factory is aborted instead of closed, which never waits on the remote side.
        /// </summary>
        private static bool Echoes(int port)
        {
            var factory = new ChannelFactory<IEcho>(new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/Echo");
            try
            {
                return factory.CreateChannel().Echo("ping") == "ping";
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                factory.Abort();
            }
        }

        private static bool Listens(int port)
        {
            try
            {
                // Only a refused or failed connection counts as not listening; any other exception
                // propagates.
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static ActionAppender Log(Action<LoggingEvent> action)
        {
            var appender = new ActionAppender(action);
            ((Hierarchy)LogManager.GetRepository()).Configured = true;
            ((Hierarchy)LogManager.GetRepository()).Root.AddAppender(appender);
            return appender;
        }

        /// <summary>
        /// Polls every 200 ms for at most one minute, about 300 checks. It returns false on
        /// timeout, and exceptions thrown by the condition propagate.
        /// </summary>
        private static bool Until(Func<bool> condition)
        {
            for (var watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromMinutes(1); Thread.Sleep(200))
            {
                if (condition())
                    return true;
            }
            return false;
        }

        private static void Run(string command, string arguments)
        {
            // Blocks until the command exits; its exit code is not checked.
            Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false }).WaitForExit();
        }
    }
}
