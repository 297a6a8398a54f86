/*
 * Checks the identity header of an import request and the target database, returning a list of
 * ReturnInfo errors that is empty when the input passes. CheckIdentity stops at the first failure:
 * a missing database name, a missing requester id, a timestamp that does not parse or lies outside
 * 2000 to 2100, or one more than four days ahead of now. Its list therefore holds at most one
 * entry. ValidateDatabase asks an IDatabaseHandler that is resolved from the container on each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.CVM.Common.Core;
using NorsaVex.CVM.Common.Core.Enumerations;
using NorsaVex.CVM.Common.Core.Log;
using NorsaVex.CVM.Common.Core.Tools;
using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
using NorsaVex.CVM.Common.Domain.Import;
using log4net;
using Unity;

namespace NorsaVex.CVM.Services.Backend.Cmm.CmmServiceBl
{
    public class ImportClientValidator : ICmmServiceBl.IImportClientValidator
    {
        // seconds in one day:
        private const double DayInSec = 60*60*24;
        // Seconds in day units, used to test future time:
        private const double HeaderMaxTimeAhead = 4.0*DayInSec;
        // The times must been between 2000-01-01 and 2100-01-01 (universal times):
        private const long UnixSeconds2000 = 946684800L;
        private const long UnixSeconds2100 = 4102444800L; // 2100-01-01

        private IUnityContainer container;
        private ILog log = LogManager.GetLogger(typeof(ImportClientValidator));

        public ImportClientValidator(IUnityContainer container)
        {
            this.container = container;
        }

        public List<ReturnInfo> CheckIdentity(Identity identity)
        {
            var returnInfos = new List<ReturnInfo>();
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("CheckIdentity"))
            {
                // Null and empty names are both rejected, while a whitespace-only name passes.
                if (string.IsNullOrEmpty(identity.DatabaseName))
                {
                    var msg = string.Format("Illegal database ('{0}')", identity.DatabaseName);
                    returnInfos.Add(ErrorCodeType.DbIllegalDb.AsReturnInfo(msg));
                    log.Error(msg);
                    return returnInfos;
                }
                if (string.IsNullOrEmpty(identity.RequesterId))
                {
                    var msg = string.Format("Illegal requester id ('{0}')", identity.RequesterId);
                    returnInfos.Add(ErrorCodeType.NoSuchCmm.AsReturnInfo(msg));
                    log.Error(msg);
                    return returnInfos;
                }

                DateTime timeStamp;
                // Replaces the list with the timestamp check's own list, which is empty when the
                // string parses to a time in range.
                returnInfos = ValidateTimeStamp(identity.TimeStampStr, out timeStamp);
                if (returnInfos.Any())
                {
                    // log inside the function...
                    return returnInfos;
                }

                // Positive when the timestamp lies ahead of the current UTC time. Exactly four
                // days ahead still passes because the test is strictly greater than. Past
                // timestamps are accepted however old, down to the 2000 lower bound.
                TimeSpan ts = timeStamp.Subtract(DateTime.UtcNow);
                // Example: a timestamp 5 days ahead gives 432000 s, which exceeds 345600 s (4
                // days), so it is rejected as FutureTimeStamp.
                if (ts.IsPositive() && ts.TotalSeconds > HeaderMaxTimeAhead)
                {
                    var msg = string.Format("Time ahead - Now: '{0}' TimeStamp: '{1}' Diff: '{2:##.##}' days > Max: '{3}'",
                        DateTime.Now, identity.TimeStampStr, ts.TotalDays, HeaderMaxTimeAhead/DayInSec);
                    returnInfos.Add(ErrorCodeType.FutureTimeStamp.AsReturnInfo(msg));
                    log.Fatal(msg);
                    return returnInfos;
                }
            }
            // Reached only on success, after the method's log context has already been popped.
            log.Debug("OK.");

            return returnInfos;
        }

        /// <summary>
        /// Exceptions from resolving or querying the handler are turned into Unknown rather
        /// than thrown to the caller.
        /// </summary>
        public List<ReturnInfo> ValidateDatabase(string databaseName)
        {
            var returnInfos = new List<ReturnInfo>();
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("ValidateDatabase"))
            {
                try
                {
                    var databaseHandler = container.Resolve<IDatabaseHandler>();
                    bool databaseExist = databaseHandler.DatabaseExist(databaseName);

                    if (!databaseExist)
                    {
                        string errorMessage = string.Format("Database does not exist: {0}", databaseName);
                        log.Error(errorMessage);
                        returnInfos.Add(ErrorCodeType.DbIllegalDb.AsReturnInfo(-1, errorMessage));
                    }
                }
                catch (Exception e)
                {
                    var msg = string.Format("Unknown exception: {0}", e.Message);
                    log.Error(msg, e);
                    returnInfos.Add(ErrorCodeType.Unknown.AsReturnInfo(-1, msg));
                }

                // An empty list means the handler reported that the database exists.
                return returnInfos;
            }
        }

        /// <summary>
        /// Parses an ISO string and range-checks it, returning at most one DbIllegalTimeStamp
        /// error. dateTime is set to the parsed value in every case, even when that value is
        /// rejected.
        /// </summary>
        public List<ReturnInfo> ValidateTimeStamp(string timeStampStr, out DateTime dateTime)
        {
            var returnInfos = new List<ReturnInfo>();

            dateTime = timeStampStr.IsoStringToDateTime();
            // DateTime.MinValue serves as the parse-failure marker, so a string that yields that
            // value is reported as unconvertible rather than out of range.
            if (dateTime.Equals(DateTime.MinValue))
            {
                string msg = string.Format("Invalid. Cannot convert: '{0}'", timeStampStr);
                returnInfos.Add(ErrorCodeType.DbIllegalTimeStamp.AsReturnInfo(msg));
                log.Error(msg);
                return returnInfos;
            }

            if (!LegalTicks(dateTime.Ticks))
            {
                string msg = string.Format("Illegal time: (2000 < {0} < 2100).", new DateTime(dateTime.Ticks));
                returnInfos.Add(ErrorCodeType.DbIllegalTimeStamp.AsReturnInfo(msg));
                log.Error(msg);
                return returnInfos;
            }
            return returnInfos;
        }

        /// <summary>
        /// Compares raw ticks, so the DateTime Kind of the input plays no part. Example:
        /// 1999-12-31T23:59:59 is below the inclusive lower bound and 2100-01-01T00:00:00 equals
        /// the exclusive upper bound, so both fail, while 2099-12-31T23:59:59 passes.
        /// </summary>
        private static bool LegalTicks(long ticks)
        {
            // Both bounds are rebuilt from the Unix-second constants on each call.
            long lowerBoundTicks = new DateTime(1970, 1, 1).AddSeconds(UnixSeconds2000).Ticks;
            long upperBoundTicks = new DateTime(1970, 1, 1).AddSeconds(UnixSeconds2100).Ticks;
            return (ticks >= lowerBoundTicks) && (ticks < upperBoundTicks);
        }
    }
}
