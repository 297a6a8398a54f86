/*
 * Thin client for the supervisor service that starts and stops the CVM services, changes their
 * start mode and order, reads their states and switches the service check on or off. Each method
 * logs the call and forwards it through the base class's ExecuteFunctionOnClient or
 * ExecuteActionOnClient. The proxy is built with its default constructor, so unlike the
 * compression client it passes no callback object.
 */
using System.Collections.Generic;
using System.Linq;
using NorsaVex.CVM.Common.Core.Configuration;
using SupervisorServiceClient = NorsaVex.CVM.Common.BackgroundClients.SuperVisor.SupervisorServiceClient;
using NorsaVex.CVM.Services.Background.Shared.Interfaces;

namespace NorsaVex.CVM.Common.BackgroundClients
{
    public class SuperVisorClient : ClientBase<SupervisorServiceClient>, ISupervisorService
    {
        public SuperVisorClient()
            : base("NorsaVex.CVM.Program.Application.SuperVisor")
        {
        }

        protected override SupervisorServiceClient CreateClient()
        {
            return new SupervisorServiceClient();
        }

        public bool StartCvmServices()
        {
            log.DebugFormat("Calling StartCvmServices");
            return ExecuteFunctionOnClient(connection => connection.StartCvmServices());
        }

        public bool StopCvmServices()
        {
            log.DebugFormat("Calling StopCvmServices");
            return ExecuteFunctionOnClient(connection => connection.StopCvmServices());
        }

        public bool CvmServicesStarted()
        {
            log.DebugFormat("Calling CvmServicesStarted");
            return ExecuteFunctionOnClient(connection => connection.CvmServicesStarted());
        }

        public void ChangeStartMode(string service, WinServiceStartMode mode)
        {
            log.DebugFormat("Calling ChangeStartMode: {0} changing to {1}", service, mode);
            ExecuteActionOnClient(connection => connection.ChangeStartMode(service, mode));
        }

        public void ChangeStartOrder(string service, int order)
        {
            log.DebugFormat("Calling ChangeStartOrder: {0} changing to {1}", service, order);
            ExecuteActionOnClient(connection => connection.ChangeStartOrder(service, order));
        }

        public List<WinServiceInformation> GetServiceStates()
        {
            log.Debug("Calling GetServiceStates");
            var result = ExecuteFunctionOnClient(connection => connection.GetServiceStates());
            // A null reply becomes an empty array, so callers always get a list, possibly empty,
            // never null.
            if (result == null)
            {
                result = new WinServiceInformation[0];
            }
            return result.ToList();
        }

        public bool ServiceCheckActive()
        {
            log.Debug("Calling ServiceCheckActive");
            return ExecuteFunctionOnClient(connection => connection.ServiceCheckActive());
        }

        public void SetServiceCheck(bool newState)
        {
            log.DebugFormat("Calling SetServiceCheck: Setting to {0}", newState);
            ExecuteActionOnClient(connection => connection.SetServiceCheck(newState));
        }
    }
}
