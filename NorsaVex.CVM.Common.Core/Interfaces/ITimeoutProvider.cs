/*
 * Declares timeouts identified by the Guid that StartTimeout returns; that Guid is later passed to
 * RestartTimeout or StopTimeout.
 */
#region Using Directives

using System;

#endregion

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    public interface ITimeoutProvider
    {
        Guid StartTimeout(int millisceonds, Action timeOutOccrred);

        void RestartTimeout(Guid id);

        void StopTimeout(Guid id);
    }
}
