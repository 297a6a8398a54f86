/*
 * Shuts down a WCF proxy so that routine shutdown errors don't escape: a proxy that isn't faulted
 * is closed gracefully within one second, a faulted one is aborted, and a failed close falls back
 * to abort.
 */
using System;
using System.ServiceModel;

namespace NorsaVex.CVM.Common.BackgroundClients.Extensions
{
    public static class CommunicationObjectExtensions
    {
        public static void TryDispose(this ICommunicationObject serviceProxy)
        {
            if (serviceProxy == null)
            {
                return;
            }
            try
            {
                if (serviceProxy.State != CommunicationState.Faulted)
                {
                    // Close on a faulted channel would throw, hence the state check.
                    serviceProxy.Close(new TimeSpan(0, 0, 0, 1));
                }
                else
                {
                    serviceProxy.Abort();
                }
            }
            catch (CommunicationException)
            {
                serviceProxy.Abort();
            }
            catch (TimeoutException)
            {
                serviceProxy.Abort();
            }
            catch (Exception)
            {
                // Unexpected errors still release the channel before being rethrown.
                serviceProxy.Abort();
                throw;
            }
        }

    }
}
