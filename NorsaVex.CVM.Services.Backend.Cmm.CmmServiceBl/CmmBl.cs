namespace NorsaVex.CVM.Services.Backend.Cmm.CmmServiceBl
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;

    using NorsaVex.CVM.Common.Core;
    using NorsaVex.CVM.Common.Core.Enumerations;
    using NorsaVex.CVM.Common.Core.Exceptions;
    using NorsaVex.CVM.Common.Core.Interfaces;
    using NorsaVex.CVM.Common.Core.Log;
    using NorsaVex.CVM.Common.Core.Tools;
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector;
    using NorsaVex.CVM.Common.Domain;
    using NorsaVex.CVM.Common.Domain.Arguments;
    using NorsaVex.CVM.Common.Domain.Cmm;
    using NorsaVex.CVM.Common.Domain.Common;
    using NorsaVex.CVM.Common.Domain.Compression;
    using NorsaVex.CVM.Common.Domain.Extensions;
    using NorsaVex.CVM.Common.Domain.Import;
    using NorsaVex.CVM.Common.Domain.LogView;
    using NorsaVex.CVM.Services.Backend.Cmm.ICmmServiceBl;
    using NorsaVex.CVM.Services.Background.Shared.Interfaces;

    using log4net;
    using log4net.Core;
    using log4net.Util;

    using Unity;

    /// <summary>
    ///     The CMM Business Layer which provides the required methods for storing the send data of the CMM systems in the
    ///     database.
    /// </summary>
    public partial class CmmBl :
        ICmmBl
    {
        private static ILog log = LogManager.GetLogger(typeof(CmmBl));

        private readonly IUnityContainer container;

        private IDbConnectionFactory ConnectionFactory => this.container.Resolve<IDbConnectionFactory>();

        private IDutEntityConnector DutConnector => this.container.Resolve<IDutEntityConnector>();

        private ISpectrumEntityConnector SpectrumConnector => this.container.Resolve<ISpectrumEntityConnector>();

        private IPerformanceCounter PerformanceCounter => this.container.Resolve<IPerformanceCounter>();

        private ICompressionService CompressionService => this.container.Resolve<ICompressionService>();

        private IScalarDbConnector ScalarDbConnector => this.container.Resolve<IScalarDbConnector>();

        private IBinaryEntityConnector BinaryEntityConnector => this.container.Resolve<IBinaryEntityConnector>();

        private IMachineStateEntityConnector MachineStateEntityConnector
            => this.container.Resolve<IMachineStateEntityConnector>();

        private INodeKeyDbConnector NodeKeyDbConnector => this.container.Resolve<INodeKeyDbConnector>();

        private IEventAggregator EventAggregator => this.container.Resolve<IEventAggregator>();

        private IAlarmDbConnector AlarmConnector => this.container.Resolve<IAlarmDbConnector>();

        private ISegConnector SegConnector => this.container.Resolve<ISegConnector>();

        /// <summary>
        ///     Initializes a new instance of the <see cref="CmmBl" /> class.
        /// </summary>
        /// <param name="container">A reference to the used unity container.</param>
        public CmmBl(IUnityContainer container)
        {
            this.container = container;
        }

        /// <summary>
        ///     Save given list of scalar measurements.
        /// </summary>
        /// <param name="identity">The identity for creating data connection to the database of the according plant.</param>
        /// <param name="scalarEntityList">The list of scalar entries which should be saved into the database.</param>
        /// <returns>
        ///     List of return infos about the status of each scalar which was saved in the database. The order is the same
        ///     as the order of <paramref name="scalarEntityList" />. The first item in the return list is the first item of the
        ///     <paramref name="scalarEntityList" />.
        /// </returns>
        public IEnumerable<ReturnInfo> SaveScalars(Identity identity, IEnumerable<ScalarEntity> scalarEntityList)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("SaveScalars"))
            {
                // The save step is passed as a delegate so the shared routine can run compression
                // checks, node key resolution and filtering before writing.
                Func<IConnection, IEnumerable<ScalarEntity>, int> saveAction = (connection, scalars) =>
                    {
                        return this.ScalarDbConnector.SaveScalars(connection, scalars);
                    };
                return this.PrepareNodeKeyBaseItemsAndSaveToDatabase(identity.DatabaseName, scalarEntityList, saveAction);
            }
        }

        /// <summary>
        ///     Saves the <paramref name="alarmList" /> in the database.
        /// </summary>
        /// <param name="identity">Contains all information about the source of the sent message.</param>
        /// <param name="alarmList">The list with all alarms which should be stored in the database.</param>
        /// <param name="changedAlarmIdList">The list of all alarm ids where an insert or update should be done on the database.</param>
        /// <returns>
        ///     <see cref="ReturnInfo" /> objects containing the information about the status of each element in the <paramref name="alarmList" />.
        ///     The order of the returnInfo items is the same as the list of the alarms.
        /// </returns>
        public IEnumerable<ReturnInfo> SaveAlarms(Identity identity, List<Alarm> alarmList, out List<int> changedAlarmIdList)
        {
            return this.SaveAlarms(identity.DatabaseName, alarmList, out changedAlarmIdList);
        }

        /// <summary>
        ///     Saves the <paramref name="alarmList" /> in the database.
        /// </summary>
        /// <param name="databaseName">The name of the database, to save the alarms in.</param>
        /// <param name="alarmList">The list with all alarms which should be stored in the database.</param>
        /// <param name="changedAlarmIdList">The list of all alarm ids where an insert or update should be done on the database.</param>
        /// <returns>
        ///     <see cref="ReturnInfo" /> objects containing the information about the status of each element in the <paramref name="alarmList" />.
        ///     The order of the returnInfo items is the same as the list of the alarms.
        /// </returns>
        public IEnumerable<ReturnInfo> SaveAlarms(string databaseName, List<Alarm> alarmList, out List<int> changedAlarmIdList)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("SaveAlarms"))
            {
                Stopwatch performanceMeasure = Stopwatch.StartNew();
                List<ReturnInfo> returnInfos = new List<ReturnInfo>();

                using (IConnection connection = this.ConnectionFactory.Create(databaseName))
                {
                    this.ReadNodeKeysFromDatabaseForAlarms(alarmList, connection, returnInfos);
                    // Runs after node key resolution so only alarms that stay in the list get a
                    // kind. An AlarmKind that is already set is kept; only missing ones are
                    // derived from the AlarmCode.
                    foreach (Alarm alarm in alarmList.Where(item => !item.AlarmKind.HasValue))
                    {
                        alarm.AlarmKind = alarm.AlarmCode.ToAlarmKind();
                    }

                    // The alarm list passed here no longer holds alarms with unknown node keys, so
                    // the connector's results cover only the remaining alarms and follow any
                    // KeyProblem entry.
                    returnInfos.AddRange(this.AlarmConnector.SaveAlarms(connection, alarmList, out changedAlarmIdList));
                }

                log.Performance(string.Format(LogConstants.TimePerformanceText, performanceMeasure.ElapsedMilliseconds));
                return returnInfos;
            }
        }

        /// <summary>
        ///     Deactivates the orphaned alarms.
        /// </summary>
        /// <param name="databaseName">Name of the database which should be scanned, and the orphaned alarms should be deactivated.</param>
        /// <param name="changedIds">The changed ids.</param>
        /// <returns>
        ///     <see cref="ReturnInfo" /> objects containing the information about the status of each element in the database.
        /// </returns>
        public IEnumerable<ReturnInfo> DeactivateOprhanedAlarms(string databaseName, out IEnumerable<int> changedIds)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("DeactivateOprhanedAlarms"))
            {
                using (IConnection connection = this.ConnectionFactory.Create(databaseName))
                {
                    List<int> changedAlarmsIdList = new List<int>();
                    List<ReturnInfo> returnInfos = new List<ReturnInfo>();

                    List<Alarm> orphanedAlarmList = this.AlarmConnector.ScanForOrphanedAlarms(connection).ToList();
                    if (orphanedAlarmList.Any())
                    {
                        // Orphaned alarms are closed by marking them inactive with the current UTC
                        // time and saving them back through the normal alarm save path.
                        orphanedAlarmList.Each(
                            alarm =>
                                {
                                    alarm.Active = false;
                                    alarm.OkTime = DateTime.UtcNow;
                                });
                        // The node key lookup must run before the save so each alarm carries the
                        // database NodeKeyId; orphans whose node key no longer exists are dropped
                        // from the list here.
                        this.ReadNodeKeysFromDatabaseForAlarms(orphanedAlarmList, connection, returnInfos);
                        returnInfos.AddRange(this.AlarmConnector.SaveAlarms(connection, orphanedAlarmList, out changedAlarmsIdList));
                    }

                    // When no orphans are found, the out list stays empty and no ReturnInfo is
                    // produced, so an empty result means nothing was changed.
                    changedIds = changedAlarmsIdList;
                    return returnInfos;
                }
            }
        }

        /// <summary>
        ///     Validates and saves the given list of dut and spectrum measurements in the plant specific database.
        /// </summary>
        /// <param name="identity">The identity for creating data connection to the database of the according plant.</param>
        /// <param name="listOfDut">The list of dut measurements.</param>
        /// <param name="listOfSpectrum">The list of spectrum measurements.</param>
        /// <returns>
        ///     ReturnInfo list containing the information about the save operation:
        ///     <para>
        ///         On success the list holds a single success item.
        ///     </para>
        ///     Otherwise it holds the errors due to which the measurements were refused as a whole.
        /// </returns>
        public IEnumerable<ReturnInfo> SaveArrays(Identity identity, IEnumerable<DutEntity> listOfDut, IEnumerable<SpectrumEntity> listOfSpectrum)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("SaveArrays"))
            {
                Stopwatch performanceMeasure = Stopwatch.StartNew();
                if (identity == null)
                {
                    throw new ArgumentNullException(nameof(identity));
                }

                if (listOfDut == null)
                {
                    throw new ArgumentNullException(nameof(listOfDut));
                }

                if (listOfSpectrum == null)
                {
                    throw new ArgumentNullException(nameof(listOfSpectrum));
                }

                log.Debug("SaveArrays: Save the received arrays in the database.");
                List<ReturnInfo> returnInfos = new List<ReturnInfo>();

                try
                {
                    using (IConnection connection = this.ConnectionFactory.Create(identity.DatabaseName))
                    {
                        // A null connection means no database is mapped for this plant; this is
                        // reported as DbIllegalDb instead of an exception.
                        if (connection == null)
                        {
                            log.ErrorFormat(
                                "SaveArrays: Could not save arrays to plant <{0}>. No such plant exists.",
                                identity.DatabaseName);
                            returnInfos.Add(ErrorCodeType.DbIllegalDb.AsReturnInfo());
                            return returnInfos;
                        }

                        Stopwatch performance = Tools.StartStopWatch();
                        List<DutEntity> dutEntities = listOfDut.ToList();
                        List<SpectrumEntity> spectrumEntities = listOfSpectrum.ToList();

                        this.ReplaceNodeKeysForArrayMeasurements(dutEntities, spectrumEntities, connection, returnInfos);
                        log.Performance($"Read and replace of node keys needed {performance.ElapsedMilliseconds}ms");
                        // Any entry added during node key replacement means at least one key is
                        // unknown, and the whole batch is refused before anything is written.
                        if (returnInfos.Any())
                        {
                            return returnInfos;
                        }

                        performance.Stop();

                        performance = Tools.StartStopWatch();
                        this.DutConnector.SaveDutsInDatabase(connection, dutEntities);
                        this.SpectrumConnector.SaveSpectrumsInDatabase(connection, spectrumEntities);
                        this.PerformanceCounter.IncrementCounter(TypeOfCounter.DurationArrayDbImport, performance.ElapsedTicks);
                        log.Performance($"Save arrays in database needed {performance.ElapsedMilliseconds}ms");
                        performance.Stop();

                        // Events are published on a background task after the save so subscribers
                        // do not delay the response; exceptions inside the task are not caught by
                        // the surrounding catch.
                        Task.Factory.StartNew(
                            () =>
                                {
                                    this.EventAggregator.Publish(new AddedSpectrumEntitiesArg(identity.DatabaseName, spectrumEntities));
                                    // Only DUT entities that are MeasurementId instances are
                                    // passed on; others are filtered out by OfType.
                                    this.EventAggregator.Publish(new AddedMeasurementEntitiesArg(identity.DatabaseName, dutEntities.OfType<MeasurementId>().ToList()));
                                });

                        this.PerformanceCounter.IncrementCounter(TypeOfCounter.ArraysPerSecond, dutEntities.Count + spectrumEntities.Count);

                        returnInfos.Add(ErrorCodeType.AllOk.AsReturnInfo());
                    }
                }
                catch (Exception ex)
                {
                    log.Error("SaveArrays: Unexpected error during the save operation of the array values.", ex);
                    string fullMessageText = $"ExecuteMethod: An unexpected error occured. '{ex}'";
                    returnInfos.Add(ErrorCodeType.InternalError.AsReturnInfo(fullMessageText));
                }

                log.Performance(string.Format(LogConstants.TimePerformanceText, performanceMeasure.ElapsedMilliseconds));
                return returnInfos;
            }
        }

        /// <summary>
        /// Saves the given list of machine states in the plant specific database.
        /// </summary>
        /// <param name="identity">The identity for creating data connection to the database of the according plant.</param>
        /// <param name="machineEntityList">The list of machine state which should be saved into the database.</param>
        /// <returns>
        ///     List of return infos about the status of each machine state which was saved in the database.
        ///     The order is the same as the order of <paramref name="machineEntityList"/>.
        ///     The first item in the return list is the first item of the <paramref name="machineEntityList"/>.
        /// </returns>
        public IEnumerable<ReturnInfo> SaveMachineStates(Identity identity, IEnumerable<MachineStateEntity> machineEntityList)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("SaveMachineStates"))
            {
                if (identity == null)
                {
                    throw new ArgumentNullException(nameof(identity));
                }

                if (machineEntityList == null)
                {
                    throw new ArgumentNullException(nameof(machineEntityList));
                }

                // The arguments are checked before the delegate is built because the shared
                // routine reads the database name from identity and enumerates the list.
                Func<IConnection, IEnumerable<MachineStateEntity>, int> saveAction = (connection, machineStateEntities) =>
                    {
                        return this.MachineStateEntityConnector.SaveMachineStateInDatabase(connection, machineStateEntities);
                    };
                return this.PrepareNodeKeyBaseItemsAndSaveToDatabase(identity.DatabaseName, machineEntityList, saveAction);
            }
        }

        /// <summary>
        /// Saves the given list of binaries in the plant specific database.
        /// </summary>
        /// <param name="identity"> The identity for creating data connection to the database of the according plant. </param>
        /// <param name="binaryEntityList"> The list of binaries which should be saved into the database. </param>
        /// <returns>
        /// List of return infos about the status of each binary which was saved in the database.
        /// The order is the same as the order of
        /// <paramref name="binaryEntityList"/>.
        /// The first item in the return list is the first item of the
        /// <paramref name="binaryEntityList"/>.
        /// </returns>
        public IEnumerable<ReturnInfo> SaveBinaries(Identity identity, IEnumerable<BinaryEntity> binaryEntityList)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("SaveBinaries"))
            {
                if (identity == null)
                {
                    throw new ArgumentNullException(nameof(identity));
                }

                if (binaryEntityList == null)
                {
                    throw new ArgumentNullException(nameof(binaryEntityList));
                }

                Func<IConnection, IEnumerable<BinaryEntity>, int> saveAction = (connection, binaryEntities) =>
                    {
                        return this.BinaryEntityConnector.SaveBinariesInDatabase(connection, binaryEntities);
                    };
                return this.PrepareNodeKeyBaseItemsAndSaveToDatabase(identity.DatabaseName, binaryEntityList, saveAction);
            }
        }

        public IEnumerable<ReturnInfo> SaveSegmentedMeasurements(Identity identity, IEnumerable<SegEntity> listOfSegMeasurement)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("SaveSegmentedMeasurements"))
            {
                Stopwatch performanceMeasure = Stopwatch.StartNew();
                if (identity == null)
                {
                    throw new ArgumentNullException(nameof(identity));
                }

                if (listOfSegMeasurement == null)
                {
                    throw new ArgumentNullException(nameof(listOfSegMeasurement));
                }

                log.Debug("Save the received segmented measurements in the database.");
                List<ReturnInfo> returnInfos = new List<ReturnInfo>();

                try
                {
                    using (IConnection connection = this.ConnectionFactory.Create(identity.DatabaseName))
                    {
                        if (connection == null)
                        {
                            log.ErrorFormat(
                                "Could not save segmented measurements to plant <{0}>. No such plant exists.",
                                identity.DatabaseName);
                            returnInfos.Add(ErrorCodeType.DbIllegalDb.AsReturnInfo());
                            return returnInfos;
                        }

                        Stopwatch performance = Tools.StartStopWatch();
                        List<SegEntity> segEntities = listOfSegMeasurement.ToList();
                        this.ReplaceNodeKeysForSegmentedMeasurements(segEntities, connection, returnInfos);
                        log.Performance($"Read and replace of node keys needed {performance.ElapsedMilliseconds}ms");
                        // As with arrays, one unknown node key refuses the whole segmented batch
                        // before any write.
                        if (returnInfos.Any())
                        {
                            return returnInfos;
                        }

                        performance.Stop();

                        performance = Tools.StartStopWatch();
                        this.SegConnector.SaveSegsInDatabase(connection, segEntities);
                        this.PerformanceCounter.IncrementCounter(TypeOfCounter.DurationArrayDbImport, performance.ElapsedTicks);
                        log.Performance($"Save arrays in database needed {performance.ElapsedMilliseconds}ms");
                        performance.Stop();

                        Task.Factory.StartNew(
                            () =>
                                {
                                    // Only SegEntity items that are MeasurementId instances are
                                    // published, on a background task after the save.
                                    this.EventAggregator.Publish(new AddedMeasurementEntitiesArg(identity.DatabaseName, segEntities.OfType<MeasurementId>().ToList()));
                                });

                        this.PerformanceCounter.IncrementCounter(TypeOfCounter.ArraysPerSecond, segEntities.Count);

                        returnInfos.Add(ErrorCodeType.AllOk.AsReturnInfo());
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Unexpected error during the save operation of the segmented measurement values.", ex);
                    string fullMessageText = $"An unexpected error occured. '{ex}'";
                    returnInfos.Add(ErrorCodeType.InternalError.AsReturnInfo(fullMessageText));
                }

                log.Performance(string.Format(LogConstants.TimePerformanceText, performanceMeasure.ElapsedMilliseconds));
                return returnInfos;
            }
        }

        /// <summary>
        ///     Saves the given list of the given type in the plant specific database.
        /// </summary>
        /// <param name="database">The name of the database which should be used.</param>
        /// <param name="entityList">The list of entities which should be saved into the database.</param>
        /// <param name="saveAction">The action which should be done for the given type.</param>
        /// <returns>
        ///     List of return infos about the status of each nodeKeyEntity entities which was saved in the database.
        ///     If multiple operations are used all returnInfos are stored in the list. For example for scalars
        ///     first all node keys are read and then all scalars are created.
        ///     To recognize them the order and amount of non ErrorCodeType.AllOk types has to be verified.
        ///     If the list is empty no operation was done.
        /// </returns>
        private IEnumerable<ReturnInfo> PrepareNodeKeyBaseItemsAndSaveToDatabase<T>(
            string database,
            IEnumerable<T> entityList,
            Func<IConnection, IEnumerable<T>, int> saveAction) where T : NodeKeyBase
        {
            Stopwatch performanceMeasure = Tools.StartStopWatch();
            try
            {
                List<ReturnInfo> returnInfos = new List<ReturnInfo>();
                List<T> entities = entityList.ToList();

                // If the plant's compression service is not in the Started state, nothing is
                // written and one InternalError is returned per submitted item, e.g. 5 scalars
                // give 5 errors.
                if (!this.VerifyIfCompressionOfPlantIsRunning(database, entities.Count, returnInfos))
                {
                    return returnInfos;
                }

                using (IConnection connection = this.ConnectionFactory.Create(database))
                {
                    this.ReadNodeKeysFromDatabaseForAlarms(entities, connection, returnInfos);
                    // Order matters: node keys are resolved first so stale values can be compared
                    // per node key; duplicates are removed afterwards so only the first of several
                    // equal items in the request is saved.
                    this.RemoveMeasurementsWhichAreOlderAsTheLatestOne(database, entities, returnInfos);
                    ICollection<T> nodeKeyBaseItemList = RemoveDuplicatedScalarsFromList(entities);

                    int count = 0;
                    // If every item was filtered out, no save runs and the result list holds only
                    // the entries added while filtering, or is empty if there were none.
                    if (nodeKeyBaseItemList.Any())
                    {
                        Stopwatch saveWatch = Stopwatch.StartNew();
                        count = saveAction(connection, nodeKeyBaseItemList);
                        this.PerformanceCounter.IncrementCounter(TypeOfCounter.DurationScalarDbImport, saveWatch.ElapsedTicks);
                        log.Performance($"Save of {count} scalars to database took {performanceMeasure.ElapsedMilliseconds}ms");

                        this.PerformanceCounter.IncrementCounter(TypeOfCounter.ScalarsPerSecond, count);
                        // A save that reports fewer rows than items passed in is treated as a
                        // failure of the whole call and returns early without an AllOk entry.
                        if (count < nodeKeyBaseItemList.Count)
                        {
                            string message =
                                $"Less scalars saved than new submitted. ({count} < {nodeKeyBaseItemList.Count})";
                            returnInfos.Add(ErrorCodeType.InternalError.AsReturnInfo(message));
                            log.Debug(message);
                            return returnInfos;
                        }

                        // AllOk is only added when no step before it reported anything, so a
                        // list that already holds KeyProblem or stale entries gets no AllOk
                        // marker.
                        if (!returnInfos.Any())
                        {
                            returnInfos.Add(ErrorCodeType.AllOk.AsReturnInfo());
                        }
                    }
                }

                return returnInfos;
            }
            finally
            {
                log.Performance(
                    string.Format(LogConstants.TimePerformanceText, performanceMeasure.ElapsedMilliseconds));
            }
        }

        /// <summary>
        ///     Checks the given <paramref name="listOfMeasurements" /> for duplicated items. If one is found it
        ///     is removed - so only the first one is taken into account.
        /// </summary>
        /// <param name="listOfMeasurements">The list of measurements.</param>
        /// <returns>Returns the list without the duplicated items.</returns>
        private static ICollection<T> RemoveDuplicatedScalarsFromList<T>(ICollection<T> listOfMeasurements) where T : NodeKeyBase
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("RemoveDuplicatedScalarsFromList"))
            {
                // Equality is decided by NodeKeyBaseComparer, and Distinct keeps the first
                // occurrence in the input order, e.g. three items sharing a key and timestamp give
                // one.
                List<T> newList = listOfMeasurements.Distinct<T>(new NodeKeyBaseComparer()).ToList();

                if (newList.Count < listOfMeasurements.Count)
                {
                    log.ErrorFormat(
                        "Removed <{0}> scalars from the node key list since they are duplicated inside the request.",
                        listOfMeasurements.Count - newList.Count);
                }

                return newList;
            }
        }

        private bool VerifyIfCompressionOfPlantIsRunning(string database, int amoutOfScalars, List<ReturnInfo> returnInfos)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("VerifyIfCompressionOfPlantIsRunning"))
            {
                bool result = true;
                if (this.CompressionService.GetCompressionStatusOfPlant(database) != CompressionStatus.Started)
                {
                    result = false;
                    log.Error("Compression Service is not ready. No scalars will be saved.");
                    // One error per item keeps the result count equal to the request count, so
                    // callers can match results to items by position.
                    for (int i = 0; i < amoutOfScalars; i++)
                    {
                        returnInfos.Add(ErrorCodeType.InternalError.AsReturnInfo(
                                            "Compression Service is not ready."));
                    }
                }

                return result;
            }
        }

        private void ReplaceNodeKeysForArrayMeasurements(
            ICollection<DutEntity> listOfDut,
            ICollection<SpectrumEntity> listOfSpectrum,
            IConnection connection,
            List<ReturnInfo> resultList)
        {
            bool error = false;

            // All node keys of both lists are loaded in a single query, so one database round trip
            // serves the DUT and spectrum items.
            IEnumerable<NodeKey> nodeKeys = listOfDut.Select(item => item.NodeKey).Concat(listOfSpectrum.Select(item => item.NodeKey));
            List<NodeKey> nodeKeyList = this.NodeKeyDbConnector.LoadNodeKeyBySQL(connection, nodeKeys).ToList();
            foreach (DutEntity dutEntity in listOfDut)
            {
                NodeKey retrievedNodeKey =
                    nodeKeyList.FirstOrDefault(entry => dutEntity.NodeKey.Equals(entry));
                if (retrievedNodeKey != null)
                {
                    dutEntity.NodeKeyId = retrievedNodeKey.Id;
                    dutEntity.NodeKey = retrievedNodeKey;
                }
                else
                {
                    error = true;
                }
            }

            foreach (SpectrumEntity spectrumEntity in listOfSpectrum)
            {
                NodeKey retrievedNodeKey =
                    nodeKeyList.FirstOrDefault(entry => spectrumEntity.NodeKey.Equals(entry));
                if (retrievedNodeKey != null)
                {
                    spectrumEntity.NodeKeyId = retrievedNodeKey.Id;
                    spectrumEntity.NodeKey = retrievedNodeKey;
                }
                else
                {
                    error = true;
                }
            }

            // A single KeyProblem entry is added for the whole request; the caller treats any
            // entry as a refusal of all arrays.
            if (error)
            {
                // Counts items whose NodeKey Id is still zero or below after the lookup, i.e.
                // items that were not matched, e.g. 2 unmatched DUTs and 1 unmatched spectrum
                // report 3.
                int amountOfFailedNodeKeys = listOfDut.Count(item => item.NodeKey.Id <= 0) + listOfSpectrum.Count(item => item.NodeKey.Id <= 0);
                resultList.Add(ErrorCodeType.KeyProblem.AsReturnInfo($"'{amountOfFailedNodeKeys}' NodeKeys not existing."));
            }
        }

        private void ReplaceNodeKeysForSegmentedMeasurements(
            ICollection<SegEntity> listOfSeg,
            IConnection connection,
            List<ReturnInfo> resultList)
        {
            bool error = false;

            IEnumerable<NodeKey> nodeKeys = listOfSeg.Select(item => item.NodeKey);
            List<NodeKey> nodeKeyList = this.NodeKeyDbConnector.LoadNodeKeyBySQL(connection, nodeKeys).ToList();

            foreach (SegEntity segEntity in listOfSeg)
            {
                NodeKey retrievedNodeKey =
                    nodeKeyList.FirstOrDefault(entry => segEntity.NodeKey.Equals(entry));
                if (retrievedNodeKey != null)
                {
                    segEntity.NodeKeyId = retrievedNodeKey.Id;
                    segEntity.NodeKey = retrievedNodeKey;
                }
                else
                {
                    error = true;
                }
            }

            if (error)
            {
                // Unmatched items keep the Id they were sent with, so those with an Id of zero or
                // below are counted as missing.
                int amountOfFailedNodeKeys = listOfSeg.Count(item => item.NodeKey.Id <= 0);
                resultList.Add(ErrorCodeType.KeyProblem.AsReturnInfo($"'{amountOfFailedNodeKeys}' NodeKeys not existing."));
            }
        }

        /// <summary>
        /// Reads the node keys for alarm nodeKeys from the database which are associated with the unknown node keys of the
        /// <paramref name="listOfAlarms"/>.
        /// After this method finishes each item in the <paramref name="listOfAlarms"/> should have a valid node key
        /// number.
        /// </summary>
        /// <param name="listOfAlarms">The list of alarms which should be updated with correct node keys.</param>
        /// <param name="connection">The database connection.</param>
        /// <param name="resultList">The list where the <cref="ReturnInfo"/> objects are placed, if node keys are missing.</param>
        private void ReadNodeKeysFromDatabaseForAlarms<T>(ICollection<T> listOfAlarms, IConnection connection, List<ReturnInfo> resultList)
            where T : NodeKeyBase
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("ReadNodeKeysFromDatabaseForAlarms"))
            {
                bool errorOccured = false;
                int amountOfFailedNodeKeys = 0;

                List<NodeKey> nodeKeyList = this.NodeKeyDbConnector.LoadNodeKeyBySQL(connection, listOfAlarms.Select(item => item.NodeKey)).ToList();
                // Iterates over a copy because alarms whose node key is unknown are removed from
                // listOfAlarms inside the loop; removing from the list being enumerated would
                // throw. The caller's list is shrunk, so later steps only see alarms with a
                // resolved node key.
                foreach (T alarm in listOfAlarms.ToList())
                {
                    NodeKey retrievedNodeKey = nodeKeyList.FirstOrDefault(item => alarm.NodeKey.Equals(item));
                    if (retrievedNodeKey != null)
                    {
                        alarm.NodeKeyId = retrievedNodeKey.Id;
                        alarm.NodeKey = retrievedNodeKey;
                    }
                    else
                    {
                        errorOccured = true;
                        amountOfFailedNodeKeys++;
                        listOfAlarms.Remove(alarm);
                        log.ErrorFormat(
                            "Removed the alarm with the node key {0} from the list since the node key does not exists in the database.",
                            alarm.NodeKey);
                    }
                }

                if (errorOccured)
                {
                    // One KeyProblem entry is added for all failures together, so the result
                    // list is not one entry per alarm; the connector's results are appended after
                    // it.
                    resultList.Add(ErrorCodeType.KeyProblem.AsReturnInfo($"'{amountOfFailedNodeKeys}' NodeKeys not existing."));
                }
            }
        }
    }
}
