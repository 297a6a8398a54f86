using System;
using NorsaVex.CVM.Common.Core.Interfaces;

namespace NorsaVex.CVM.Common.Core.BaseClasses
{
    /// <summary>
    /// Production clock behind IDateTimeAccess; always returns UTC, never local time.
    /// </summary>
    public class DateTimeAccessor : IDateTimeAccess
    {
        #region Implementation of IDateTimeAccess

        /// <summary>
        /// Gets the current utc date time.
        /// </summary>
        public DateTime GetUTCDateTime()
        {
            return DateTime.UtcNow;
        }

        #endregion
    }
}
