using System.Collections.Generic;
using NorsaVex.CVM.Common.Core.Configuration;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Log;
using NorsaVex.CVM.Common.Core.Tools;
using log4net;
using Unity;
using CommonServiceLocator;

namespace NorsaVex.CVM.Services.Background.OPCExport
{
    /// <summary>
    /// Holds the OPC export state of one plant, identified by its name and a structure id that is
    /// sent along with namespace and data messages.
    /// </summary>
    public interface IOPCPlantModel
    {
        string PlantName { get; }

        ulong StructureId { get; }

        /// <summary>
        /// Initializes the specified plant.
        /// NOT threadsafe.
        /// This method should not be callable concurrently.
        /// The caller is responsible for preventing multiple simultaneous
        /// calls.
        /// </summary>
        /// <param name="plant">The plant.</param>
        void Initialize(string plant);

        /// <summary>
        /// Updates the opc data.
        /// </summary>
        /// <param name="opcHostEntries">The opc host entries.</param>
        void UpdateOpcData(Dictionary<string, string> opcHostEntries);

        /// <summary>
        /// Replaces the machine state names used for export, keyed by machine state number.
        /// </summary>
        void UpdateMachineStateNames(Dictionary<int, string> machineStates);

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Attaches to service events.
        /// </summary>
        void AttachToServiceEvents();
    }
}
