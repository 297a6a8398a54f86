// A stand-in for the CVM MoD service (IMoDServer): a queue of requested node keys per CMM; Push adds to it, Pull hands
// it out and empties it, Clear empties it.
namespace NorsaVex.CVM.Stubs.CvmServices
{
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using NorsaVex.CVM.Services.Background.Shared;

    [ServiceContract(Name = "IMoDServer", Namespace = "http://tempuri.org/")]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class MoDService
    {
        private readonly Dictionary<string, List<MoDRequest>> queues = new Dictionary<string, List<MoDRequest>>();

        [OperationContract]
        public void Push(string cmmIdentifier, string[] nodekeys)
        {
            if (!queues.ContainsKey(cmmIdentifier))
            {
                queues[cmmIdentifier] = new List<MoDRequest>();
            }
            queues[cmmIdentifier].AddRange(nodekeys.Select(nodekey => new MoDRequest { NodeKey = nodekey }));
        }

        [OperationContract]
        public MoDRequest[] Pull(string cmmIdentifier)
        {
            var requests = queues.TryGetValue(cmmIdentifier, out var queue) ? queue.ToArray() : new MoDRequest[0];
            Clear(cmmIdentifier);
            return requests;
        }

        [OperationContract]
        public void Clear(string cmmIdentifier)
        {
            queues.Remove(cmmIdentifier);
        }
    }
}
