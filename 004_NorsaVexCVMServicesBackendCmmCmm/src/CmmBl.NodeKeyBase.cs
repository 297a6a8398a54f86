namespace NorsaVex.CVM.Services.Backend.Cmm.CmmServiceBl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using NorsaVex.CVM.Common.Core;
    using NorsaVex.CVM.Common.Core.Enumerations;
    using NorsaVex.CVM.Common.Core.Log;
    using NorsaVex.CVM.Common.Core.Tools;
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
    using NorsaVex.CVM.Common.Domain;

    using log4net;

    /// <summary>
    ///     The node key steps of <see cref="PrepareNodeKeyBaseItemsAndSaveToDatabase{T}" />.
    /// </summary>
    public partial class CmmBl
    {
        /// <summary>
        ///     Replaces the node key of each item of <paramref name="listOfItems" /> by the stored one and sets its id.
        ///     Items whose node key does not exist in the database are removed from the list; one KeyProblem entry
        ///     reports them all.
        /// </summary>
        private void ReadNodeKeysFromDatabaseForNodeKeyBase<T>(ICollection<T> listOfItems, IConnection connection, List<ReturnInfo> resultList)
            where T : NodeKeyBase
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("ReadNodeKeysFromDatabaseForNodeKeyBase"))
            {
                int amountOfFailedNodeKeys = 0;
                List<NodeKey> nodeKeyList = this.NodeKeyDbConnector.LoadNodeKeyBySQL(connection, listOfItems.Select(item => item.NodeKey)).ToList();
                foreach (T item in listOfItems.ToList())
                {
                    NodeKey retrievedNodeKey = nodeKeyList.FirstOrDefault(entry => item.NodeKey.Equals(entry));
                    if (retrievedNodeKey != null)
                    {
                        item.NodeKeyId = retrievedNodeKey.Id;
                        item.NodeKey = retrievedNodeKey;
                    }
                    else
                    {
                        amountOfFailedNodeKeys++;
                        listOfItems.Remove(item);
                        log.ErrorFormat("Removed the value with the node key {0} since the node key does not exist in the database.", item.NodeKey);
                    }
                }

                if (amountOfFailedNodeKeys > 0)
                {
                    resultList.Add(ErrorCodeType.KeyProblem.AsReturnInfo($"'{amountOfFailedNodeKeys}' NodeKeys not existing."));
                }
            }
        }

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
