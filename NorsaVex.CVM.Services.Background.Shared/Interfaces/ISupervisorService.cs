/*
 * Declares the supervisor's remote operations: starting and stopping the CVM services as a whole
 * and asking whether they run, changing one Windows service's start mode or start order, reading
 * the states of the services, and reading or setting whether the service check is active.
 */
namespace NorsaVex.CVM.Services.Background.Shared.Interfaces
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using NorsaVex.CVM.Common.Core.Configuration;

    /// <summary>
    /// The supervisor's service contract; name and namespace are those the generated client's
    /// actions carry.
    /// </summary>
    [ServiceContract(Name = "ISupervisorService", Namespace = "http://tempuri.org/")]
    public interface ISupervisorService
    {
        [OperationContract]
        bool StartCvmServices();

        [OperationContract]
        bool StopCvmServices();

        [OperationContract]
        bool CvmServicesStarted();

        /// <summary>
        /// The service is named by a plain string and nothing is returned, so a reply does not show
        /// whether the name matched any service.
        /// </summary>
        [OperationContract]
        void ChangeStartMode(string service, WinServiceStartMode mode);

        [OperationContract]
        void ChangeStartOrder(string service, int order);

        [OperationContract]
        List<WinServiceInformation> GetServiceStates();

        [OperationContract]
        bool ServiceCheckActive();

        [OperationContract]
        void SetServiceCheck(bool newState);
    }
}
