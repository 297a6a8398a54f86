using System;

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    /// <summary>
    /// Interface for CVOSS DataAccessLogic and Database.CVOSS constant timestamp accessor
    /// </summary>
    public interface IDateTimeAccess
    {
        /// <summary>
        /// Gets the current utc date time.
        /// </summary>
        DateTime GetUTCDateTime();
    }
}
