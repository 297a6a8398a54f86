/*
 * Answers, for a requesting unit, which setup version its database records for it and whether the
 * unit's reported version matches, and reads or writes the unit's last-contact time. Setup
 * versions are cached in a static two-level dictionary, keyed first by database name and then by
 * NodeKey, which every instance shares. On a cache miss, the unit is queried by NodeId through a
 * connection for that database and the result is stored. A SetupChangedArg event drops a
 * database's whole cache entry, so the next lookup for any unit there queries again. Last-contact
 * reads and writes go to the database on every call; failures are reported through the log and,
 * for the read, a DateTime.MinValue result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NorsaVex.Common.Core.Extensions;
using NorsaVex.CVM.Common.Core;
using NorsaVex.CVM.Common.Core.Enumerations;
using NorsaVex.CVM.Common.Core.Events;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Log;
using NorsaVex.CVM.Common.Core.Tools;
using NorsaVex.CVM.Common.DataAccessLayer.ConnectionManagement;
using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
using NorsaVex.CVM.Common.Domain;
using NorsaVex.CVM.Common.Domain.Arguments;
using NorsaVex.CVM.Common.Domain.Cmm;
using NorsaVex.CVM.Common.Domain.Extensions;
using NorsaVex.CVM.Common.Domain.Import;
using NorsaVex.CVM.Services.Backend.Cmm.ICmmServiceBl;
using log4net;
using Unity;
using CmmEntity = NorsaVex.CVM.Common.Domain.Cmm.Cmm;

namespace NorsaVex.CVM.Services.Backend.Cmm.CmmServiceBl
{
    public class CmmInstanceLogic : ICmmInstanceLogic
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CmmInstanceLogic));
        /// <summary>
        /// Outer key is the database name, inner key the unit's NodeKey, value the setup version.
        /// Because it is static, all instances share it, and any instance's event handler clears
        /// entries for all of them. An inner dictionary is replaced rather than edited once it is
        /// stored.
        /// </summary>
        private static IDictionary<string, IDictionary<NodeKey, int>> cachedSetupVersions = new Dictionary<string, IDictionary<NodeKey, int>>();
        /// <summary>
        /// Guards every read and write of the outer dictionary, both here and in OnSetupChanged.
        /// </summary>
        private static readonly Object ThreadSynchronizer = new Object();
        private IUnityContainer container;

        /// <summary>
        /// Resolved from the container on each access rather than held in a field;
        /// ConnectionFactory below works the same way.
        /// </summary>
        private IEventAggregator EventAggregator
        {
            get { return container.Resolve<IEventAggregator>(); }
        }

        private IDbConnectionFactory ConnectionFactory
        {
            get { return container.Resolve<IDbConnectionFactory>(); }
        }

        public CmmInstanceLogic(IUnityContainer container)
        {
            this.container = container;
            // Subscribes at construction so that setup changes published afterwards clear the
            // shared cache; IEventAggregator must already be resolvable from the container at this
            // point.
            EventAggregator.Subscribe<SetupChangedArg>(this, OnSetupChanged);
        }

        /// <summary>
        /// Returns errors from the lookup unchanged. Otherwise valid is true only when the unit's
        /// version equals the stored one; a mismatch yields SetupWrong, and a version of -1
        /// yields NoSuchCmm.
        /// </summary>
        public IEnumerable<ReturnInfo> ValidateSetupVersion(Identity identity, out bool valid, out int setupVersion)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("ValidateSetupVersion"))
            {
                valid = false;
                // The requester's NodeKey supplies both the database used as the cache key and the
                // NodeId matched in the query.
                NodeKey nodeKey = identity.GetRequesterNodeKey();
                List<ReturnInfo> returnInfos = GetCmmSetupVersion(nodeKey, out setupVersion).ToList();
                if (returnInfos.Any())
                {
                    // Lookup errors (unknown database, unknown unit) are passed on with valid
                    // still false and setupVersion left at -1.
                    return returnInfos;
                }

                // Evaluated even when the lookup leaves -1, so a unit reporting -1 counts as valid
                // while NoSuchCmm is still added by the branch below.
                valid = setupVersion == identity.SetupVersion;
                // Example: a stored 7 and a reported 6 give valid false and a SetupWrong entry.
                // The > -1 guard sends a stored -1 to the NoSuchCmm branch instead.
                if (!valid && setupVersion > -1)
                {
                    string msg = string.Format("Wrong setup version: '{0}' != '{1}'", identity.SetupVersion, setupVersion);
                    returnInfos.Add(ErrorCodeType.SetupWrong.AsReturnInfo(-1, msg));
                    log.Info(msg);
                }
                else if (setupVersion == -1)
                {
                    string msg = string.Format("Coud not find a matching cmm. (NodeId = '{0}')", nodeKey.NodeId);
                    returnInfos.Add(ErrorCodeType.NoSuchCmm.AsReturnInfo(-1, msg));
                    log.Error(msg);
                }

                return returnInfos;
            }
        }

        /// <summary>
        /// Reads the cache first and queries only on a miss. On an error it returns a one-element
        /// collection and leaves setupVersion at -1; on success it returns an empty array with the
        /// stored version. A unit that is not found is neither logged nor cached, so each later
        /// call for it queries again.
        /// </summary>
        public IEnumerable<ReturnInfo> GetCmmSetupVersion(NodeKey nodeKey, out int setupVersion)
        {
            // Starts empty, so a database with no cache entry goes straight to the query.
            IDictionary<NodeKey, int> versions = new Dictionary<NodeKey, int>();
            setupVersion = -1;

            // Only the fetch of the inner dictionary is locked. The later ContainsKey and indexer
            // need no lock: a cached inner dictionary is never written, a new one replaces it.
            lock (ThreadSynchronizer)
            {
                if (cachedSetupVersions.ContainsKey(nodeKey.Database))
                {
                    versions = cachedSetupVersions[nodeKey.Database];
                }
            }

            if (!versions.ContainsKey(nodeKey))
            {
                using (IConnection connection = ConnectionFactory.Create(nodeKey.Database))
                {
                    // A null connection means the factory knows no database by that name; nothing
                    // is cached in that case.
                    if (connection == null)
                    {
                        string msg = string.Format("The database with the name ({0}) does not exist.", nodeKey.Database);
                        log.Error(msg);
                        return
                            new[]
                            {ErrorCodeType.DbIllegalDb.AsReturnInfo(msg)};
                    }

                    // Matched on NodeId alone, within the connection's database.
                    CmmEntity cmm =
                        connection.CreateConnector<CmmEntity>().GetSingle(c => c.NodeKey.NodeId == nodeKey.NodeId);

                    if (cmm == null)
                    {
                        string msg = string.Format(
                            "Data not exist. Could not find CMM with NodeId ({0})", nodeKey.NodeId);
                        return new List<ReturnInfo> { ErrorCodeType.NoSuchCmm.AsReturnInfo(-1, msg) };
                    }

                    // Two threads that miss on the same database can both query. Each copies the
                    // current inner dictionary under the lock, so neither drops an entry the other
                    // added.
                    lock (ThreadSynchronizer)
                    {
                        if (!cachedSetupVersions.ContainsKey(nodeKey.Database))
                        {
                            // The empty entry exists only so the copy below has a source to copy
                            // from.
                            cachedSetupVersions[nodeKey.Database] = new Dictionary<NodeKey, int>();
                        }
                        // A copy with the new entry replaces the cached dictionary, which other
                        // threads may be reading without the lock; the read below finds the entry.
                        versions = new Dictionary<NodeKey, int>(cachedSetupVersions[nodeKey.Database]) { [nodeKey] = cmm.Version };
                        cachedSetupVersions[nodeKey.Database] = versions;
                    }
                }
            }

            setupVersion = versions[nodeKey];
            return new ReturnInfo[0];
        }

        /// <summary>
        /// Writes the time onto the unit's record. Every failure (unknown database, unknown unit or
        /// an exception) is logged and swallowed, so the caller cannot tell whether the write
        /// happened. Elapsed time is logged in finally on every path, early returns included.
        /// </summary>
        public void SetLastContactCmm(Identity identity, DateTime lastContact)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("SetLastContactCmm"))
            {
                Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
                try
                {
                    using (IConnection connection = ConnectionFactory.Create(identity.DatabaseName))
                    {
                        NodeKey nodeKey = identity.GetRequesterNodeKey();
                        if (connection == null)
                        {
                            string msg = string.Format("The database with the name ({0}) does not exist.", identity.DatabaseName);
                            log.Error(msg);
                            return;
                        }

                        IDbGenericConnector<CmmEntity> cmms = connection.CreateConnector<CmmEntity>();
                        CmmEntity cmm = cmms.GetSingle(c => c.NodeKey.NodeId == nodeKey.NodeId);

                        if (cmm == null)
                        {
                            string msg = string.Format(
                                "Data not exist. Could not find CMM with NodeId ({0})", identity.RequesterId);
                            log.Error(msg);
                            return;
                        }

                        cmm.LastContact = lastContact;
                        // The change is made to the entity read through this same connector, which
                        // is the one whose changes are saved.
                        cmms.SaveChanges();
                    }
                }
                catch (Exception e)
                {
                    log.Error(
                        "Could not update the last contact for the CMM {0} for database {1}".FormatWith(identity.RequesterId, identity.DatabaseName),
                        e);
                }
                finally
                {
                    stopwatch.Stop();
                    log.Performance(string.Format(LogConstants.TimePerformanceText, stopwatch.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// DateTime.MinValue is returned alike for an unknown database, an unknown unit or a failed
        /// read, so callers must treat it as having no value.
        /// </summary>
        public DateTime GetLastContactCmm(Identity identity)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("GetLastContactCmm"))
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                try
                {
                    using (IConnection connection = ConnectionFactory.Create(identity.DatabaseName))
                    {
                        NodeKey nodeKey = identity.GetRequesterNodeKey();
                        if (connection == null)
                        {
                            string msg = string.Format("The database with the name ({0}) does not exist.", identity.DatabaseName);
                            log.Error(msg);
                            return DateTime.MinValue;
                        }

                        CmmEntity cmm = connection.CreateConnector<CmmEntity>().GetSingle(c => c.NodeKey.NodeId == nodeKey.NodeId);

                        if (cmm == null)
                        {
                            string msg = string.Format(
                                "Data not exist. Could not find CMM with NodeId ({0})", identity.RequesterId);
                            log.Error(msg);
                            return DateTime.MinValue;
                        }

                        return cmm.LastContact;
                    }
                }
                catch (Exception e)
                {
                    log.Error(
                        "Could not read the last contact time for the CMM {0} for database {1}".FormatWith(identity.RequesterId,
                            identity.DatabaseName), e);
                    return DateTime.MinValue;
                }
                finally
                {
                    stopwatch.Stop();
                    log.Performance(string.Format(LogConstants.TimePerformanceText, stopwatch.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// Drops the whole database entry rather than single units, so every unit of that database
        /// is reloaded on its next lookup. A reader already holding the old inner dictionary keeps
        /// using it until it returns.
        /// </summary>
        private void OnSetupChanged(SetupChangedArg args)
        {
            lock (ThreadSynchronizer)
            {
                if (cachedSetupVersions.ContainsKey(args.DatabaseName))
                {
                    cachedSetupVersions.Remove(args.DatabaseName);
                }
            }
        }

    }
}
