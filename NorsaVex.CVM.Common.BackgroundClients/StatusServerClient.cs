/*
 * Client that asks the status service for its connected clients. The single query is forwarded
 * through the base to the StatusServiceClient that CreateClient builds.
 */
namespace NorsaVex.CVM.Common.BackgroundClients
{
    using System.Collections.Generic;
    using StatusServiceClient = NorsaVex.CVM.Common.BackgroundClients.StatusService.StatusServiceClient;
    using NorsaVex.CVM.Services.Background.Shared;
    using NorsaVex.CVM.Services.Background.Shared.Interfaces;

    public class StatusServerClient :
        ClientBase<StatusServiceClient>, IStatusService
    {
        public StatusServerClient()
            : base("NorsaVex.CVM.Services.Background.Status.StatusService")
        {
        }

        public IEnumerable<Token> GetConnectedClients()
        {
            // Returns the client's result as an IEnumerable without copying it.
            return ExecuteFunctionOnClient(client => client.GetConnectedClients());
        }

        protected override StatusServiceClient CreateClient()
        {
            return new StatusServiceClient();
        }
    }
}
