/*
 * Unit tests of Core's building blocks: module discovery, the XML configuration provider and its
 * file watcher, timeouts, the event aggregator, the decision table, the WCF service controller's
 * command handling, the log appender's retry, performance counters and extension methods. The
 * helper types at the top give these tests something to drive. Coordinator plays the coordinator's
 * side of IWCFStartStopService, FailingModule and UninitializableEcho fail on demand, and
 * FlakyLogService fails its first import. Some tests set process-wide state, such as the
 * ServiceLocator provider or log4net's root appenders, and rely on the assembly running its tests
 * one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using CommonServiceLocator;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using NorsaVex.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core;
using NorsaVex.CVM.Common.Core.BaseClasses;
using NorsaVex.CVM.Common.Core.Configuration;
using NorsaVex.CVM.Common.Core.Enumerations;
using NorsaVex.CVM.Common.Core.Events;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Log;
using NorsaVex.CVM.Common.Core.Timeout;
using NorsaVex.CVM.Common.Core.Tools;
using NorsaVex.CVM.TestService;
using Unity;
using Xunit;

namespace NorsaVex.CVM.Tests
{
    /// <summary>Found by ModuleInitializer beside Core, as this assembly's name matches *NorsaVex.CVM.*.</summary>
    public class TestModule : IModule
    {
        public void Initialize(IUnityContainer container)
        {
            // ModuleInitializerRunsEveryModuleBesideCore checks this named string registration to
            // know that the module ran.
            container.RegisterInstance("TestModule", "initialized");
        }
    }

    public class K4Arg : BaseArg
    {
        /// <summary>
        /// An event type of its own, so the aggregator test's subscriptions are not reached by
        /// BaseArg or any other argument type.
        /// </summary>
        public K4Arg(string databaseName) : base(databaseName) { }
    }

    /// <summary>The coordinator's side of IWCFStartStopService in this process: sends commands, notes the states reported.</summary>
    public class Coordinator : IWCFStartStopService
    {
        /// <summary>
        /// Holds the states the controller reports through SetState until Answers takes them.
        /// </summary>
        private readonly BlockingCollection<WCFServiceState> states = new BlockingCollection<WCFServiceState>();
        public event StateChangeCommand OnCommand;

        /// <summary>Sends the command and waits for the controller to report the state.</summary>
        public bool Answers(WCFStateCommand command, WCFServiceState state)
        {
            // Drains states left from an earlier command, so a stale report cannot answer this
            // one.
            while (states.TryTake(out _)) { }
            OnCommand(this, command);
            // The 20 s deadline covers the whole wait, not each state: each TryTake waits only for
            // the time left, and reports other than the wanted state are skipped.
            for (var watch = Stopwatch.StartNew(); states.TryTake(out var reported, TimeSpan.FromSeconds(20) - watch.Elapsed);)
                if (reported == state) return true;
            return false;
        }

        /// <summary>
        /// Only SetState matters here; the other members do nothing or give a fixed answer.
        /// </summary>
        public void SetState(string id, WCFServiceState serviceState) => states.Add(serviceState);
        public void RegisterClient(string id) { }
        public void UnRegisterClient(string id) { }
        public void Ping(string id, WCFServiceState serviceState) { }
        public WCFServiceState GetServiceState(string id) => WCFServiceState.Stopped;
    }

    /// <summary>A service module hosting Echo on 127.0.0.1:8604 that fails its Init or Start when told to.</summary>
    public class FailingModule : BaseCommunicationService
    {
        /// <summary>
        /// These public flags are read at each Init and Start, so a test can flip them between
        /// commands on the same module.
        /// </summary>
        public bool FailInit, FailStart;
        private readonly Type serviceType;

        /// <summary>For ModuleInitializer, which builds every module beside Core.</summary>
        public FailingModule() : this(typeof(Echo))
        {
        }

        /// <summary>
        /// The caller chooses the service type, so the same module can host an Echo that fails to
        /// initialize.
        /// </summary>
        public FailingModule(Type serviceType) : base("Failing")
        {
            this.serviceType = serviceType;
        }

        protected override void CreateHost()
        {
            Host = new ServiceHost(serviceType);
            // The fixed port 8604 lets a test hold the port with a TcpListener so that opening the
            // host fails.
            Host.AddServiceEndpoint(typeof(IEcho), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:8604/Echo");
        }

        /// <summary>
        /// The flag is checked before the base call, so the base method is not reached when the
        /// module is told to fail.
        /// </summary>
        public override void Init() { if (FailInit) throw new InvalidOperationException("Init"); base.Init(); }
        public override void Start() { if (FailStart) throw new InvalidOperationException("Start"); base.Start(); }
    }

    /// <summary>An Echo whose initialization fails.</summary>
    public class UninitializableEcho : Echo, IInitializable
    {
        public event EventHandler OnInitialized { add { } remove { } }
        /// <summary>
        /// Throws on every call; the controller test expects a module hosting it to answer Initiate
        /// with Stopped.
        /// </summary>
        public void Initialize() => throw new InvalidOperationException("Initialize");
    }

    /// <summary>A log service in this process whose first import fails; notes the messages it gets afterwards.</summary>
    public class FlakyLogService : ILogService
    {
        public readonly ConcurrentQueue<LoggingEventData> Received = new ConcurrentQueue<LoggingEventData>();
        /// <summary>
        /// Set by the first call, whose exception stands for a faulted channel; every later call
        /// queues its messages.
        /// </summary>
        private bool failed;

        public void ImportLogEntries(LoggingEventData[] logData)
        {
            if (!failed)
            {
                failed = true;
                throw new InvalidOperationException("The channel is faulted.");
            }
            foreach (var data in logData) Received.Enqueue(data);
        }

        public LoggingEvent[] ExportLogEntries(DateTime Start, DateTime Stop) => null;
        public void RegisterSource() { }
        public void DeRegisterSource() { }
        public void RegisterSink() { }
        public void DeRegisterSink() { }
    }

    public class CoreTests
    {
        [Fact]
        public void ModuleInitializerRunsEveryModuleBesideCore()
        {
            // xunit.runner.json turns shadow copying off, so this assembly sits beside Core
            var container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator()); // as the programs do before loading modules
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));
            // The two assertions below show that both this assembly's TestModule and CoreModule
            // ran.
            new ModuleInitializer(container).LoadModules();
            Assert.Equal("initialized", container.Resolve<string>("TestModule"));
            Assert.True(container.IsRegistered<ITimeoutProvider>()); // CoreModule
            new EventAggregator().Clear(); // the clients loaded here must not take later tests' events
        }

        [Fact]
        public void ConfigurationProviderLoadsSavesAndTheWatcherReportsChanges()
        {
            // A fresh folder under the temp path, so no earlier file is loaded; the folder is
            // deleted with its contents at the end.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var path = Path.Combine(folder, "config.xml");
            var container = new UnityContainer();
            container.RegisterInstance<IFile>(new NorsaVex.Common.Core.Tools.File());
            container.RegisterType<IFileWatcher, FileWatcher>();
            var provider = new ConfigurationProvider<List<string>>(container, path);
            container.RegisterInstance<IConfigurationProvider<List<string>>>(provider);
            var watcher = new ConfigurationFileWatcher<List<string>>(container, path);
            try
            {
                Assert.Empty(provider.LoadConfiguration()); // no file: defaults
                List<string> seen = null;
                var changed = new ManualResetEventSlim();
                // The watcher hands over the newly loaded list, which the test checks against what
                // was saved.
                watcher.ConfigurationFileChanged += c => { seen = c; changed.Set(); };
                provider.SaveConfiguration(new List<string> { "a", "b" });
                // The watcher fires on its own, so the test waits up to 5 s.
                Assert.True(changed.Wait(5000));
                Assert.Equal(new[] { "a", "b" }, seen);
                Assert.Equal(new[] { "a", "b" }, provider.LoadConfiguration());
                System.IO.File.WriteAllText(path, "not xml");
                Assert.Empty(provider.LoadConfiguration()); // unreadable: defaults
            }
            finally
            {
                watcher.Dispose();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TimeoutProviderFiresRestartsAndStops()
        {
            var timeouts = new TimeoutProvider();
            var fired = new ManualResetEventSlim();
            // Fires once after about 50 ms; the 2 s wait only allows for a slow machine.
            timeouts.StartTimeout(50, fired.Set);
            Assert.True(fired.Wait(2000));

            var restarted = new ManualResetEventSlim();
            // The restart comes 200 ms into a 400 ms timeout. Counted from its start, the timeout
            // would fire about 200 ms after the restart; the assertion wants at least 350 ms,
            // allowing 50 ms of timer slack below the full 400.
            var id = timeouts.StartTimeout(400, restarted.Set);
            Thread.Sleep(200);
            var sinceRestart = Stopwatch.StartNew();
            timeouts.RestartTimeout(id);
            Assert.True(restarted.Wait(2000));
            Assert.True(sinceRestart.ElapsedMilliseconds >= 350);

            var stopped = new ManualResetEventSlim();
            // A 100 ms timeout stopped at once must not fire within 300 ms.
            timeouts.StopTimeout(timeouts.StartTimeout(100, stopped.Set));
            Assert.False(stopped.Wait(300));
        }

        [Fact]
        public void EventAggregatorPublishesToSubscribersUntilTheyUnsubscribe()
        {
            var events = new EventAggregator();
            var subscriber = new object();
            var once = new object();
            var got = new List<string>();
            // The "once" subscriber unsubscribes itself inside its handler, so the publish must
            // cope with the subscriber list changing while it runs.
            Assert.True(events.Subscribe<K4Arg>(once, a => { got.Add("once " + a.DatabaseName); events.UnSubscribe<K4Arg>(once); }));
            Assert.True(events.Subscribe<K4Arg>(subscriber, a => got.Add(a.DatabaseName)));
            events.Publish(new K4Arg("first")); // one subscriber leaves while the publish runs
            // A BaseArg is not a K4Arg, so neither handler sees it.
            events.Publish(new BaseArg("other type"));
            Assert.True(events.UnSubscribe<K4Arg>(subscriber));
            events.Publish(new K4Arg("after"));
            // The list is sorted because the order of the two handlers is not part of the check.
            // "after" is absent because both subscribers have left.
            Assert.Equal(new[] { "first", "once first" }, got.OrderBy(text => text));
        }

        [Fact]
        public void DecisionTableRunsMatchingRulesElseTheFirstExclusiveOne()
        {
            bool a = true, b = false;
            // AddRule without a bool, or with false, makes a plain rule; with true the rule is
            // exclusive.
            var table = new DecisionTable();
            var ca = table.NewCondition(() => a);
            var cb = table.NewCondition(() => b);
            table.AddRule("a and b", () => { }, ca.True, cb.True);
            table.AddRule("a not b", () => { }, ca.True, cb.False);
            table.AddRule("a", () => { }, false, ca.True);
            table.AddRule("neither", () => { }, true, ca.False, cb.False);
            table.AddRule("otherwise", () => { }, true);
            table.AddRule("second exclusive", () => { }, true);
            // With a true and b false, the plain rules "a not b" and "a" match, so no exclusive
            // rule runs.
            Assert.Equal(new[] { "a not b", "a" }, table.Execute());
            b = true;
            // With a and b both true, "a and b" takes the place of "a not b".
            Assert.Equal(new[] { "a and b", "a" }, table.Execute());
            a = false;
            // With a false and b true, no plain rule matches and "neither" needs b false.
            // "otherwise", which has no conditions, runs as the first matching exclusive rule, and
            // "second exclusive" does not.
            Assert.Equal(new[] { "otherwise" }, table.Execute());
            b = false;
            // With both false, "neither" is the first exclusive rule that matches, ahead of
            // "otherwise".
            Assert.Equal(new[] { "neither" }, table.Execute());
        }

        [Fact]
        public void WcfServiceControllerEndsACommandThatAServiceFailsOrThatHasNoServiceAndTakesTheNext()
        {
            // A controller with no services still answers each command with its target state.
            var none = Driven();
            Assert.True(none.Answers(WCFStateCommand.Initiate, WCFServiceState.ReadyToStart));
            Assert.True(none.Answers(WCFStateCommand.Start, WCFServiceState.Started));
            Assert.True(none.Answers(WCFStateCommand.Stop, WCFServiceState.Stopped));

            var module = new FailingModule(typeof(Echo)) { FailInit = true };
            var coordinator = Driven(module);
            try
            {
                // A failing Init answers Initiate with Stopped. The next Initiate on the same
                // controller succeeds, so a failed command does not block the ones after it.
                Assert.True(coordinator.Answers(WCFStateCommand.Initiate, WCFServiceState.Stopped));
                module.FailInit = false;
                Assert.True(coordinator.Answers(WCFStateCommand.Initiate, WCFServiceState.ReadyToStart));
                module.FailStart = true;
                Assert.True(coordinator.Answers(WCFStateCommand.Start, WCFServiceState.Stopped));
                module.FailStart = false;
                Assert.True(coordinator.Answers(WCFStateCommand.Initiate, WCFServiceState.ReadyToStart));
                // Holding port 8604 makes the host fail to open on Start.
                var taken = new TcpListener(IPAddress.Loopback, 8604);
                taken.Start();
                try
                {
                    Assert.True(coordinator.Answers(WCFStateCommand.Start, WCFServiceState.Stopped)); // the host cannot open
                }
                finally
                {
                    taken.Stop();
                }
                Assert.True(coordinator.Answers(WCFStateCommand.Initiate, WCFServiceState.ReadyToStart));
                Assert.True(coordinator.Answers(WCFStateCommand.Start, WCFServiceState.Started));
                Assert.True(coordinator.Answers(WCFStateCommand.Stop, WCFServiceState.Stopped));

                // A module whose Echo fails Initialize is expected to answer Initiate with
                // Stopped, like a failing Init.
                Assert.True(Driven(new FailingModule(typeof(UninitializableEcho))).Answers(WCFStateCommand.Initiate, WCFServiceState.Stopped));
            }
            finally
            {
                // Closes the module's host even when an assertion failed midway, so port 8604 is
                // free for later tests.
                module.Stop();
            }
        }

        private static Coordinator Driven(params ICommunicationService[] services)
        {
            var coordinator = new Coordinator();
            var unity = new UnityContainer();
            // The controller reaches this coordinator through the IWCFStartStopService registered
            // here; each call builds its own container and coordinator.
            unity.RegisterInstance<IWCFStartStopService>(coordinator);
            var controller = new WcfServiceController(unity, "K6");
            controller.AddServices(services);
            controller.Run();
            return coordinator;
        }

        [Fact]
        public void LogServiceAppenderSendsAgainAfterAFailureWithoutLoggingTheFailureIntoItself()
        {
            var service = new FlakyLogService();
            var container = new UnityContainer();
            container.RegisterInstance<ILogService>(service);
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));
            // Configured = true lets log4net pass events to the root's appenders without a
            // configuration file.
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            hierarchy.Configured = true;
            var appender = new LogServiceAppender();
            hierarchy.Root.AddAppender(appender);
            try
            {
                // The first import throws, yet this message must still arrive on a later attempt.
                LogManager.GetLogger("K7").Warn("sent after a failure");
                Assert.True(SpinWait.SpinUntil(() => service.Received.Any(data => data.LoggerName == "K7"), 5000));
                // The extra half second gives any logged failure time to arrive before the check.
                Thread.Sleep(500);
                // Exactly this one message is expected, with nothing from the appender's own
                // logger, so the failure was not logged back through the appender.
                Assert.Equal(new[] { "sent after a failure" }, service.Received
                    .Where(data => data.LoggerName == "K7" || data.LoggerName == typeof(LogServiceAppender).FullName).Select(data => data.Message));
            }
            finally
            {
                // Removed so that later tests' logging does not reach this appender.
                hierarchy.Root.RemoveAppender(appender);
            }
        }

        [Fact]
        public void DecisionTableRefusesThe32ndCondition()
        {
            var table = new DecisionTable();
            // 31 conditions are accepted; the 32nd throws.
            for (int i = 0; i < 31; i++) table.NewCondition(() => true);
            Assert.Throws<ArgumentOutOfRangeException>(() => table.NewCondition(() => true));
        }

        [Fact]
        public void PerformanceCountersStayQuietWithoutTheirCategory()
        {
            // The category is not declared on the test machine. Initializing and incrementing must
            // then do nothing and not throw.
            Assert.False(PerformanceCounters.PerformanceCountersDeclared());
            var counters = new PerformanceCounters();
            counters.InitializeAllPerformanceCounters();
            counters.IncrementCounter(TypeOfCounter.ScalarsPerSecond, 5);
        }

        [Fact]
        public void ExtensionsRoundTripPartitionAndParseIsoTimes()
        {
            var list = new List<string> { "x", "y" };
            // A round trip through bytes gives an equal list.
            Assert.Equal(list, list.ToBytes().ToObj<List<string>>());

            // Partition(3) of 0..6 gives two full chunks and a remainder of one; an empty source
            // gives no chunks.
            Assert.Equal(new[] { "0,1,2", "3,4,5", "6" }, Enumerable.Range(0, 7).Partition(3).Select(p => string.Join(",", p)));
            Assert.Empty(new int[0].Partition(3));

            // AddTicks(1234567) adds 0.1234567 s, so the round trip checks that the ISO string
            // keeps all seven fractional digits.
            var time = new DateTime(2019, 3, 4, 5, 6, 7, DateTimeKind.Utc).AddTicks(1234567);
            Assert.Equal(time, Extensions.IsoStringToDateTime(time.ToIsoDateTimeString()));
            // An unparsable string yields DateTime.MinValue rather than an exception.
            Assert.Equal(DateTime.MinValue, Extensions.IsoStringToDateTime("no time"));
        }
    }
}
