/*
 * Keeps one plant model per configured OPC export plant in a thread-safe dictionary keyed by plant
 * name, and keeps that set and each model's data in line with three inputs: the OPC export
 * configuration file, the admin server's plant list and the machine state names file. Intialize
 * builds the first set of models from the loaded configuration. Change events from the watchers
 * and the admin server then add, remove or update models through StartPlant, RemovePlant,
 * UpdateOpcData and UpdateMachineStateNames. The current configuration and the machine state
 * mapping are held in fields that each event replaces as a whole.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using OpcAddresses = System.Collections.Generic.Dictionary<string, string>;
using log4net;
using System;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Configuration;
using NorsaVex.CVM.Common.Core.Log;
using NorsaVex.CVM.Services.Background.Shared.Interfaces;
using NorsaVex.CVM.Common.Core.Exceptions;
using NorsaVex.CVM.Common.Core.Tools;
using System.IO;
using CommonServiceLocator;


namespace NorsaVex.CVM.Services.Background.OPCExport
{
    public class OPCExportPlantManager : IOPCExportPlantManager
    {
        private OpcExportConfiguration currentOpcConfiguration;

        /// <summary>
        /// Holds one live model per plant name. Event handlers and parallel loops read and change
        /// it, which is why a concurrent dictionary is used.
        /// </summary>
        private readonly ConcurrentDictionary<string, IOPCPlantModel> plantModels = new ConcurrentDictionary<string, IOPCPlantModel>();


        /// <summary>
        /// Replaced by a new dictionary on each reload rather than edited in place. Models that
        /// received the old instance keep it until UpdateMachineStateNames hands them the new one.
        /// </summary>
        private Dictionary<int, string> MachineStateMapping = new Dictionary<int, string>();

        ILog log = LogManager.GetLogger(typeof(OPCExportPlantManager));

        private readonly IUnityContainer container;

        public OPCExportPlantManager(IUnityContainer unity)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("OPCExportPlantManager"))
            {
                log.Debug("Constructor Begin");
                container = unity;
                // The configuration loaded here is the baseline that later file-change events
                // compare against.
                currentOpcConfiguration = OpcExportConfiguration.LoadConfiguration();
                
                OpcConfigurationFileWatcher.ConfigurationFileChanged -= FileWatcher_OnCfgFileChanged;
                OpcConfigurationFileWatcher.ConfigurationFileChanged += FileWatcher_OnCfgFileChanged;
                AdminService.PlantListChanged += AdminService_PlantListChanged;

                // The reader must be set before GetMachineStateMapping runs at the end of the
                // constructor, because that method reads through it.
                MachineStateNamesReader = unity.Resolve<IMachineStateNamesReader>();
                MachineStateNamesFileWatcher = unity.Resolve<IFileWatcher>();
                MachineStateNamesFileWatcher.Initialize(GlobalConstants.PathToMachineStateNamesConfiguration);
                MachineStateNamesFileWatcher.OnFileChanged += MachineStateNamesFileWatcher_OnFileChanged;
                MachineStateMapping = GetMachineStateMapping();
                log.Debug("Constructor End");
            }


        }


        /// <summary>
        /// Only removes models whose plant no longer exists on the admin server. Plants that appear
        /// there are added only when the OPC configuration changes, through StartPlant. Names are
        /// collected first and removed in a second loop, so the dictionary is not changed while it
        /// is being enumerated.
        /// </summary>
        void AdminService_PlantListChanged(object sender, EventArgs e)
        {
            var plants = AdminService.GetAllPlantNames();
            List<IOPCPlantModel> removePlants = new List<IOPCPlantModel>();
            foreach (var plantModel in plantModels)
            {
                if (!plants.Contains(plantModel.Key))
                {
                    removePlants.Add(plantModel.Value);
                }
            }

            foreach (var plant in removePlants)
            {
                RemovePlant(plant.PlantName);
            }
        }

        /// <summary>
        /// Waits 100 ms before reading the file again, then gives every current model the new
        /// mapping, so all models share the same reloaded dictionary.
        /// </summary>
        void MachineStateNamesFileWatcher_OnFileChanged(object sender, FileSystemEventArgs e)
        {
            Thread.Sleep(100);
            try
            {
                MachineStateMapping = GetMachineStateMapping();
                foreach (var plantModel in plantModels)
                {
                    plantModel.Value.UpdateMachineStateNames(MachineStateMapping);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies the configured names into a new dictionary keyed by state number. Dictionary.Add
        /// throws ArgumentException if the reader yields the same number twice.
        /// </summary>
        private Dictionary<int, string> GetMachineStateMapping()
        {
            var states = MachineStateNamesReader.ReadConfiguredMachineStateNames();
            var ret = new Dictionary<int, string>();

            foreach (var s in states)
            {
                ret.Add(s.Key, s.Value);
            }
            return ret;
        }
        /// <summary>
        /// Takes the container from the service locator, so the class can also be created without
        /// an injected container.
        /// </summary>
        public OPCExportPlantManager()
            : this(ServiceLocator.Current.GetInstance<IUnityContainer>())
        {
        }

        /// <summary>
        /// Unsubscribes the configuration and machine state file handlers when the object is
        /// finalized.
        /// </summary>
        ~OPCExportPlantManager()
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("~OPCExportPlantManager"))
            {
                OpcConfigurationFileWatcher.ConfigurationFileChanged -= FileWatcher_OnCfgFileChanged;
                MachineStateNamesFileWatcher.OnFileChanged -= MachineStateNamesFileWatcher_OnFileChanged;
            }
        }

        /// <summary>
        /// These three properties resolve from the container on every access, so each use goes
        /// through Unity again instead of a cached reference.
        /// </summary>
        IConfigurationFileWatcher<OpcExportConfiguration> OpcConfigurationFileWatcher { get { return container.Resolve<IConfigurationFileWatcher<OpcExportConfiguration>>(); } }
        IConfigurationProvider<OpcExportConfiguration> OpcExportConfiguration { get { return container.Resolve<IConfigurationProvider<OpcExportConfiguration>>(); } }
        IAdminServer AdminService { get { return container.Resolve<IAdminServer>(); } }

        IFileWatcher MachineStateNamesFileWatcher { get; set; }

        IMachineStateNamesReader MachineStateNamesReader { get; set; }
        /// <summary>
        /// The configuration passed with the event is discarded and loaded again through the
        /// provider. Added plants are started one after another, while removed plants are disposed
        /// in parallel.
        /// </summary>
        private void FileWatcher_OnCfgFileChanged(OpcExportConfiguration opcExpCfg)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("FileWatcher_OnCfgFileChanged"))
            {
                opcExpCfg = OpcExportConfiguration.LoadConfiguration();

                log.Debug(String.Format("Plants Count new {0} old {1}", opcExpCfg.Plants.Count, currentOpcConfiguration.Plants.Count));

                // CompareOpcServiceHosts only checks that every key of its first argument exists
                // in the second with the same value. Running it in both directions makes the
                // result true only when both sides have the same keys and values.
                bool isOpcDestinationEqual = CompareOpcServiceHosts(currentOpcConfiguration, opcExpCfg)
                    &&  CompareOpcServiceHosts(opcExpCfg, currentOpcConfiguration);

                bool isPlantsEqual = CompareOpcExportPLants(currentOpcConfiguration, opcExpCfg);

                log.Debug(string.Format("Configuration file changed. Detected changes in OPC Export Destinations ({0}) or selected plants ({1})",
                        !isOpcDestinationEqual,
                        !isPlantsEqual));

                // The field must be updated before StartPlant runs below, because StartPlant reads
                // the OPC addresses from it. Newly added plants therefore get the new
                // destinations.
                currentOpcConfiguration = opcExpCfg;

                if (!isPlantsEqual)
                {
                    var removePlants = new List<string>();
                    foreach (var plantName in plantModels.Keys)
                    {
                        if (!opcExpCfg.Plants.Contains(plantName))
                        {
                            removePlants.Add(plantName);
                        }
                    }

                    var addPlants = new List<string>();
                    foreach (var plant in opcExpCfg.Plants)
                    {
                        if (!plantModels.Keys.Contains(plant))
                        {
                            addPlants.Add(plant);
                        }
                    }

                    // Joins the names as "A, B, " and trims the trailing comma and space, giving
                    // "A, B", or an empty string when the list is empty.
                    log.Debug("List of plants to remove: " + removePlants.Aggregate("", (result, appendee) => result = result + appendee + ", " ).TrimEnd(new char[] { ',', ' ' }));
                    log.Debug("List of plants to add: " + addPlants.Aggregate("", (result, appendee) => result = result + appendee + ", ").TrimEnd(new char[] { ',', ' ' }));


                    Parallel.ForEach(removePlants, plant =>
                    {
                        RemovePlant(plant);

                    });

                    foreach (var plant in addPlants)
                    {
                        StartPlant(plant);
                    }
                }

                if (!isOpcDestinationEqual)
                {

                    // This also reaches models that StartPlant has just created, so they receive
                    // the same addresses a second time.
                    foreach (var plantModel in plantModels)
                    {
                        plantModel.Value.UpdateOpcData(currentOpcConfiguration.OpcAddresses.ToDictionary());
                    }
                }
            }

        }

        /// <summary>
        /// Returns false at the first key of a that is missing in b or that maps to a different
        /// value. Otherwise it returns true. An empty a always returns true.
        /// </summary>
        private static bool CompareOpcServiceHosts(OpcExportConfiguration a, OpcExportConfiguration b)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("CompareOpcServiceHosts"))
            {
                var aOpcAddresses = a.OpcAddresses;
                var bOpcAddresses = b.OpcAddresses;
                bool areDictionariesEqual = true;
                foreach (var aValue in aOpcAddresses)
                {
                    KeyValuePairSeriable<string, string> bValue = null;
                    foreach (var item in bOpcAddresses)
                    {
                        if (item.Key == aValue.Key)
                        {
                            bValue = item;
                            break;
                        }
                    }
                    if (bValue != null)
                    {
                        if (aValue.Value != bValue.Value)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                }
                return areDictionariesEqual;
            }
        }

        /// <summary>
        /// Counts must match first. Then each plant of a removes its match from a copy of b, and
        /// the lists are equal only if nothing in the copy is left over. Example: a = [A, B], b =
        /// [B, C]. The counts match, A finds nothing, B removes B, C remains, so the result is
        /// false.
        /// </summary>
        private static bool CompareOpcExportPLants(OpcExportConfiguration a, OpcExportConfiguration b)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("CompareOpcExportPLants"))
            {
                if (a.Plants.Count != b.Plants.Count)
                {
                    return false;
                }
                var aPlants = a.Plants.Copy();
                var bPlants = b.Plants.Copy();
                foreach (var aPlant in aPlants)
                {
                    if (bPlants.Contains(aPlant))
                        bPlants.Remove(aPlant);
                }
                return bPlants.Count == 0;
            }
        }

        /// <summary>
        /// On a failed plant list query, it waits 10 s and calls itself with the counter reduced by
        /// one. Starting from 5, calls run with 5, 4, 3, 2, 1 and 0, so there are up to six
        /// attempts. The attempt with 0 logs the error and gives up without a model being created.
        /// </summary>
        public void Intialize(int failCounter = 5)
        {
            try
            {
                using (ThreadContext.Stacks[LogConstants.Method].Push("Intialize"))
                {
                    // Works on a local snapshot of the field, so a configuration change arriving
                    // during startup does not alter the plant list being iterated.
                    var currentOpcConfiguration = this.currentOpcConfiguration;
                    List<string> existingPlants = new List<string>();
                    try
                    {
                        existingPlants = AdminService.GetAllPlantNames();
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error while getting existing plants", ex);
                        Thread.Sleep(10000);
                        if (failCounter > 0)
                        {
                            Intialize(--failCounter);
                        }
                        return;
                    }
                    foreach (var configuredPlant in currentOpcConfiguration.Plants)
                    {
                        if (existingPlants.Contains(configuredPlant))
                        {
                            // Configured plants that the admin server does not know are logged and
                            // skipped, and only known plants get a model.
                            if (!plantModels.TryAdd(configuredPlant, container.Resolve<IOPCPlantModel>()))
                            {
                                log.Error("Could not create plant for OPC Export because it already exists.");
                            }
                        }
                        else
                        {
                            log.Error("Configured plant <" + configuredPlant + "> does not exist. Check OPC Export Configuration in Compass Commander.");
                        }
                    }

                    // Models are initialized in parallel, each with the machine state names first
                    // and then Initialize. Unlike StartPlant, this loop does not call
                    // UpdateOpcData or AttachToServiceEvents. AttachToEvents performs the
                    // attaching for every model.
                    Parallel.ForEach(plantModels, (item) =>
                    {
                        string key = item.Key;
                        IOPCPlantModel plantModel = item.Value;
                        log.Debug("Initializing Plant <" + key + ">");
                        log.Debug("Updating Machine State Names in <" + key + ">");
                        plantModel.UpdateMachineStateNames(MachineStateMapping);
                        log.Debug("Calling Initialize for <" + key + ">");
                        plantModel.Initialize(key);
                        log.Debug("Completed Initializing for <" + key + ">");
                    });

                    // Remove Configuration files for which we do not have plants
                    var machineConfigFiles = Directory.EnumerateFiles(GlobalConstants.PathToOpcExportServiceDirectory);
                    // Every file in the service directory except the main configuration file is
                    // deleted unless its full path contains some plant name as a substring.
                    // Example: a plant named "Line1" also keeps a file named "Line10.xml".
                    foreach (var filename in machineConfigFiles)
                    {
                        if (filename == GlobalConstants.PathToOpcExportServiceConfigFile)
                            continue;
                        if (!plantModels.Keys.Any(plant => filename.Contains(plant)))
                        {
                            try
                            {
                                File.Delete(filename);
                            }
                            catch (Exception e) { log.Error("Failed to remove file: " + filename, e); }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any other failure during startup is logged and not rethrown, so the manager may
                // be left with only part of the models initialized.
                log.Error("Error while initializing OPC Plant Export.", e);
            }
        }

        /// <summary>
        /// Starts the plant.
        /// </summary>
        /// <param name="plant">The plant.</param>
        public void StartPlant(string plant)
        {

            using (ThreadContext.Stacks[LogConstants.Method].Push("StartPlant"))
            {
                // A null or empty name is logged and ignored before anything is resolved.
                if (string.IsNullOrEmpty(plant))
                {
                    log.Error("Invalid plant name <" + plant + ">");
                    return;
                }
                IOPCPlantModel plantModel = container.Resolve<IOPCPlantModel>();
                var plants = AdminService.GetAllPlantNames();
                if (!plants.Contains(plant))
                {
                    log.ErrorFormat("Configured plant <" + plant + "> does not exist. Check OPC Export Configuration in Compass Commander.");
                    return;
                }
                // The model is added to the dictionary before it is initialized, so other handlers
                // may see it while the following steps are still running. If the name already
                // exists, the newly resolved model is discarded.
                if (!plantModels.TryAdd(plant, plantModel))
                {
                    log.ErrorFormat("Could not add plant <{0}> because it already exists.", plant);
                    return;
                }
                log.Debug("Starting plant <" + plant + ">");

                // Runs in this order: machine state names, then OPC destinations from the current
                // configuration, then Initialize with the plant name, then subscription to service
                // events.
                plantModel.UpdateMachineStateNames(MachineStateMapping);
                plantModel.UpdateOpcData(currentOpcConfiguration.OpcAddresses.ToDictionary()); ;
                plantModel.Initialize(plant);

                plantModel.AttachToServiceEvents();
            }
        }

        /// <summary>
        /// Stops the plant.
        /// </summary>
        /// <param name="plant">The plant.</param>
        public void RemovePlant(string plant)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("RemovePlant"))
            {
                log.Debug("Stopping plant <" + plant + ">");
                IOPCPlantModel model = null;
                // Returns without error when the plant has no model, so repeated or concurrent
                // removals of the same name are harmless. The model is disposed only after it has
                // left the dictionary.
                if (!plantModels.TryRemove(plant, out model))
                {
                    return;
                }
                if (model == null)
                    return;
                model.Dispose();
            }
        }

        /// <summary>
        /// Attaches the events.
        /// </summary>
        public void AttachToEvents()
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("AttachToEvents"))
            {
                // Subscribes every model currently in the dictionary. Calling it again subscribes
                // the same models again, including those StartPlant has already attached.
                foreach (var plantModel in plantModels.Values)
                {
                    plantModel.AttachToServiceEvents();
                }
            }
        }

    }
}
