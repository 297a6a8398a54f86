/*
 * Integration tests of the CMM business logic against a real PostgreSQL plant database. CmmPlant
 * is built once for the whole CmmTests class. It recreates and seeds the database, starts the CVM
 * services process, loads every module into one Unity container, registers the plant with admin
 * and starts its compression. Each test then resolves ICmmBl, ICmmInstanceLogic or
 * IImportClientValidator from that container and checks both the error codes returned and the rows
 * left behind. The fixture and its database are shared, so rows pile up across tests, and each
 * test counts or filters by node keys and values that no other test writes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using NorsaVex.CVM.Common.Core;
using NorsaVex.CVM.Common.Core.Enumerations;
using NorsaVex.CVM.Common.Core.Events;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Tools;
using NorsaVex.CVM.Common.Domain;
using NorsaVex.CVM.Common.Domain.Arguments;
using NorsaVex.CVM.Common.Domain.Cmm;
using NorsaVex.CVM.Common.Domain.Common;
using NorsaVex.CVM.Common.Domain.Compression;
using NorsaVex.CVM.Common.Domain.Import;
using NorsaVex.CVM.Common.Domain.LogView;
using NorsaVex.CVM.Services.Backend.Cmm.ICmmServiceBl;
using NorsaVex.CVM.Services.Background.Shared.Interfaces;
using Npgsql;
using Unity;
using Xunit;

namespace NorsaVex.CVM.Tests
{
    /// <summary>
    /// A CVM process as the CMM logic sees it: the plant database cmmtests made anew by 011's plantdb.sh, the CVM
    /// services stand-in as its own process (admin gets the plant, compression starts it), and every module beside
    /// Core loaded by ModuleInitializer into the bootstrap's container.
    /// </summary>
    public sealed class CmmPlant : IDisposable
    {
        /// <summary>
        /// The plant's name is also its database name, since Execute connects with Database= set to
        /// this name.
        /// </summary>
        public const string Name = "cmmtests";
        private readonly CvmServicesProcess standIn;

        /// <summary>
        /// The order matters. The database must exist and be seeded before the modules load, and
        /// the CVM services process must run before AddPlant, which waits for its callback.
        /// </summary>
        public CmmPlant()
        {
            // Mono's thread pool grows slowly; the clients' blocking calls would starve it.
            ThreadPool.SetMinThreads(100, 100);
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            // The path goes five folders up from the test output folder and into the data access
            // layer project; the script gets the plant name as its only argument.
            var plantDb = Path.Combine(folder, "../../../../../NorsaVex.CVM.Common.DataAccessLayer/plantdb.sh");
            // WaitForExit keeps the seed inserts from running before the script has made the
            // database.
            using (var process = Process.Start("bash", "\"" + plantDb + "\" " + Name)) process.WaitForExit();
            // node keys 1-6 (node ids 101-106): scalars, a unit of setup version 3, a tree node, a node not in the
            // tree, stale scalars, arrays
            Execute("INSERT INTO node_key (node_id) SELECT generate_series(101, 106);" +
                    "INSERT INTO cmm (node_key_id, version) VALUES (2, 3);" +
                    "INSERT INTO tree_node (db_node_key, node_type, name) VALUES (3, 'Channel', 'c')");

            standIn = new CvmServicesProcess();

            Container = new UnityContainer();
            // The container registers itself, so modules that resolve IUnityContainer get this
            // same one.
            Container.RegisterInstance(Container);
            Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            // This is set before LoadModules, so modules that look services up through
            // ServiceLocator while loading find this container.
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(Container));
            new ModuleInitializer(Container).LoadModules();
            // Both steps assert with a 10 s limit, so a fixture that cannot reach the CVM services
            // process fails here rather than in every test.
            AddPlant(Name);
            StartCompression();
        }

        public IUnityContainer Container { get; }

        /// <summary>The admin client learns of the new plant through the stand-in's callback.</summary>
        public void AddPlant(string plant)
        {
            var admin = Container.Resolve<IAdminServer>();
            admin.CreateEntry(plant);
            // GetConnectionString returns an empty string until the plant is known, so the spin
            // waits up to 10 s for the callback.
            Assert.True(SpinWait.SpinUntil(() => admin.GetConnectionString(plant) != "", 10000));
        }

        public void StartCompression()
        {
            var compression = Container.Resolve<ICompressionService>();
            compression.Start(Name);
            // Only Started counts. C1RefusesScalarsWhileCompressionIsNotStarted calls this again
            // in its finally, so later tests find compression running.
            Assert.True(SpinWait.SpinUntil(() => compression.GetCompressionStatusOfPlant(Name) == CompressionStatus.Started, 10000));
        }

        public object Execute(string sql) => Execute(Name, sql);

        /// <summary>Runs the SQL on the plant's database and returns the first column of its first row.</summary>
        public static object Execute(string plant, string sql)
        {
            // Enlist=false: a client that failed to open left an ambient transaction on this thread (Mono)
            using (var db = new NpgsqlConnection("Host=127.0.0.1;Port=54329;Username=postgres;Enlist=false;Database=" + plant))
            {
                db.Open();
                // ExecuteScalar gives null when the query returns no rows.
                return new NpgsqlCommand(sql, db).ExecuteScalar();
            }
        }

        /// <summary>
        /// PostgreSQL returns count(*) as bigint, hence the cast to long. The rows argument is a
        /// table name, optionally followed by a WHERE clause, and is appended as is.
        /// </summary>
        public long Count(string rows) => (long)Execute("SELECT count(*) FROM " + rows);

        public void Dispose()
        {
            try
            {
                // Under Mono, disposing can throw the SocketException caught below.
                Container.Dispose();
            }
            catch (System.Net.Sockets.SocketException)
            {
                // Under Mono a 001 client whose service never answered (here the OPC export's, not running) connects
                // again when disposed.
            }
            finally
            {
                // This is cleared as CoreTests does, so the clients loaded here do not take events
                // published by later tests.
                new EventAggregator().Clear();
                // The process is ended in finally, so it does not outlive the tests even when
                // disposing the container throws something else.
                standIn.Dispose();
            }
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit build one CmmPlant for all tests of this class and dispose it
    /// after the last one.
    /// </summary>
    public class CmmTests : IClassFixture<CmmPlant>
    {
        /// <summary>
        /// This is the base time of all measurements. Scalar(id, m) stamps minute m after it and
        /// also uses m as the value, so value 21 is the scalar stamped at minute 21.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 1, 1);
        private readonly CmmPlant plant;

        public CmmTests(CmmPlant plant)
        {
            this.plant = plant;
        }

        private T Resolve<T>() => plant.Container.Resolve<T>();

        /// <summary>
        /// Node id n maps to node key id n - 100 in the seeded database; for example, Key(101) is
        /// the row counted as node_key_id = 1.
        /// </summary>
        private static NodeKey Key(int nodeId) => new NodeKey { Database = CmmPlant.Name, NodeId = nodeId };

        /// <summary>
        /// The default requester is node 102, the one given a cmm row with setup version 3, so
        /// Unit() passes the setup check; Unit("101") names a node without one.
        /// </summary>
        private static Identity Unit(string requesterId = "102", int setupVersion = 3) =>
            new Identity { DatabaseName = CmmPlant.Name, RequesterId = requesterId, SetupVersion = setupVersion };

        private static ScalarEntity Scalar(int nodeId, int minute) =>
            new ScalarEntity { NodeKey = Key(nodeId), TimeStamp = T0.AddMinutes(minute), Value = minute };

        /// <summary>
        /// Comparing only the error codes keeps the assertions free of message text.
        /// </summary>
        private static ErrorCodeType[] Codes(IEnumerable<ReturnInfo> infos) => infos.Select(info => info.ErrorCodeType).ToArray();

        [Fact]
        public void C1SavesScalarsMachineStatesAndBinaries()
        {
            var bl = Resolve<ICmmBl>();
            // Each save of a valid batch reports a single AllOk, whatever the number of entities,
            // as the two scalars here show.
            Assert.Equal(new[] { ErrorCodeType.AllOk }, Codes(bl.SaveScalars(Unit(), new[] { Scalar(101, 1), Scalar(101, 2) })));
            Assert.Equal(new[] { ErrorCodeType.AllOk }, Codes(bl.SaveMachineStates(Unit(), new[] { new MachineStateEntity { NodeKey = Key(101), TimeStamp = T0 } })));
            Assert.Equal(new[] { ErrorCodeType.AllOk }, Codes(bl.SaveBinaries(Unit(), new[] { new BinaryEntity { NodeKey = Key(101), TimeStamp = T0 } })));
            // All three kinds go to node key 1. C1RefusesScalars uses the same key and tells its
            // own rows apart by value >= 10.
            Assert.Equal(2, plant.Count("scalar_measurement WHERE node_key_id = 1"));
            Assert.Equal(1, plant.Count("machine_state_measurement WHERE node_key_id = 1"));
            Assert.Equal(1, plant.Count("binary_measurement WHERE node_key_id = 1"));
        }

        [Fact]
        public void C1RefusesScalarsWhileCompressionIsNotStarted()
        {
            var compression = Resolve<ICompressionService>();
            // Stopping is not immediate, so the test waits until the status leaves Started before
            // saving.
            compression.Stop(CmmPlant.Name);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => compression.GetCompressionStatusOfPlant(CmmPlant.Name) != CompressionStatus.Started, 10000));
                var infos = Resolve<ICmmBl>().SaveScalars(Unit(), new[] { Scalar(101, 10), Scalar(101, 11) });
                // One InternalError is expected per refused scalar, and none may be stored.
                Assert.Equal(new[] { ErrorCodeType.InternalError, ErrorCodeType.InternalError }, Codes(infos));
                Assert.Equal(0, plant.Count("scalar_measurement WHERE node_key_id = 1 AND value >= 10"));
            }
            finally
            {
                plant.StartCompression();
            }
        }

        [Fact]
        public void C1DropsStaleAndDuplicatedScalarsAndReportsUnknownNodeKeys()
        {
            var compression = Resolve<ICompressionService>();
            // A last measurement at minute 20 for node key 5 makes minute 19 stale for the save
            // below.
            compression.AddMeasurements(CmmPlant.Name, new MeasurementId[] { new ScalarEntity { NodeKeyId = 5, TimeStamp = T0.AddMinutes(20) } });
            Assert.True(SpinWait.SpinUntil(() => compression.GetLastMeasurementValue(CmmPlant.Name, new[] { 5 }).Any(), 10000));

            // Minute 19 is older than the last measurement, minute 21 comes twice, and node 999
            // has no key. The expected outcome is two codes and a single stored row: the scalar at
            // minute 21, with value 21.
            var infos = Resolve<ICmmBl>().SaveScalars(Unit(), new[] { Scalar(105, 19), Scalar(105, 21), Scalar(105, 21), Scalar(999, 21) });
            Assert.Equal(new[] { ErrorCodeType.KeyProblem, ErrorCodeType.WrongTimeStamp }, Codes(infos));
            Assert.Equal(21.0, plant.Execute("SELECT value FROM scalar_measurement WHERE node_key_id = 5"));
            Assert.Equal(1, plant.Count("scalar_measurement WHERE node_key_id = 5"));
        }

        [Fact]
        public void C2SavesArraysAndSegmentedMeasurementsAndPublishesThem()
        {
            var bl = Resolve<ICmmBl>();
            var published = new ConcurrentQueue<BaseArg>();
            var events = Resolve<IEventAggregator>();
            // The queue itself serves as the subscriber object for both event types.
            events.Subscribe<AddedSpectrumEntitiesArg>(published, arg => published.Enqueue(arg));
            events.Subscribe<AddedMeasurementEntitiesArg>(published, arg => published.Enqueue(arg));

            var dut = new DutEntity { NodeKey = Key(106), TimeStamp = T0 };
            var infos = bl.SaveArrays(Unit(), new[] { dut }, new[] { new SpectrumEntity { NodeKey = Key(106), TimeStamp = T0 } });
            Assert.Equal(new[] { ErrorCodeType.AllOk }, Codes(infos));
            infos = bl.SaveSegmentedMeasurements(Unit(), new[] { new SegEntity { NodeKey = Key(106), TimeStamp = T0 } });
            Assert.Equal(new[] { ErrorCodeType.AllOk }, Codes(infos));
            // The events arrive from the two saves without a fixed timing, so the test waits up to
            // 10 s for all three.
            Assert.True(SpinWait.SpinUntil(() => published.Count == 3, 10000));
            // Node 106 is node key 6, so the measurement event carries NodeKeyId 6.
            Assert.Equal(6, published.OfType<AddedMeasurementEntitiesArg>().First().Measurements.Single().NodeKeyId);

            // one unknown node key refuses the whole batch
            infos = bl.SaveArrays(Unit(), new[] { dut, new DutEntity { NodeKey = Key(999), TimeStamp = T0 } }, new SpectrumEntity[0]);
            // A single KeyProblem covers the whole batch, and the counts below stay at the one row
            // each from the first saves.
            Assert.Equal(new[] { ErrorCodeType.KeyProblem }, Codes(infos));
            infos = bl.SaveSegmentedMeasurements(Unit(), new[] { new SegEntity { NodeKey = Key(999), TimeStamp = T0 } });
            Assert.Equal(new[] { ErrorCodeType.KeyProblem }, Codes(infos));
            Assert.Equal(1, plant.Count("dut_measurement"));
            Assert.Equal(1, plant.Count("spectrum_measurement"));
            Assert.Equal(1, plant.Count("seg_measurement"));
        }

        [Fact]
        public void C3SavesAlarmsAndDeactivatesOrphanedOnes()
        {
            var bl = Resolve<ICmmBl>();
            var alarms = new[] { 103, 104, 999 }
                .Select(nodeId => new Alarm { NodeKey = Key(nodeId), AlarmCode = AlarmCodeType.AlertHigh, Active = true, TimeStamp = T0 }).ToList();
            List<int> changed;
            // Alarms go to nodes 103, 104 and 999. The unknown node 999 yields the KeyProblem, and
            // only two alarms count as changed.
            Assert.Equal(new[] { ErrorCodeType.KeyProblem, ErrorCodeType.AllOk, ErrorCodeType.AllOk }, Codes(bl.SaveAlarms(Unit(), alarms, out changed)));
            Assert.Equal(2, changed.Count);
            // An AlertHigh alarm is expected to be stored as alarm kind Yellow.
            Assert.Equal((int)AlarmKind.Yellow, plant.Execute("SELECT alarm_kind FROM alarm WHERE node_key_id = 3"));

            IEnumerable<int> deactivated;
            // Node key 4 was seeded as a node outside the tree, so its alarm is the orphan.
            // changed[1] is expected to be deactivated, and only node key 3's alarm stays active.
            Assert.Equal(new[] { ErrorCodeType.AllOk }, Codes(bl.DeactivateOprhanedAlarms(CmmPlant.Name, out deactivated)));
            Assert.Equal(new[] { changed[1] }, deactivated);
            Assert.Equal(1, plant.Count("alarm WHERE active"));
            Assert.Equal(3, plant.Execute("SELECT node_key_id FROM alarm WHERE active"));
        }

        [Fact]
        public void C4ValidatesTheSetupVersionAgainstItsCache()
        {
            var logic = Resolve<ICmmInstanceLogic>();
            bool valid;
            int version;
            Assert.Empty(logic.ValidateSetupVersion(Unit(), out valid, out version));
            Assert.True(valid);

            // Raising the stored version alone is not seen. The logic answers from its cache,
            // reporting SetupWrong and the cached version 3, until SetupChangedArg is published
            // for the plant.
            plant.Execute("UPDATE cmm SET version = 4");
            Assert.Equal(new[] { ErrorCodeType.SetupWrong }, Codes(logic.ValidateSetupVersion(Unit(setupVersion: 4), out valid, out version)));
            Assert.Equal(3, version);
            Resolve<IEventAggregator>().Publish(new SetupChangedArg(CmmPlant.Name));
            Assert.Empty(logic.ValidateSetupVersion(Unit(setupVersion: 4), out valid, out version));
            Assert.True(valid);

            // Node 101 has no cmm row, so the result is NoSuchCmm and the version out value is -1.
            Assert.Equal(new[] { ErrorCodeType.NoSuchCmm }, Codes(logic.ValidateSetupVersion(Unit("101"), out valid, out version)));
            Assert.Equal(-1, version);
        }

        [Fact]
        public void C5KeepsTheLastContact()
        {
            var logic = Resolve<ICmmInstanceLogic>();
            logic.SetLastContactCmm(Unit(), T0.AddHours(5));
            Assert.Equal(T0.AddHours(5), logic.GetLastContactCmm(Unit()));
            // A requester whose contact was never set reads as DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, logic.GetLastContactCmm(Unit("101")));
        }

        [Fact]
        public void C6ValidatesIdentityDatabaseAndTimeStamp()
        {
            var validator = Resolve<IImportClientValidator>();
            // Builds an identity with the time as an ISO string and returns only its error codes.
            Func<string, string, DateTime, ErrorCodeType[]> check = (database, requesterId, time) => Codes(validator.CheckIdentity(
                new Identity { DatabaseName = database, RequesterId = requesterId, TimeStampStr = time.ToIsoDateTimeString() }));
            Assert.Empty(check(CmmPlant.Name, "102", DateTime.UtcNow));
            Assert.Equal(new[] { ErrorCodeType.DbIllegalDb }, check("", "102", DateTime.UtcNow));
            Assert.Equal(new[] { ErrorCodeType.NoSuchCmm }, check(CmmPlant.Name, "", DateTime.UtcNow));
            // A time long in the past is refused as DbIllegalTimeStamp and one five days ahead as
            // FutureTimeStamp, while the current UTC time passes.
            Assert.Equal(new[] { ErrorCodeType.DbIllegalTimeStamp }, check(CmmPlant.Name, "102", new DateTime(1999, 12, 31)));
            Assert.Equal(new[] { ErrorCodeType.FutureTimeStamp }, check(CmmPlant.Name, "102", DateTime.UtcNow.AddDays(5)));

            DateTime parsed;
            Assert.Equal(new[] { ErrorCodeType.DbIllegalTimeStamp }, Codes(validator.ValidateTimeStamp("no time", out parsed)));
            // The parsed value equals T0, so the string is read with the same ticks it names.
            Assert.Empty(validator.ValidateTimeStamp("2024-01-01T00:00:00", out parsed));
            Assert.Equal(T0, parsed);

            Assert.Empty(validator.ValidateDatabase(CmmPlant.Name));
            Assert.Equal(new[] { ErrorCodeType.DbIllegalDb }, Codes(validator.ValidateDatabase("nosuchplant")));
            // a plant whose connection string Npgsql refuses
            plant.AddPlant("bad;Bogus=1");
            // The ";Bogus=1" part gives the plant a connection string that Npgsql refuses. That
            // failure is expected as Unknown, unlike the DbIllegalDb of a plant that does not
            // exist.
            Assert.Equal(new[] { ErrorCodeType.Unknown }, Codes(validator.ValidateDatabase("bad;Bogus=1")));
        }
    }
}
