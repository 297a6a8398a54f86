namespace NorsaVex.CVM.Services.Background.Shared.Interfaces
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using NorsaVex.CVM.Common.Domain;

    /// <summary>
    /// The OPC export service's event contract; name and namespace are those the generated
    /// client's actions carry.
    /// </summary>
    [ServiceContract(Name = "IOPCExportEventService", Namespace = "http://tempuri.org/")]
    public interface IOPCExportEventService
    {
        [OperationContract]
        void ImportScalarValues(string plant, List<ScalarEntity> scalars);

        [OperationContract]
        void PingPong();

        [OperationContract]
        void ChangedAlarms(string plant, List<int> alarmIds);

        [OperationContract]
        void SetupChanged(string plant);
    }
}
