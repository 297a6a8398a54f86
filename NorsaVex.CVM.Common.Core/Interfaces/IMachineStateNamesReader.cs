/*
 * Declares a reader that returns the configured machine state names, each keyed by an integer.
 */
#region Using Directives

using System.Collections.Generic;

#endregion

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    public interface IMachineStateNamesReader
    {
        IEnumerable<KeyValuePair<int, string>> ReadConfiguredMachineStateNames();
    }
}
