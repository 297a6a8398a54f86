using System;
using System.Collections.Generic;
using NorsaVex.CVM.Common.Core;
using NorsaVex.CVM.Common.Domain.Import;

namespace NorsaVex.CVM.Services.Backend.Cmm.ICmmServiceBl
{
    /// <summary>
    /// Checks the identity, database and timestamp of an import request.
    /// </summary>
    public interface IImportClientValidator
    {
        List<ReturnInfo> CheckIdentity(Identity identity);

        List<ReturnInfo> ValidateDatabase(string databaseName);

        List<ReturnInfo> ValidateTimeStamp(string timeStampStr, out DateTime dateTime);
    }
}
