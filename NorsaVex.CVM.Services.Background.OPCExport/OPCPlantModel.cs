/*
 * Mirrors one plant's monitoring tree into the connected OPC export hosts. It builds node, sample
 * and alarm caches from the tree read from the database, keeps them current from scalar, alarm and
 * setup events, and pushes namespace, sample, machine-state and alarm updates to every client.
 * Event handlers and configuration updates only enqueue closures and set a signal; a single work
 * task started by Initialize runs them in order, so most cache changes happen on that thread. A
 * setup pass must load the tree before samples or alarms can be matched, and the first host
 * configuration triggers that pass when no root exists yet. Sample quality comes from each node's
 * system alarms, which connection-loss and system alarms push down to all descendant nodes.
 */
namespace NorsaVex.CVM.Services.Background.OPCExport
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using NorsaVex.CVM.Common.Core;
    using NorsaVex.CVM.Common.Core.Configuration;
    using NorsaVex.CVM.Common.Core.Interfaces;
    using NorsaVex.CVM.Common.Core.Log;
    using NorsaVex.CVM.Common.Core.OpcExport;
    using NorsaVex.CVM.Common.Core.Tools;
    using NorsaVex.CVM.Common.Core.Enumerations;
    using NorsaVex.CVM.Common.Domain;
    using NorsaVex.CVM.Common.Domain.Common;
    using NorsaVex.CVM.Common.Domain.LogView;
    using NorsaVex.CVM.Common.Domain.Extensions;
    using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer;
    using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.OPCExportNodes;
    using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.Enums;
    using NorsaVex.CVM.Services.Background.OPCExport.Interfaces;
    using NorsaVex.CVM.Services.Background.Shared;
    using NorsaVex.CVM.Services.Background.Shared.Interfaces;
    using NorsaVex.CVM.Services.Background.OPCExport.OPCExportComService;

    using log4net;
    using CommonServiceLocator;
    using Unity;

    /// <summary>
    /// One instance serves one plant: it holds one tree, one set of caches, one set of host clients
    /// and one work task.
    /// </summary>
    public class OPCPlantModel : IDisposable, IOPCPlantModel
    {
        #region Private Fields
        private ILog log = LogManager.GetLogger(typeof(OPCPlantModel));
        /// <summary>
        /// Container that every service property below resolves from on each access; nothing it
        /// returns is kept in a field.
        /// </summary>
        private IUnityContainer unity;
        /// <summary>
        /// When true, each setup send also writes the current root to a numbered XML file before
        /// the clients receive it.
        /// </summary>
        private bool DataDump = true;
        /// <summary>
        /// Suffix for the dump file names, incremented after each write, so repeated setups for a
        /// plant named Plant give Plant_0.xml, Plant_1.xml and so on.
        /// </summary>
        private int SendSetupCallCount = 0;
        /// <summary>
        /// A sample exactly equal to this value counts as invalid, in addition to the fixed limit
        /// in IsInvalid; the constructor can replace it from the CustomInvalidValue setting.
        /// </summary>
        private readonly double customInvalidValue = GlobalConstants.InvalidValue;
        /// <summary>
        /// Value of every new measurement sample until real data arrives; UpdateOpcScalarValues
        /// turns NaN plus good alarm quality into the NotInitialized quality.
        /// </summary>
        private const double notInitializedValue = double.NaN;
        /// <summary>
        /// Root of the tree last read from the database; a setup pass or Dispose briefly swaps it
        /// for an empty root to send the removal.
        /// </summary>
        private OPCExportPlantNode PlantRoot 
        { 
            get; set; 
        }
        /// <summary>
        /// Current sample per node id, created only for measurement and machine nodes by
        /// ExtractValuesOpcExportTree and then updated in place as newer samples arrive.
        /// </summary>
        private Dictionary<uint, OPCSampleValue> Values
        {
            get; 
        } = new Dictionary<uint, OPCSampleValue>();
        /// <summary>
        /// Limit alarm node per node id, first taken from the tree nodes themselves, then reused
        /// and mutated in place by MergeAlarmsToOPCAlarms.
        /// </summary>
        private Dictionary<uint, OPCAlarmNode> AlarmValues
        {
            get;
        } = new Dictionary<uint, OPCAlarmNode>();
        /// <summary>
        /// System alarm node per node id, filled and reused the same way as AlarmValues; its key
        /// set also decides which nodes incremental alarm changes may touch.
        /// </summary>
        private Dictionary<uint, OPCSystemAlarmNode> SystemAlarmValues
        {
            get;
        } = new Dictionary<uint, OPCSystemAlarmNode>();
        /// <summary>
        /// Every tree node by id, flattened from PlantRoot; the alarm and sample code looks nodes
        /// up here, and its indexer throws for an id that isn't in the tree.
        /// </summary>
        private Dictionary<uint, OPCExportBaseNode> OPCExportNodes
        {
            get;
        } = new Dictionary<uint, OPCExportBaseNode>();
        /// <summary>
        /// Filled from the Values keys, so it holds machine ids as well as measurement ids;
        /// SendAlarmsToOpcHosts uses it to narrow system alarms.
        /// </summary>
        private List<int> ListOfMeasurementIds
        {
            get;
        } = new List<int>();
        /// <summary>
        /// Machine node ids: their system alarms are never sent, and UpdateOpcMeasurementValues
        /// re-applies their stored value when compression returns no sample for them.
        /// </summary>
        private List<uint> ListOfMachineIds
        {
            get;
        } = new List<uint>();
        private IOPCAlarmReader AlarmReader
        {
            get
            {
                // A new resolve on every access, so each read goes through the container.
                return this.unity.Resolve<IOPCAlarmReader>();
            }
        }
        private IOPCExportTreeReader TreeReader
        {
            get
            {
                return this.unity.Resolve<IOPCExportTreeReader>();
            }
        }
        /// <summary>
        /// Machine state number to display name. UpdateMachineStateNames replaces the whole map, so
        /// values keep their old names until their next update.
        /// </summary>
        private Dictionary<int, string> MachineStateValueNameMapping = new Dictionary<int, string>();
        /// <summary>
        /// Host name to port text for the configured hosts; ProcessOPCChanged compares each new
        /// configuration against it, and Dispose closes the clients of these hosts.
        /// </summary>
        private Dictionary<string, string> opcHosts = new Dictionary<string, string>();
        /// <summary>
        /// Connected clients by host name; every send method loops over all of them, so a host gets
        /// no updates once it is removed from this map.
        /// </summary>
        private Dictionary<string, IOpcExportClient> OpcClients = new Dictionary<string, IOpcExportClient>();
        private ITaskFactory TaskFactory
        {
            get
            {
                return this.unity.Resolve<ITaskFactory>();
            }
        }
        private IExportEvents EventProvider
        {
            get
            {
                // Looks up the communication service by name; only an OPCExportComService yields
                // its Service, any other type makes the property null.
                var communicationService = this.unity.Resolve<ICommunicationService>(GlobalConstants.OPCExportServiceName);
                var opcCommunicationService = communicationService as OPCExportComService.OPCExportComService;
                return opcCommunicationService?.Service;
            }
        }

        private IConfigurationProvider<OpcExportConfiguration> ConfigProvider
        {
            get
            {
                return this.unity.Resolve<IConfigurationProvider<OpcExportConfiguration>>();
            }
        }

        // General Infos
        public string PlantName
        {
            // Set once by Initialize; every event handler drops events whose plant name differs
            // from it.
            get; private set;
        }
        public ulong StructureId
        {
            // Branch id of the loaded tree from GetBranchId; Dispose sends the empty root under
            // this id.
            get; private set;
        }
        /// <summary>
        /// Work from event handlers, configuration changes and client requests, run one item at a
        /// time by ProcessMethod in enqueue order.
        /// </summary>
        private ConcurrentQueue<Action> Actions = new ConcurrentQueue<Action>();
        /// <summary>
        /// Set after every enqueue and reset by the work loop just before it drains the queue, so
        /// it only stays set while work is still unseen.
        /// </summary>
        private ManualResetEventSlim SignalNewWork = new ManualResetEventSlim();
        private Task WorkTask;
        /// <summary>
        /// Cleared by Dispose so the work loop leaves after its current pass.
        /// </summary>
        private bool EndlessLoop = true;
        public bool WorkIsAvailable
        {
            get
            {
                // True from an enqueue, or from Initialize, until the work loop resets the signal
                // to drain the queue.
                return SignalNewWork.IsSet;
            }
        }


        // Services
        private ICompressionService CompressionService
        {
            get
            {
                // Source of each node's last stored measurement value and of the plant's
                // compression status, resolved from the container on each access.
                return unity.Resolve<ICompressionService>();
            }
        }
        #endregion

        #region Constructors

        public OPCPlantModel(IUnityContainer container)
        {
            // Reads appSettings once at construction; any failure is swallowed, so the instance is
            // still built, keeping whatever defaults were not yet replaced.
            using (ThreadContext.Stacks[LogConstants.Method].Push("OPCPlantModel"))
            {
                this.unity = container;

                try
                {
                    // Drops the cached appSettings section, so the reads below come from the
                    // current configuration file.
                    System.Configuration.ConfigurationManager.RefreshSection("appSettings");

                    // A missing or invalid Datadump key turns dump mode off. Reading a missing
                    // CustomInvalidValue key throws; the outer catch then returns silently, leaving
                    // the default invalid value.
                    bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["Datadump"], out this.DataDump);

                    string CustomInvalidValue = System.Configuration.ConfigurationManager.AppSettings["CustomInvalidValue"];
                    // The text none, in any case, keeps the default; any other text must parse as
                    // a double, or an error is logged and the default stays.
                    if (CustomInvalidValue.ToLower() != "none")
                    {
                        try
                        {
                            this.customInvalidValue = double.Parse(System.Configuration.ConfigurationManager.AppSettings["CustomInvalidValue"]);
                            log.Debug(string.Format("Reconfigured custom invalid value to: {0}", customInvalidValue));
                        }
                        catch (Exception e)
                        {
                            log.Error(string.Format("Failed to parse custom invalid value as double: {0} Keeping default {1}", CustomInvalidValue, customInvalidValue), e);
                        }
                    }
                    log.Debug("Datadump Mode is " + (DataDump ? "enabled" : "disabled"));
                    return;
                }
                catch (Exception)
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Takes the container from the global service locator and then runs the same setup as the
        /// main constructor.
        /// </summary>
        public OPCPlantModel() : this(ServiceLocator.Current.GetInstance<IUnityContainer>())
        {
        }
        ~OPCPlantModel()
        {
            // The finalizer runs the full Dispose, including the removal send to hosts and closing
            // every client.
            using (ThreadContext.Stacks[LogConstants.Method].Push("~OPCPlantModel"))
            {
                this.Dispose();
            }
        }
        #endregion

        #region Initialization
        public void Initialize(string plant)
        {
            // Initialize sets the plant name that every handler filters on, queues the configured
            // hosts, then starts the work loop that connects them and loads the tree.
            using (ThreadContext.Stacks[LogConstants.Method].Push("Initialize"))
            {
                this.log.DebugFormat("Initializing <{0}>", plant);

                this.PlantName = plant;

                // An empty host list is dropped by UpdateOpcData, so nothing is queued and the
                // tree is only loaded by a later setup event.
                this.UpdateOpcData(ConfigProvider.LoadConfiguration().OpcAddresses.ToDictionary());

                // Set before the task starts, so the loop's first wait returns at once and runs
                // whatever UpdateOpcData queued.
                SignalNewWork.Set();

                this.WorkTask = TaskFactory.StartNewTask(this.ProcessMethod);
            }
        }
        public void UpdateOpcData(Dictionary<string, string> opcHostEntries)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("UpdateOpcData"))
            {
                // A null or empty configuration is ignored rather than treated as removing every
                // host, so hosts can't be cleared through this method.
                if (opcHostEntries == null || opcHostEntries.Count == 0)
                {
                    return;
                }

                // The dictionary itself is captured, so changes the caller makes to it before the
                // loop runs are seen by ProcessOPCChanged, which then keeps it as opcHosts.
                Action action = () =>
                {
                    ProcessOPCChanged(opcHostEntries);
                };

                this.Actions.Enqueue(action);
                // The action is enqueued before the signal is set, so a loop woken by this signal
                // always finds it.
                this.SignalNewWork.Set();
            }
        }

        public void UpdateMachineStateNames(Dictionary<int, string> machineStates)
        {
            // The map is swapped directly on the caller's thread, without going through the action
            // queue.
            this.MachineStateValueNameMapping = machineStates;
        }

        public void Dispose()
        {
            // Dispose unsubscribes from service events first, then sends the empty root to the
            // hosts, stops the loop and finally closes and drops each client.
            using (ThreadContext.Stacks[LogConstants.Method].Push("Dispose"))
            {
                try
                {
                    this.log.Debug("(" + this.PlantName + ") Unsubscribing from events");

                    // Removal uses new delegates for the same methods; C# events match delegates
                    // by target and method, so the earlier subscriptions are removed.
                    this.EventProvider.SetupChangedEvent -= new SetupChanged(SetupChangedEvent);
                    this.EventProvider.AddedScalarEvent -= new ScalarEventHandler(NewScalarsEvent);
                    this.EventProvider.AlarmChangedEvent -= new AlarmChangedEventHandler(AlarmsChangedEvent);

                    this.log.Debug("(" + this.PlantName + ") Sending remove command");
                    if (this.PlantRoot != null)
                    {
                        this.log.Info("(" + this.PlantName + ") Removing plant from OPC Server");

                        // The replacement root has only id, structure id and caption and no
                        // children; it goes out under the current structure id in place of the
                        // full tree.
                        this.PlantRoot = new OPCExportPlantNode()
                        {
                            Id = 1,
                            StructureId = this.StructureId,
                            Caption = this.PlantRoot.Caption
                        };

                        this.SendSetupToOpcHosts();
                    }
                    else
                    {
                        this.log.Error("(" + this.PlantName + ") Trying to remove plant, but plantnode is null.");
                    }

                    this.log.Debug("(" + this.PlantName + ") Stopping workloop");
                    // The flag is cleared before the signal releases the loop's wait, so the loop
                    // ends after its current pass; the wait for it is bounded at 100 ms.
                    this.EndlessLoop = false;
                    this.SignalNewWork.Set();
                    this.WorkTask.Wait(100);

                    // Hosts are collected and removed after the loop because a dictionary can't
                    // change while it is being enumerated; a host whose close throws stays in
                    // OpcClients.
                    List<string> removeItems = new List<string>();
                    foreach (var host in this.opcHosts.Keys)
                    {
                        try
                        {
                            // A configured host without a client is logged together with the list
                            // of connected hosts and skipped.
                            if (!this.OpcClients.ContainsKey(host))
                            {
                                log.Error("Could not find requested key: " + host);
                                this.log.Error("Available keys are: " + this.OpcClients.Keys.Aggregate(string.Empty, (result, opchost) => { return result = result + opchost + ", "; }).TrimEnd(',', ' '));
                                continue;
                            }
                            IOpcExportClient client = this.OpcClients[host];
                            this.log.Debug("(" + this.PlantName + ") Closing OPC Server <" + host + ">");

                            // The request handler is removed before closing, so the closed client
                            // can no longer queue a full resend.
                            client.RequestForAllMeasurementValues -= new EventHandler(OpcClient_RequestForAllMeasurementValues);
                            client.Close();
                            removeItems.Add(host);
                        }
                        catch (Exception e)
                        {
                            log.Error(e);
                        }
                    }

                    foreach (var item in removeItems)
                    {
                        this.OpcClients.Remove(item);
                    }
                }
                catch (Exception e)
                {
                    this.log.Error(e);
                }
            }
        }
        public void AttachToServiceEvents()
        {
            // Subscribes the three handlers that queue setup, scalar and alarm work; Dispose
            // removes the same three.
            using (ThreadContext.Stacks[LogConstants.Method].Push("AttachToServiceEvents"))
            {
                this.log.Debug("(" + this.PlantName + ") Attaching to Events");

                this.EventProvider.SetupChangedEvent += new SetupChanged(SetupChangedEvent);
                this.EventProvider.AddedScalarEvent += new ScalarEventHandler(NewScalarsEvent);
                this.EventProvider.AlarmChangedEvent += new AlarmChangedEventHandler(AlarmsChangedEvent);

                this.log.Debug("(" + this.PlantName + ") Attached to Events");
            }
        }
        #endregion

        #region Task Queue Handling
        private void ProcessMethod()
        {
            // Body of the single work task: queued actions run here one after another, and an
            // exception from one is logged without ending the loop.
            using (ThreadContext.Stacks[LogConstants.Method].Push("ProcessMethod"))
            {
                while (this.EndlessLoop)
                {
                    // Waits until an event handler or UpdateOpcData sets the signal. It is reset
                    // before the queue is drained, so work enqueued meanwhile sets it again.
                    this.SignalNewWork.Wait();
                    this.SignalNewWork.Reset();
                    Action action;
                    // The inner loop runs until the queue is empty, including actions enqueued
                    // while it drains, so one wake-up can process several events.
                    while (this.Actions.Count > 0 && this.Actions.TryDequeue(out action))
                    {
                        try
                        {
                            action.Invoke();
                        }
                        catch (Exception e)
                        {
                            log.Error("An error occured while processing events.", e);
                        }
                    }
                }

                // After the loop ends, whatever is still queued runs on this thread as well.
                this.CleanActionQueue();
            }
        }

        private void CleanActionQueue()
        {
            // Runs queued actions until none are left, logging each failure; an action enqueued
            // during this pass is executed too.
            while (this.Actions.Count > 0)
            {
                Action action;
                if (this.Actions.TryDequeue(out action))
                {
                    try
                    {
                        action.Invoke();
                    }
                    catch (Exception e)
                    {
                        log.Error("An error occured while cleaining action queue.", e);
                    }
                }
            }
        }

        private void AlarmsChangedEvent(string plant, List<int> alarmIds)
        {
            // Runs on the raising thread; it only filters by plant and queues ProcessAlarms, so
            // the alarm caches are changed by the work loop.
            using (ThreadContext.Stacks[LogConstants.Method].Push("AlarmsChangedEvent"))
            {
                if (plant != this.PlantName)
                {
                    return;
                }
                this.log.Debug("Enqueuing changed alarm items");
                Action action = () =>
                {
                    this.ProcessAlarms(plant, alarmIds);
                };
                this.Actions.Enqueue(action);
                this.SignalNewWork.Set();
            }
        }
        private void ProcessAlarms(string plant, List<int> alarmIds)
        {
            // Incremental alarm path: reads the changed alarms, rebuilds the alarm nodes of each
            // known node from all alarms currently related to it, sends them, then re-reads the
            // latest values of every touched node so their quality follows the new alarm state.
            using (ThreadContext.Stacks[LogConstants.Method].Push("ProcessAlarms"))
            {
                uint id = 0;
                try
                {
                    // Live view of the ids that have system alarm nodes; alarms for nodes outside
                    // the current tree are skipped.
                    var keys = SystemAlarmValues.Keys;
                    var alarms = AlarmReader.UpdateReadAlarmsFromDatabase(plant, alarmIds);

                    var changedList = new List<OPCExportBaseNode>();
                    foreach (var alarm in alarms)
                    {
                        id = (uint)alarm.NodeKeyId;
                        if (keys.Contains(id))
                        {
                            // Update current values
                            var currentAlarms = AlarmReader.ReadNodeRelatedAlarmsFromDatabase(plant, new uint[] { id });

                            // Add last cleared alarm
                            if (!alarm.Active)
                            {
                                // The cleared alarm goes at the end of the list; for codes where
                                // the last entry wins in MergeAlarmsToOPCAlarms, its inactive
                                // state and time stamp override an older entry.
                                currentAlarms.Add(alarm);
                            }

                            var alarmNodeTuple = MergeAlarmsToOPCAlarms(currentAlarms, id);

                            // Alarms without a kind change nothing. Blue alarms store the system
                            // half of the merge result and may propagate it; any other kind stores
                            // the limit alarm half.
                            if (alarm.AlarmKind.HasValue)
                            {
                                if (alarm.AlarmKind.Value == AlarmKind.Blue)
                                {
                                    SystemAlarmValues[id] = alarmNodeTuple.Item2;
                                    OPCExportNodes[id].SystemAlarmNode = alarmNodeTuple.Item2;
                                    changedList.Add(OPCExportNodes[id]);

                                    if (
                                        OPCExportNodes[id].Type == OpcStructureType.MessageBundle)
                                    {
                                        // A system alarm on a message bundle, or a connection loss
                                        // on a measurement, is copied down to every descendant; on
                                        // other node types it stays local.
                                        this.DownPropagate(changedList, OPCExportNodes[id], OPCExportNodes[id].SystemAlarmNode.CVMSystemAlarm);
                                    }
                                    else if (OPCExportNodes[id].Type == OpcStructureType.Measurement)
                                    {
                                        this.DownPropagate(changedList, OPCExportNodes[id], OPCExportNodes[id].SystemAlarmNode.DataConnectionLost);
                                    }
                                }
                                else
                                {
                                    AlarmValues[id] = alarmNodeTuple.Item1;
                                    OPCExportNodes[id].AlarmNode = alarmNodeTuple.Item1;
                                    changedList.Add(OPCExportNodes[id]);
                                }

                                this.log.Debug("Processed Alarm:" + alarm);
                            }
                        }
                    }

                    // Distinct drops repeats, since DownPropagate can add the same node more than
                    // once.
                    SendAlarmsToOpcHosts(changedList.Select(item => item.SystemAlarmNode).Distinct(), changedList.Select(item => item.AlarmNode).Distinct());
                    UpdateOpcMeasurementValues(changedList.Select(item => item.Id).Distinct());
                }
                catch (Exception)
                {
                    // The id being handled when the failure happened is logged, and the exception
                    // is rethrown for the work loop to log as well.
                    log.ErrorFormat("Exception while processing alarms. Id <{0}>", id);
                    throw;
                }
            }
        }
        private void ProcessAlarms(List<Alarm> alarms)
        {
            // Full alarm pass run after a setup: groups the alarms by node, merges each group into
            // both alarm nodes, propagates system and connection alarms downward and sends
            // everything. Unlike the incremental overload, both halves are stored for each group
            // whatever the alarm kind.
            using (ThreadContext.Stacks[LogConstants.Method].Push("ProcessAlarms"))
            {
                var alarmByNodeKeyId = alarms.GroupBy(item => item.NodeKeyId);
                var changedList = new List<OPCExportBaseNode>();
                bool affectsMeasurements = false;

                foreach (var alarmGroup in alarmByNodeKeyId)
                {
                    var id = (uint)alarmGroup.Key;
                    var alarmNodeTuple = this.MergeAlarmsToOPCAlarms(alarmGroup.ToList(), id);

                    this.SystemAlarmValues[id] = alarmNodeTuple.Item2;
                    this.OPCExportNodes[id].SystemAlarmNode = alarmNodeTuple.Item2;

                    changedList.Add(this.OPCExportNodes[id]);

                    if (this.OPCExportNodes[id].Type == OpcStructureType.MessageBundle)
                    {
                        this.DownPropagate(changedList, this.OPCExportNodes[id], this.OPCExportNodes[id].SystemAlarmNode.CVMSystemAlarm);
                        // Records when a propagated alarm ended up inactive; values are then
                        // re-read below. For example, one bundle with an active system alarm and
                        // one measurement whose connection alarm cleared give true.
                        affectsMeasurements |= !this.OPCExportNodes[id].SystemAlarmNode.CVMSystemAlarm.State;
                    }
                    else if (this.OPCExportNodes[id].Type == OpcStructureType.Measurement)
                    {
                        this.DownPropagate(changedList, this.OPCExportNodes[id], this.OPCExportNodes[id].SystemAlarmNode.DataConnectionLost);
                        affectsMeasurements |= !this.OPCExportNodes[id].SystemAlarmNode.DataConnectionLost.State;
                    }


                    this.AlarmValues[id] = alarmNodeTuple.Item1;
                    this.OPCExportNodes[id].AlarmNode = alarmNodeTuple.Item1;
                    changedList.Add(this.OPCExportNodes[id]);
                }

                if (affectsMeasurements)
                {
                    this.UpdateOpcMeasurementValues(changedList.Select(item => item.Id).Distinct());
                }

                // Quality of stored samples is recomputed for all touched nodes, even when no
                // values are re-read.
                this.UpdateScalarValuesOpcQuality(changedList.Select(item => item.Id).Distinct());

                this.SendAlarmsToOpcHosts(changedList.Select(item => item.SystemAlarmNode).Distinct(), changedList.Select(item => item.AlarmNode).Distinct());
            }
        }

        private void UpdateScalarValuesOpcQuality(IEnumerable<uint> nodekeyIds)
        {
            // Only the quality of stored samples changes here, taken from each node's system
            // alarms; values and time stamps stay as they are, and the updated samples are resent.
            List<OPCSampleValue> changedList = new List<OPCSampleValue>();

            foreach (uint nodekeyId in nodekeyIds)
            {
                if (Values.ContainsKey(nodekeyId) && OPCExportNodes.ContainsKey(nodekeyId))
                {
                    var value = Values[nodekeyId];
                    var node = OPCExportNodes[nodekeyId];
                    if (value != null && node != null)
                    {
                        value.Quality = GetOpcQuality(node.SystemAlarmNode);
                        changedList.Add(value);
                    }
                }
            }

            SendScalarsToOpcHosts(changedList);
        }


        /// <summary>
        /// This methods merges and distributes all alarms attributed to a node to the corresponding alarm node.
        /// </summary>
        private Tuple<OPCAlarmNode, OPCSystemAlarmNode> MergeAlarmsToOPCAlarms(List<Alarm> alarms, uint nodekeyId)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("MergeAlarmsToOPCAlarms"))
            {
                // Stored alarm nodes for the id are reused and changed in place, otherwise new
                // ones are made. All states are cleared, then rebuilt from the given alarms;
                // LastChange is only written by a matching alarm, so an empty list yields all
                // states false with old time stamps kept.
                OPCAlarmNode calculatedAlarmNode = AlarmValues.ContainsKey(nodekeyId) ? AlarmValues[nodekeyId] : new OPCAlarmNode() { Id = nodekeyId };
                OPCSystemAlarmNode systemAlarmNode = SystemAlarmValues.ContainsKey(nodekeyId) ? SystemAlarmValues[nodekeyId] : new OPCSystemAlarmNode() { Id = nodekeyId };

                calculatedAlarmNode.DangerHigh.State = false;
                calculatedAlarmNode.AlertHigh.State = false;
                calculatedAlarmNode.AlertLow.State = false;
                calculatedAlarmNode.DangerLow.State = false;

                systemAlarmNode.CVMSystemAlarm.State = false;
                systemAlarmNode.DataConnectionLost.State = false;
                systemAlarmNode.SensorFailureDetected.State = false;
                systemAlarmNode.ChanellDataQualityIsBad.State = false;

                foreach (var alarm in alarms)
                {
                    // Limit, sensor and channel codes take the last matching alarm's state. System
                    // codes are OR-ed, so one active alarm keeps it set. Connection codes are
                    // skipped once the state is set, so alarms Disconnection active then Sql
                    // inactive leave it true with the Disconnection time. Unmatched codes are
                    // ignored.
                    if (alarm.AlarmCode == AlarmCodeType.AlertHigh) { calculatedAlarmNode.AlertHigh.LastChange = alarm.TimeStamp; calculatedAlarmNode.AlertHigh.State = alarm.Active; }
                    else if (alarm.AlarmCode == AlarmCodeType.AlertLow) { calculatedAlarmNode.AlertLow.LastChange = alarm.TimeStamp; calculatedAlarmNode.AlertLow.State = alarm.Active; }

                    else if (alarm.AlarmCode == AlarmCodeType.DangerHigh) { calculatedAlarmNode.DangerHigh.LastChange = alarm.TimeStamp; calculatedAlarmNode.DangerHigh.State = alarm.Active; }

                    else if (alarm.AlarmCode == AlarmCodeType.DangerLow) { calculatedAlarmNode.DangerLow.LastChange = alarm.TimeStamp; calculatedAlarmNode.DangerLow.State = alarm.Active; }

                    else if (alarm.AlarmCode == AlarmCodeType.HlsvDeviceFailure || alarm.AlarmCode == AlarmCodeType.TrailyFaultyAssignment) { systemAlarmNode.CVMSystemAlarm.LastChange = alarm.TimeStamp; systemAlarmNode.CVMSystemAlarm.State |= alarm.Active; }
                    else if (alarm.AlarmCode == AlarmCodeType.Disconnection || alarm.AlarmCode == AlarmCodeType.Sql || alarm.AlarmCode == AlarmCodeType.SqlSyncIssue || alarm.AlarmCode == AlarmCodeType.CmmConnectionLost || alarm.AlarmCode == AlarmCodeType.ServerUnavailable || alarm.AlarmCode == AlarmCodeType.StorageDisconnection) { if (systemAlarmNode.DataConnectionLost.State) continue; systemAlarmNode.DataConnectionLost.LastChange = alarm.TimeStamp; systemAlarmNode.DataConnectionLost.State = alarm.Active; }
                    else if (alarm.AlarmCode == AlarmCodeType.InvalidSensorSignal || alarm.AlarmCode == AlarmCodeType.Overload || alarm.AlarmCode == AlarmCodeType.SensorCableBreak || alarm.AlarmCode == AlarmCodeType.SensorShortCircuit) { systemAlarmNode.SensorFailureDetected.LastChange = alarm.TimeStamp; systemAlarmNode.SensorFailureDetected.State = alarm.Active; }
                    else if (alarm.AlarmCode == AlarmCodeType.VelocityDataQuality) { systemAlarmNode.ChanellDataQualityIsBad.LastChange = alarm.TimeStamp; systemAlarmNode.ChanellDataQualityIsBad.State = alarm.Active; }
                }
                // Limit alarm quality follows the system alarms: good only when none of them is
                // active.
                calculatedAlarmNode.Quality = this.GetOpcQuality(systemAlarmNode);

                return new Tuple<OPCAlarmNode, OPCSystemAlarmNode>(calculatedAlarmNode, systemAlarmNode);
            }
        }
        private void NewScalarsEvent(string plant, List<ScalarEntity> values)
        {
            // Queues the samples for the work loop; the closure holds the caller's list itself,
            // not a copy.
            using (ThreadContext.Stacks[LogConstants.Method].Push("NewScalarsEvent"))
            {
                if (plant != this.PlantName)
                {
                    return;
                }

                Action action = () =>
                {
                    ProcessScalars(plant, values);
                };

                this.Actions.Enqueue(action);
                this.SignalNewWork.Set();
            }
        }

        private void ProcessScalars(string plant, IEnumerable<ScalarEntity> values)
        {
            // Drops null and invalid samples, applies the rest through UpdateOpcScalarValues and
            // sends every changed sample in one batch; a failure on one sample is logged and the
            // others still go through.
            using (ThreadContext.Stacks[LogConstants.Method].Push("ProcessScalars"))
            {
                if (plant != this.PlantName)
                {
                    return;
                }

                var changedList = new List<OPCSampleValue>();

                foreach (var scalarValue in values)
                {
                    try
                    {
                        if (scalarValue == null || IsInvalid(scalarValue.Value))
                        {
                            if (scalarValue == null)
                            {
                                log.Error(string.Format("Empty/null scalar value (Id {0})in plant <{1}> detected.", scalarValue?.NodeKeyId, plant));
                            }
                            else
                            {
                                log.Debug(string.Format("Ignoring invalid value in (Id {0}) at {1}", scalarValue.NodeKeyId, scalarValue.TimeStamp));
                            }

                            continue;
                        }
                        UpdateOpcScalarValues(plant, changedList, scalarValue);
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                }

                SendScalarsToOpcHosts(changedList);
            }
        }

        private void SetupChangedEvent(string plant)
        {
            // Only queues the reload; the tree is read from the database on the work loop.
            using (ThreadContext.Stacks[LogConstants.Method].Push("SetupChangedEvent"))
            {
                if (plant != this.PlantName)
                {
                    return;
                }
                Action action = () =>
                {
                    ProcessSetupChanged(plant);
                };
                this.Actions.Enqueue(action);
                this.SignalNewWork.Set();
            }
        }

        private void ProcessSetupChanged(string plant)
        {
            // Reloads the tree. If the branch id changed, the old structure is replaced by an
            // empty root on the hosts and every cache is rebuilt; either way setup, alarms and
            // values are sent again. Example: old id 7, new id 9 removes structure 7, rebuilds and
            // writes the namespace file; a new id of 7 keeps the existing caches.
            using (ThreadContext.Stacks[LogConstants.Method].Push("ProcessSetupChanged"))
            {
                OPCExportPlantNode newRoot = this.TreeReader.ReadFromDatabase(this.PlantName) as OPCExportPlantNode;
                if (newRoot == null)
                {
                    log.Error("Failed to read plant from database. <" + plant + ">");
                    return;
                }

                // The root's StructureId and the model's StructureId both come from GetBranchId of
                // the new tree.
                newRoot.StructureId = newRoot.GetBranchId();
                OPCExportPlantNode oldRoot = this.PlantRoot;
                // Without a previous root the comparison is against 0, so on the first pass only a
                // branch id of 0 counts as unchanged and skips the rebuild.
                var hasSameBranchId = newRoot.StructureId == (oldRoot?.StructureId ?? 0);
                this.PlantRoot = newRoot;
                this.StructureId = this.PlantRoot.GetBranchId();

                if (!hasSameBranchId)
                {
                    if (oldRoot != null)
                    {
                        ulong oldBranchId = oldRoot?.StructureId ?? 0;
                        log.Info(string.Format("({0}) Removing plant ({1}) from OPC Server", this.PlantName, oldBranchId));

                        // An empty root under the old structure id is sent in place of the old
                        // tree before the new one goes out.
                        PlantRoot = new OPCExportPlantNode()
                        {
                            Id = 1,
                            StructureId = oldBranchId,
                            Caption = this.PlantRoot.Caption
                        };

                        this.SendSetupToOpcHosts();
                        // Blocks the work loop for 15 seconds between the two sends; no other
                        // queued action runs meanwhile.
                        System.Threading.Thread.Sleep(15000);
                        PlantRoot = newRoot;
                    }

                    // All caches are cleared together before extraction, because
                    // ExtractValuesOpcExportTree adds by id and would throw on ids left from the
                    // old tree.
                    this.OPCExportNodes.Clear();
                    this.AlarmValues.Clear();
                    this.SystemAlarmValues.Clear();
                    this.Values.Clear();
                    this.ListOfMeasurementIds.Clear();
                    this.ListOfMachineIds.Clear();

                    this.ExtractValuesOpcExportTree(this.PlantRoot);
                    // Taken from the Values keys, so machine ids end up here next to measurement
                    // ids.
                    this.ListOfMeasurementIds.AddRange(this.Values.Select(value => (int)value.Key));

                    // The namespace file is written on a thread-pool task from the root extracted
                    // here, even when a later action has already replaced PlantRoot.
                    var namespaceRoot = this.PlantRoot;
                    // The write runs on a thread-pool task, so the work loop carries on without
                    // waiting for it; failures only reach the log.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            log.Debug("Writing new namespace for plant: " + PlantName);
                            OpcExportNamespaceExport opcExportNamespaceExport = new OpcExportNamespaceExport();
                            opcExportNamespaceExport.Plant = PlantName;
                            namespaceRoot.ToNamespaceTag(opcExportNamespaceExport.OpcTags, new OPCNamespaceTag() { Identifier = string.Empty, DataType = OpcNamespaceNames.String });
                            // Tags are sorted by identifier before writing; the file is named
                            // after the plant and placed in the service directory.
                            opcExportNamespaceExport.OpcTags = opcExportNamespaceExport.OpcTags.OrderBy(item => item.Identifier).ToList();
                            opcExportNamespaceExport.ToFile(System.IO.Path.Combine(GlobalConstants.PathToOpcExportServiceDirectory, PlantName + ".xml"));
                            log.Debug("Finished writing new namespace for plant: " + PlantName);
                        }
                        catch (Exception e)
                        {
                            log.Error("Error while saving opc namespace.", e);
                        }
                    });
                }

                // Update root node structureId if changed
                if (PlantRoot != null)
                {
                    PlantRoot = newRoot;
                    PlantRoot.StructureId = StructureId;
                }

                this.log.Info(string.Format("({0}) Sending plant ({1}) to OPC Server", this.PlantName, this.PlantRoot.StructureId));
                // Sent whether or not the branch id changed, so every setup event republishes the
                // namespace, the cached alarms and the latest values.
                this.SendSetupToOpcHosts();
                // These are the cached alarm nodes as they stand, before the database alarms read
                // below are merged in.
                this.SendAlarmsToOpcHosts(this.SystemAlarmValues.Values.ToList(), this.AlarmValues.Values.ToList());

                var nodeIds = this.OPCExportNodes.Keys.ToList();
                // Related alarms are read for every node in the tree, not only for nodes that
                // changed.
                var alarms = this.AlarmReader.ReadNodeRelatedAlarmsFromDatabase(this.PlantName, nodeIds.ToArray());

                // Remaining items have no alarm state
                var alarmsDistinctIds = alarms.Select(alarm => alarm.NodeKeyId).Distinct().Select(item => (uint)item);
                var artificalAlarmItems = nodeIds.Except(alarmsDistinctIds);
                // Nodes without any alarm row are merged from an empty list, which clears all
                // their alarm states.
                this.CreateArtificalAlarmItems(artificalAlarmItems);

                this.ProcessAlarms(alarms);
                // Latest values for every sample node, machines included, are read from
                // compression and sent.
                UpdateOpcMeasurementValues(Values.Keys.Select(item => (int)item).ToList());
            }
        }

        private void CreateArtificalAlarmItems(IEnumerable<uint> nodeIds)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("CreateArtificalAlarmItems"))
            {
                // Clears alarm states for nodes with no alarms in the database, skipping machine
                // group, machine part and machine state nodes. The merge clears the stored nodes
                // in place; a node is only published when the merge result doesn't equal the
                // stored one. Any failure ends the whole pass and is logged.
                try
                {
                    List<Alarm> alarms = new List<Alarm>();
                    List<OPCSystemAlarmNode> publishingSystemAlarms = new List<OPCSystemAlarmNode>();
                    List<OPCAlarmNode> alarmNodes = new List<OPCAlarmNode>();

                    foreach (var id in nodeIds)
                    {
                        if (OPCExportNodes.ContainsKey(id))
                        {
                            if (OPCExportNodes[id] is OPCExportMachineGroupNode ||
                                OPCExportNodes[id] is OPCExportMachinePartNode ||
                                OPCExportNodes[id] is OPCExportMachineStateNode)
                            {
                                continue;
                            }
                        }

                        var alarmNodeTuple = this.MergeAlarmsToOPCAlarms(alarms, id);

                        alarmNodeTuple.Item1.Id = id;
                        alarmNodeTuple.Item2.Id = id;

                        if (!SystemAlarmValues[id].Equals(alarmNodeTuple.Item2))
                        {
                            SystemAlarmValues[id] = alarmNodeTuple.Item2;
                            OPCExportNodes[id].SystemAlarmNode = alarmNodeTuple.Item2;

                            publishingSystemAlarms.Add(SystemAlarmValues[id]);
                        }

                        if (!AlarmValues[id].Equals(alarmNodeTuple.Item1))
                        {
                            AlarmValues[id] = alarmNodeTuple.Item1;
                            OPCExportNodes[id].AlarmNode = alarmNodeTuple.Item1;
                            alarmNodes.Add(AlarmValues[id]);
                        }
                    }
                    SendAlarmsToOpcHosts(publishingSystemAlarms, alarmNodes);
                }
                catch (Exception e)
                {
                    log.Error("An error occured while sending artifical empty alarms", e);
                }
            }
        }
        private void ProcessOPCChanged(Dictionary<string, string> opcHostEntries)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("ProcessOPCChanged"))
            {
                // Compares the new host configuration with the current one. Example: current
                // A:5000 and B:5001, new A:5000, B:5002 and C:5003 close B, then connect B on 5002
                // and C on 5003, leaving A untouched.
                log.Info(string.Format("({0}) Notify OPC Export configuration modification. {1}", PlantName, DateTime.UtcNow));
                var removedKeys = new List<string>();
                var remainingKeys = opcHostEntries.Keys.ToList();

                // A host whose port changed is closed and dropped, and since its key stays among the
                // remaining ones, it is connected again with the new port below.
                foreach (var key in opcHosts.Keys)
                {
                    if (remainingKeys.Contains(key))
                    {
                        if (opcHostEntries[key] != opcHosts[key])
                        {
                            removedKeys.Add(key);
                        }
                        else
                        {
                            remainingKeys.Remove(key);
                        }
                    }
                    else
                    {
                        removedKeys.Add(key);
                    }
                }

                // The new dictionary is kept by reference and becomes the host list that later
                // comparisons and Dispose use.
                opcHosts = opcHostEntries;

                if (removedKeys.Any())
                {
                    List<string> keysToRemove = new List<string>();
                    foreach (var removedKey in removedKeys)
                    {
                        try
                        {
                            // A removed host without a client throws here; the error is logged and
                            // the other hosts are still closed.
                            var client = this.OpcClients[removedKey];
                            this.log.Debug("(" + this.PlantName + ") Closing OPC Server <" + removedKey + ">");
                            client.RequestForAllMeasurementValues -= new EventHandler(OpcClient_RequestForAllMeasurementValues);
                            client.Close();
                            keysToRemove.Add(removedKey);
                        }
                        catch (Exception e)
                        {
                            log.Error(e);
                        }
                    }
                    foreach (var key in keysToRemove)
                    {
                        this.OpcClients.Remove(key);
                    }
                }

                if (remainingKeys.Any())
                {
                    foreach (var remainingKey in remainingKeys)
                    {
                        // Each new or changed host gets its own client from the container, tied to
                        // this plant and wired to the full-resend request before connecting.
                        var client = unity.Resolve<IOpcExportClient>();
                        client.Plant = this.PlantName;
                        OpcClients.Add(remainingKey, client);
                        // The port text is parsed with int.Parse, so non-numeric text throws out
                        // of this method to the work loop's handler.
                        var port = int.Parse(opcHosts[remainingKey]);
                        this.log.Debug("(" + this.PlantName + ") Connecting Service <" + remainingKey + ">");
                        client.RequestForAllMeasurementValues += new EventHandler(OpcClient_RequestForAllMeasurementValues);
                        client.Connect(remainingKey, port);
                        client.DataDump = DataDump;
                    }
                    // Without a tree yet, the first connection triggers a full setup pass;
                    // otherwise only the namespace is resent, to every client including those
                    // already connected.
                    if (this.PlantRoot == null)
                    {
                        ProcessSetupChanged(PlantName);
                    }
                    else
                    {
                        this.SendSetupToOpcHosts();
                    }
                }

                // All cached samples and alarms go to every client, whether or not any host
                // changed.
                this.SendScalarsToOpcHosts(this.Values.Values.ToList());
                this.SendAlarmsToOpcHosts(this.SystemAlarmValues.Values.ToList(), this.AlarmValues.Values.ToList());
            }
        }

        /// <summary>
        /// Raised on the client's thread; the values are sent through the action queue, so they are
        /// never read while the work loop changes them.
        /// </summary>
        private void OpcClient_RequestForAllMeasurementValues(object sender, EventArgs e)
        {
            Action action = () =>
            {
                // The lists are copied when the action runs on the work loop, not when the client
                // raises the request.
                this.SendScalarsToOpcHosts(this.Values.Values.ToList());
                this.SendAlarmsToOpcHosts(this.SystemAlarmValues.Values.ToList(), this.AlarmValues.Values.ToList());
            };
            this.Actions.Enqueue(action);
            this.SignalNewWork.Set();
        }

        private void ExtractValuesOpcExportTree(OPCExportBaseNode node)
        {
            // Walks the tree depth first, registering each node and its alarm nodes by id and
            // creating a starting sample for measurement and machine nodes. A repeated id in the
            // tree throws from Dictionary.Add. The type checks are exact, so subclasses of those
            // two node types get no sample.
            using (ThreadContext.Stacks[LogConstants.Method].Push("ExtractValuesOPCExportTree"))
            {
                if (node == null)
                {
                    return;
                }

                // Every starting sample carries this early time stamp, so any real sample passes
                // the newer-or-equal check in UpdateOpcScalarValues.
                DateTime initialTimestamp = new DateTime(1950, 1, 1, 13, 37, 0);

                this.OPCExportNodes.Add(node.Id, node);

                this.log.Debug(string.Format("({0}) Extracting Node Properties from Node {1} <{2}>",this.PlantName, node.Caption, node.Id));

                this.AlarmValues.Add(node.Id, node.AlarmNode);
                this.SystemAlarmValues.Add(node.Id, node.SystemAlarmNode);

                if (typeof(OPCExportMeasurementNode) == node.GetType())
                {
                    var meas = node as OPCExportMeasurementNode;
                    if (meas == null)
                    {
                        return;
                    }

                    this.Values.Add(meas.Id, new OPCSampleValue()
                    {
                        Id = meas.Id,
                        Quality = OPCQuality.NotInitialized,
                        Value = notInitializedValue,
                        Timestamp = initialTimestamp
                    });
                }
                else if (typeof(OPCExportMachineNode) == node.GetType())
                {
                    var machine = node as OPCExportMachineNode;
                    if (machine == null)
                    {
                        return;
                    }

                    string runningString = string.Empty;

                    // Machine samples start in state 3, named from the mapping when it has that
                    // key, otherwise Running.
                    if (MachineStateValueNameMapping.ContainsKey(3))
                    {
                        runningString = MachineStateValueNameMapping[3];
                    }
                    else
                    {
                        runningString = "Running";
                    }

                    ListOfMachineIds.Add(machine.Id);

                    this.Values.Add(machine.Id, new OPCMachineStateValue()
                    {
                        Id = machine.Id,
                        MachineState = runningString,
                        Timestamp = initialTimestamp,
                        Value = 3 // Machine Running
                    });
                }

                if (node.Children.Any())
                {
                    foreach (var item in node.Children)
                    {
                        ExtractValuesOpcExportTree(item);
                    }
                    return;
                }
            }
        }

        private void UpdateOpcMeasurementValues(IEnumerable<uint> nodeIds)
        {
            // Converts the ids to int and forwards them to the int overload, which does the
            // reading and sending.
            var intIds = new List<int>();
            foreach (var nodeId in nodeIds)
            {
                intIds.Add((int)nodeId);
            }
            this.UpdateOpcMeasurementValues(intIds);
        }
        private void UpdateOpcMeasurementValues(IEnumerable<int> nodeIds)
        {
            // Waits at most about five seconds, one second per try, for compression to report
            // Started, then carries on and reads regardless.
            int tries = 5;
            try
            {
                // The status is checked before the counter, so with compression already started no
                // sleep happens, and otherwise at most five one-second sleeps pass.
                while (CompressionService.GetCompressionStatusOfPlant(PlantName) != CompressionStatus.Started && tries-- > 0)
                {
                    System.Threading.Thread.Sleep(1000);
                }

                List<ScalarEntity> sampleFromCompression = new List<ScalarEntity>();
                List<int> missingSampleIds = new List<int>();

                try
                {
                    // Compression is queried once per chunk from Partition(30); the results are
                    // converted to scalar entities and collected.
                    foreach (var chunk in nodeIds.Partition(30))
                    {
                        var compressionMeasuerements = CompressionService.GetLastMeasurementValue(PlantName, chunk).ToList().ConvertMeasurementIdToScalarEntities(this.log);
                        sampleFromCompression.AddRange(compressionMeasuerements);
                    }

                    // Ids with no returned sample. If any chunk fails this stays empty, but
                    // samples already collected are still applied below.
                    missingSampleIds = nodeIds.Except(sampleFromCompression.Select(s => s.NodeKeyId)).ToList();
                }
                catch (Exception e)
                {
                    string message = nodeIds.Aggregate(string.Format("Count: {0}|", nodeIds.Count()), (sum, id) => { return sum = sum + id.ToString() + " / "; });
                    log.Error(message);
                    log.Error(e);
                }
                var changedList = new List<OPCSampleValue>();

                foreach (var scalarValue in sampleFromCompression)
                {
                    if (scalarValue != null)
                    {
                        this.UpdateOpcScalarValues(this.PlantName, changedList, scalarValue);
                    }
                }

                // Only machine nodes are refreshed without a sample: their stored value and time
                // stamp are re-applied, which recomputes quality and the state name. Measurement
                // nodes without a sample keep their current value.
                foreach (var nodeId in missingSampleIds)
                {
                    if (ListOfMachineIds.Contains((uint)nodeId) && Values.ContainsKey((uint)nodeId))
                    {
                        UpdateOpcScalarValues(PlantName, changedList, new ScalarEntity { NodeKeyId = nodeId, Value = Values[(uint)nodeId].Value, TimeStamp = Values[(uint)nodeId].Timestamp });
                    }
                }

                this.SendScalarsToOpcHosts(changedList);
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }


        private void UpdateOpcScalarValues(string plant, List<OPCSampleValue> changedList, ScalarEntity scalarValue)
        {
            // Applies one sample to its node's cached value. Older samples are dropped. An invalid
            // sample keeps the stored value but moves the time stamp and refreshes quality.
            // Example: stored NaN, a later sample below the invalid limit and no active system
            // alarm leave NaN, advance the time stamp and give NotInitialized.
            uint nodekeyId = (uint)scalarValue.NodeKeyId;

            if (this.Values.ContainsKey(nodekeyId))
            {
                OPCSampleValue value = this.Values[nodekeyId];
                OPCExportBaseNode node = this.OPCExportNodes[nodekeyId];
                // Equal time stamps pass, so re-applying a stored sample still recomputes its
                // quality.
                if (value.Timestamp <= scalarValue.TimeStamp)
                {
                    if (!IsInvalid(scalarValue.Value))
                    {
                        value.Value = scalarValue.Value;
                    }
                    if (typeof(OPCMachineStateValue) == value.GetType())
                    {
                        // The value is cast to int for the name lookup; a number missing from the
                        // mapping gets a name that reports the plant and the unknown state.
                        int machineState = (int)(value.Value);
                        value.Quality = this.GetOpcQuality(node.SystemAlarmNode);
                        (value as OPCMachineStateValue).MachineState = this.MachineStateValueNameMapping.ContainsKey(machineState) ? this.MachineStateValueNameMapping[machineState] : string.Format("({0}) Unknown Machinestate: <{1}>", this.PlantName, machineState);
                    }
                    value.Timestamp = scalarValue.TimeStamp;

                    if (node != null)
                    {
                        var alarmQuality = this.GetOpcQuality(node.SystemAlarmNode);

                        // NaN means no real value was applied yet; it only shows as NotInitialized
                        // while no system alarm is active, otherwise the alarm's bad quality wins.
                        if (IsNotInitialized(value.Value) && alarmQuality == OPCQuality.GOOD)
                        {
                            value.Quality = OPCQuality.NotInitialized;
                            this.log.WarnFormat("<{0}> Setting Node <{1}>  Quality to {2} (Value {3})", plant, nodekeyId, value.Quality, value.Value);
                        }
                        else
                        {
                            value.Quality = alarmQuality;
                            this.log.WarnFormat("<{0}> Setting Node <{1}>  Quality to {2} (Value {3})", plant, nodekeyId, value.Quality, value.Value);
                        }


                        changedList.Add(value);
                    }
                    else
                    {
                        this.log.ErrorFormat("({0}) Could not find node id <{1}> in plant <{2}", this.PlantName, nodekeyId, plant);
                    }
                }
            }
            else
            {
                this.log.Debug(string.Format("({0}) Unknown Nodekey Id <{1}> in Plant {2}.", this.PlantName, nodekeyId, plant));
            }
        }
        /// <summary>
        /// Values of -1e36 and below are invalid, and so is the configured custom invalid value (its
        /// default of -1e37 is below the threshold anyway).
        /// </summary>
        private bool IsInvalid(double value)
        {
            // The custom value only matters when configured above the limit; a default at or below
            // the limit is already caught by the first test.
            return value <= GlobalConstants.InvalidValueLimit || value == this.customInvalidValue;
        }
        private bool IsNotInitialized(double value)
        {
            return double.IsNaN(value);
        }

        private void DownPropagate(List<OPCExportBaseNode> changedList, OPCExportBaseNode node, AlarmValue value)
        {
            // Copies the state and time of a connection-loss or system alarm to the same alarm on
            // the node and each descendant, recomputing limit alarm quality and adding each
            // visited node to changedList. Children are added here and by their own call, so
            // callers remove repeats with Distinct.
            AlarmValue changedAlarmValue = null;
            switch (value.Alarm)
            {
                case OPCAlarmType.DataConnectionLost:
                    changedAlarmValue = node.SystemAlarmNode.DataConnectionLost;
                    break;
                case OPCAlarmType.CvmSystemAlarm:
                    changedAlarmValue = node.SystemAlarmNode.CVMSystemAlarm;
                    break;
                default:
                    // Failed Sensor depents on the last data connection --> Do not pass on invalidity through alarms
                    return;
            }
            // Callers pass the starting node's own alarm value, so for that node this writes the
            // value onto itself and only descendants actually change.
            changedAlarmValue.State = value.State;
            changedAlarmValue.LastChange = value.LastChange;

            if (OPCExportNodes.ContainsKey(node.Id))
            {
                OPCExportNodes[node.Id].AlarmNode.Quality = this.GetOpcQuality(node.SystemAlarmNode);
                changedList.Add(OPCExportNodes[node.Id]);
            }

            if (AlarmValues.ContainsKey(node.Id))
            {
                AlarmValues[node.Id].Quality = this.GetOpcQuality(node.SystemAlarmNode);
            }

            foreach (var item in node.Children)
            {
                changedList.Add(item);
                this.DownPropagate(changedList, item, value);
            }
        }
        private OPCQuality GetOpcQuality(OPCSystemAlarmNode systemAlarmNode)
        {
            // Good when SomeAreActive reports no active system alarm, bad otherwise; there is no
            // in-between quality.
            if (!systemAlarmNode.SomeAreActive())
            {
                return OPCQuality.GOOD;
            }
            return OPCQuality.BAD;
        }
        #endregion

        #region Send to OpcHosts
        private void SendSetupToOpcHosts()
        {
            // Sends whatever PlantRoot is at this moment, as the namespace for its structure id,
            // to every client; a failure for one client is logged and the others still receive it.
            using (ThreadContext.Stacks[LogConstants.Method].Push("SendSetupToOpcHosts"))
            {
                this.log.Debug(string.Format("({0}) Sending new setup to Host <{1}>", this.PlantName, this.PlantRoot.StructureId));
                try
                {
                    if (this.DataDump)
                    {
                        try
                        {
                            this.PlantRoot.ToFile(PlantName + "_" + this.SendSetupCallCount++ + ".xml");
                        }
                        catch (Exception e)
                        {
                            this.log.Error(e);
                        }
                    }

                    foreach (var client in this.OpcClients.Values)
                    {
                        try
                        {
                            client.SendNamespace(this.PlantRoot.StructureId, this.PlantRoot.ToBytes());
                        }
                        catch (Exception e)
                        {
                            this.log.Error(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    this.log.Error(e);
                }
            }
        }
        private void SendScalarsToOpcHosts(List<OPCSampleValue> samples)
        {
            // Splits the batch by exact type: machine state samples go through SendMachinestate,
            // the rest through SendData, each to every client. Example: three measurements and one
            // machine give one SendMachinestate call with one item and one SendData call with
            // three, per client.
            using (ThreadContext.Stacks[LogConstants.Method].Push("SendScalarsToOpcHosts"))
            {
                this.log.Debug(string.Format("Sending {0} new scalars to opc host", samples.Count));
                try
                {
                    if (!samples.Any())
                    {
                        return;
                    }

                    var machineStates = samples.Where(item => item.GetType() == typeof(OPCMachineStateValue)).ToList();
                    if (machineStates.Any())
                    {
                        this.log.Info(string.Format("Sending {0} new machine states to opc host", machineStates.Count()));
                        foreach (var machineState in machineStates)
                        {
                            this.log.Info(machineState);
                        }

                        foreach (var client in this.OpcClients.Values)
                        {
                            try
                            {
                                client.SendMachinestate(this.PlantRoot.StructureId, machineStates.Cast<OPCMachineStateValue>().ToArray());
                            }
                            catch (Exception e)
                            {
                                this.log.Error(e);
                            }
                        }

                        // When every sample was a machine state, this leaves an empty list and
                        // SendData below still gets an empty array.
                        samples = samples.Except(machineStates).ToList();
                    }

                    this.log.Info(string.Format("Sending {0} new scalars to opc host", samples.Count()));
                    foreach (var item in samples)
                    {
                        this.log.Info(item);
                    }

                    foreach (var client in this.OpcClients.Values)
                    {
                        try
                        {
                            client.SendData(this.PlantRoot.StructureId, samples.ToArray());
                        }
                        catch (Exception e)
                        {
                            this.log.Error(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    this.log.Error(e);
                }
            }
        }
        private void SendAlarmsToOpcHosts(IEnumerable<OPCSystemAlarmNode> systemAlarms, IEnumerable<OPCAlarmNode> alarmNodes)
        {
            // Limit alarm nodes go to every client as given. System alarms are narrowed to ids
            // that have a sample and then to non-machine ids, so only measurement nodes' system
            // alarms are sent. Both filters are lazy and run again for each client and each count.
            using (ThreadContext.Stacks[LogConstants.Method].Push("SendAlarmsToOpcHosts"))
            {
                try
                {
                    systemAlarms = systemAlarms.Where(alarm => ListOfMeasurementIds.Contains((int)alarm.Id));
                    foreach (var client in this.OpcClients.Values)
                    {
                        try
                        {
                            // An empty set of limit alarms skips the send for this client, but the
                            // system alarm send below is still tried.
                            if (alarmNodes.Any())
                            {
                                client.SendAlarm(this.PlantRoot.StructureId, alarmNodes.ToArray());
                            }
                        }
                        catch (Exception e)
                        {
                            this.log.Error(e);
                        }

                        try
                        {
                            if (systemAlarms.Any())
                            {
                                if (log.IsInfoEnabled)
                                {
                                    log.Info(string.Format("Sending {0} system alarms", systemAlarms.Count()));
                                    foreach (var alarm in systemAlarms)
                                    {
                                        log.Info(alarm);
                                    }
                                }
                                client.SendSystemAlarm(this.PlantRoot.StructureId, systemAlarms.Where(item => !ListOfMachineIds.Contains(item.Id)).ToArray());
                            }
                        }
                        catch (Exception e)
                        {
                            this.log.Error(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    this.log.Error(e);
                }
            }
        }

        #endregion
    }
}
