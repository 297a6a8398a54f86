/*
 * Forwards the MoD service's push, pull and clear operations through ClientBase, which supplies
 * the shared proxy, the locking and the retries.
 */
using System.Collections.Generic;
using System.Linq;
using NorsaVex.CVM.Services.Background.Shared;
using NorsaVex.CVM.Services.Background.Shared.Interfaces;

namespace NorsaVex.CVM.Common.BackgroundClients
{
    public class MoDServer : ClientBase<MoDService.MoDServerClient>, IMoDServer
    {
        public MoDServer()
            : base("NorsaVex.CVM.Services.Background.MoD.MoDService")
        {
        }


        public void Push(string cmmIdentifier, List<string> nodekeys)
        {
            // The list is copied to an array for the proxy call, which is started without waiting
            // for its result.
            ExecuteActionOnClient(client => client.PushAsync(cmmIdentifier, nodekeys.ToArray()));
        }

        public List<MoDRequest> Pull(string cmmIdentifier)
        {
            // Yields null, not an empty list, when the call still fails after all retries.
            return ExecuteFunctionOnClient(client => client.Pull(cmmIdentifier).ToList());
        }

        public void Clear(string cmmIdentifier)
        {
            ExecuteActionOnClient(client => client.ClearAsync(cmmIdentifier));
        }

        protected override MoDService.MoDServerClient CreateClient()
        {
            return new MoDService.MoDServerClient();
        }
    }
}
