namespace NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Domain;

    public interface IMachineStateEntityConnector
    {
        /// <summary>Stores the machine states; returns the number of rows stored.</summary>
        int SaveMachineStateInDatabase(IConnection connection, IEnumerable<MachineStateEntity> machineStates);
    }
}
