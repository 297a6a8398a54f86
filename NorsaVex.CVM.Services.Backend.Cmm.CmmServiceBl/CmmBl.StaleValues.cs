namespace NorsaVex.CVM.Services.Backend.Cmm.CmmServiceBl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using NorsaVex.CVM.Common.Core;
    using NorsaVex.CVM.Common.Core.Enumerations;
    using NorsaVex.CVM.Common.Core.Log;
    using NorsaVex.CVM.Common.Core.Tools;
    using NorsaVex.CVM.Common.Domain;

    using log4net;

    /// <summary>
    ///     The stale-value step of <see cref="PrepareNodeKeyBaseItemsAndSaveToDatabase{T}" />.
    /// </summary>
    public partial class CmmBl
    {
        /// <summary>
        ///     Removes each item of <paramref name="listOfItems" /> that is not newer than the latest value the
        ///     compression service holds for its node key; one WrongTimeStamp entry reports each removed item.
        /// </summary>
        private void RemoveMeasurementsWhichAreOlderAsTheLatestOne<T>(string database, ICollection<T> listOfItems, List<ReturnInfo> resultList)
            where T : NodeKeyBase
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("RemoveMeasurementsWhichAreOlderAsTheLatestOne"))
            {
                Dictionary<int, DateTime> latestTimeStamps = this.CompressionService
                    .GetLastMeasurementValue(database, listOfItems.Select(item => item.NodeKeyId).Distinct())
                    .ToDictionary(item => item.NodeKeyId, item => item.TimeStamp);
                foreach (T item in listOfItems.ToList())
                {
                    DateTime latest;
                    if (latestTimeStamps.TryGetValue(item.NodeKeyId, out latest) && item.TimeStamp <= latest)
                    {
                        listOfItems.Remove(item);
                        string message = $"Value of node key id {item.NodeKeyId} at {item.TimeStamp:o} is not newer than the latest one at {latest:o}.";
                        resultList.Add(ErrorCodeType.WrongTimeStamp.AsReturnInfo(message));
                        log.Error(message);
                    }
                }
            }
        }
    }
}
