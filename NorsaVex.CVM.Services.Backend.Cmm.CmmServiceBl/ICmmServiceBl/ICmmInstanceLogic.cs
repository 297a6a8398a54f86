/*
 * Declares the setup-version check and the last-contact bookkeeping of the CMM units.
 */
using System;
using System.Collections.Generic;
using NorsaVex.CVM.Common.Core;
using NorsaVex.CVM.Common.Domain;
using NorsaVex.CVM.Common.Domain.Import;

namespace NorsaVex.CVM.Services.Backend.Cmm.ICmmServiceBl
{
    /// <summary>
    /// Setup-version check and last contact of the CMM units.
    /// </summary>
    public interface ICmmInstanceLogic
    {
        /// <summary>
        /// Returns ReturnInfo entries and reports through out parameters whether the version is
        /// valid and which setup version applies.
        /// </summary>
        IEnumerable<ReturnInfo> ValidateSetupVersion(Identity identity, out bool valid, out int setupVersion);

        IEnumerable<ReturnInfo> GetCmmSetupVersion(NodeKey nodeKey, out int setupVersion);

        void SetLastContactCmm(Identity identity, DateTime lastContact);

        DateTime GetLastContactCmm(Identity identity);
    }
}
