/*
 * Declares a web service that can be started and stopped.
 */
#region using Directives


#endregion

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    public interface IWebService
    {
        void Start();
        void Stop();
    }
}
