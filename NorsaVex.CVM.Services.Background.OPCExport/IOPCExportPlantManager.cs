using NorsaVex.CVM.Common.Core.BaseClasses;
using NorsaVex.CVM.Common.Core.Configuration;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Log;
using NorsaVex.CVM.Common.Core.Tools;
using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
using Unity;
using System.Linq;

namespace NorsaVex.CVM.Services.Background.OPCExport
{
    /// <summary>
    /// Coordinates one OPC plant model per plant. Program calls Intialize when the communication
    /// service finishes init and AttachToEvents when it finishes start.
    /// </summary>
    public interface IOPCExportPlantManager
    {
        /// <summary>
        /// Intializes each plant with a new OPCPlantModel and starts it with the specified restart failure counter limiter.
        /// 
        /// At the end it attaches to the events.
        /// </summary>
        /// <param name="failureCounter"></param>
        void Intialize(int failureCounter = 5);

        /// <summary>
        /// Starts all OPC datedumps and event processing for a specific plant.
        /// </summary>
        void StartPlant(string plant);

        /// <summary>
        /// Removes a specific plant from the OPCPlantManager.
        /// 
        /// This means all OPC active events will be cancelled which would otherwise automatically restart the dedicated OPC processes.
        /// </summary>
        void RemovePlant(string plant);


        /// <summary>
        /// Subscribes to CVM service events for alarms and measurements in order to send live data in specific frequency.
        /// </summary>
        void AttachToEvents();
    }
}
