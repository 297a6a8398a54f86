// A stand-in for the CVM status service (IStatusService): it answers, as the connected clients, those that registered
// or sent a heartbeat to the admin or compression stand-in, each with its last contact.
namespace NorsaVex.CVM.Stubs.CvmServices
{
    using System.Linq;
    using System.ServiceModel;
    using NorsaVex.CVM.Services.Background.Shared;

    [ServiceContract(Name = "IStatusService", Namespace = "http://tempuri.org/")]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class StatusService
    {
        [OperationContract]
        public Token[] GetConnectedClients()
        {
            return Program.SeenClients.Select(client => new Token { Id = client.Key, LastContact = client.Value }).ToArray();
        }
    }
}
