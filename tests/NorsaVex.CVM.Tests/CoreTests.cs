using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using NorsaVex.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core;
using NorsaVex.CVM.Common.Core.Enumerations;
using NorsaVex.CVM.Common.Core.Events;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Timeout;
using NorsaVex.CVM.Common.Core.Tools;
using Unity;
using Xunit;

namespace NorsaVex.CVM.Tests
{
    /// <summary>Found by ModuleInitializer beside Core, as this assembly's name matches *NorsaVex.CVM.*.</summary>
    public class TestModule : IModule
    {
        public void Initialize(IUnityContainer unityBox)
        {
            unityBox.RegisterInstance("TestModule", "initialized");
        }
    }

    public class K4Arg : BaseArg
    {
        public K4Arg(string databaseName) : base(databaseName) { }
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
            new ModuleInitializer(container).LoadModules();
            Assert.Equal("initialized", container.Resolve<string>("TestModule"));
            Assert.True(container.IsRegistered<ITimeoutProvider>()); // CoreModule
            new EventAggregator().Clear(); // the clients loaded here must not take later tests' events
        }

        [Fact]
        public void ConfigurationProviderLoadsSavesAndTheWatcherReportsChanges()
        {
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
                watcher.ConfigurationFileChanged += c => { seen = c; changed.Set(); };
                provider.SaveConfiguration(new List<string> { "a", "b" });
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
            timeouts.StartTimeout(50, fired.Set);
            Assert.True(fired.Wait(2000));

            var restarted = new ManualResetEventSlim();
            var id = timeouts.StartTimeout(400, restarted.Set);
            Thread.Sleep(200);
            var sinceRestart = Stopwatch.StartNew();
            timeouts.RestartTimeout(id);
            Assert.True(restarted.Wait(2000));
            Assert.True(sinceRestart.ElapsedMilliseconds >= 350);

            var stopped = new ManualResetEventSlim();
            timeouts.StopTimeout(timeouts.StartTimeout(100, stopped.Set));
            Assert.False(stopped.Wait(300));
        }

        [Fact]
        public void EventAggregatorPublishesToSubscribersUntilTheyUnsubscribe()
        {
            var events = new EventAggregator();
            var subscriber = new object();
            var got = new List<string>();
            Assert.True(events.Subscribe<K4Arg>(subscriber, a => got.Add(a.DatabaseName)));
            events.Publish(new K4Arg("first"));
            events.Publish(new BaseArg("other type"));
            Assert.True(events.UnSubscribe<K4Arg>(subscriber));
            events.Publish(new K4Arg("after"));
            Assert.Equal(new[] { "first" }, got);
        }

        [Fact]
        public void DecisionTableRunsMatchingRulesElseTheFirstExclusiveOne()
        {
            bool a = true, b = false;
            var table = new DecisionTable();
            var ca = table.NewCondition(() => a);
            var cb = table.NewCondition(() => b);
            table.AddRule("a and b", () => { }, ca.True, cb.True);
            table.AddRule("a not b", () => { }, ca.True, cb.False);
            table.AddRule("otherwise", () => { }, true);
            table.AddRule("second exclusive", () => { }, true);
            Assert.Equal(new[] { "a not b" }, table.Execute());
            b = true;
            Assert.Equal(new[] { "a and b" }, table.Execute());
            a = false;
            Assert.Equal(new[] { "otherwise" }, table.Execute());
        }

        [Fact]
        public void DecisionTableRefusesThe32ndCondition()
        {
            var table = new DecisionTable();
            for (int i = 0; i < 31; i++) table.NewCondition(() => true);
            Assert.Throws<ArgumentOutOfRangeException>(() => table.NewCondition(() => true));
        }

        [Fact]
        public void PerformanceCountersStayQuietWithoutTheirCategory()
        {
            Assert.False(PerformanceCounters.PerformanceCountersDeclared());
            var counters = new PerformanceCounters();
            counters.InitializeAllPerformanceCounters();
            counters.IncrementCounter(TypeOfCounter.ScalarsPerSecond, 5);
        }

        [Fact]
        public void ExtensionsRoundTripPartitionAndParseIsoTimes()
        {
            var list = new List<string> { "x", "y" };
            Assert.Equal(list, list.ToBytes().ToObj<List<string>>());

            Assert.Equal(new[] { "0,1,2", "3,4,5", "6" }, Enumerable.Range(0, 7).Partition(3).Select(p => string.Join(",", p)));
            Assert.Empty(new int[0].Partition(3));

            var time = new DateTime(2019, 3, 4, 5, 6, 7, DateTimeKind.Utc).AddTicks(1234567);
            Assert.Equal(time, Extensions.IsoStringToDateTime(time.ToIsoDateTimeString()));
            Assert.Equal(DateTime.MinValue, Extensions.IsoStringToDateTime("no time"));
        }
    }
}
