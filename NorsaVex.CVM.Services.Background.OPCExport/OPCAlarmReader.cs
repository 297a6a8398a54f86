/*
 * Reads alarm lists for one plant from its database, resolving a connection factory and an alarm
 * connector from a Unity container and opening a fresh connection for each query. Each public
 * method pushes its own name onto the log4net method context stack and rejects a null or empty
 * plant with an error log and an empty list. An exception thrown by a query becomes a logged error
 * plus an empty list, so a caller gets an empty list both when no alarm matches and when the read
 * failed. Node-related reads run one query per node in parallel and merge the results into a
 * concurrent bag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorsaVex.CVM.Common.Core.Log;
using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
using NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector;
using NorsaVex.CVM.Common.Domain.Common;
using log4net;
using CommonServiceLocator;
using Unity;

namespace NorsaVex.CVM.Services.Background.OPCExport
{
    public interface IOPCAlarmReader
    {
        /// <summary>
        /// Reads the alarms from the database that have an initial alarm type and have a day range according to
        /// to the configuration settings.
        /// This is used if the service starts up, to read initial alarm values, and when new alarms must be reinitialized.
        /// </summary>
        List<Alarm> ReadAlarmsFromDatabase(string plant);

        /// <summary>
        /// Updates the read alarms with the value, when they have on any dashboard appeared.
        /// </summary>
        List<Alarm> UpdateReadAlarmsFromDatabase(string plant, List<int> alarmIds);
        
        List<Alarm> ReadNodeRelatedAlarmsFromDatabase(string plant, params uint[] nodekeyId);
    }

    public class OPCAlarmReader: IOPCAlarmReader
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(OPCAlarmReader));

        /// <summary>
        /// Set once in the constructor and only read afterwards; the two properties below resolve
        /// services from it on demand.
        /// </summary>
        private readonly IUnityContainer container;

        public OPCAlarmReader(IUnityContainer unity)
        {
            // The pushed method name applies to log output only while the assignment runs;
            // disposing the scope pops it again.
            using (ThreadContext.Stacks[LogConstants.Method].Push("OPCAlarmReader"))
            {
                container = unity;
            }
        }

        /// <summary>
        /// Takes the container from the global ServiceLocator, so ServiceLocator.Current must
        /// already be configured with an IUnityContainer when this constructor runs.
        /// </summary>
        public OPCAlarmReader()
            : this(ServiceLocator.Current.GetInstance<IUnityContainer>()) { }

        /// <summary>
        /// Resolved anew on each read rather than cached; whether that gives the same object each
        /// time depends on how the type is registered in the container.
        /// </summary>
        private IDbConnectionFactory ConnectionFactory => this.container.Resolve<IDbConnectionFactory>();

        private IAlarmDbConnector AlarmConnector => this.container.Resolve<IAlarmDbConnector>();

        public List<Alarm> UpdateReadAlarmsFromDatabase(string plant, List<int> alarmIds)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("UpdateReadAlarmsFromDatabase"))
            {
                try
                {
                    if (string.IsNullOrEmpty(plant))
                    {
                        log.Error("Plant Id is <" + plant + ">");
                        return new List<Alarm>();
                    }

                    // ToList runs inside this using block so the alarms are enumerated while the
                    // connection is still open, in case the connector's result is evaluated
                    // lazily.
                    using (IConnection connection = this.ConnectionFactory.Create(plant))
                    {
                        // A null result here makes ToList throw ArgumentNullException, which the
                        // catch below logs and turns into an empty list.
                        var alarms = this.AlarmConnector.GetAlarms(connection, alarmIds);

                        return alarms.ToList();

                    }
                }
                catch (Exception ex)
                {
                    log.Error("An error occured while reading alarms from database <" + plant + ">", ex);
                    return new List<Alarm>();
                }
            }
        }


        public List<Alarm> ReadAlarmsFromDatabase(string plant)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("ReadAlarmsFromDatabase"))
            {
                try
                {
                    if (string.IsNullOrEmpty(plant))
                    {
                        log.Error("Plant Id is <" + plant + ">");
                        return new List<Alarm>();
                    }

                    using (IConnection connection = this.ConnectionFactory.Create(plant))
                    {
                        var alarms = this.AlarmConnector.GetActiveOrNotAcknowledgedAlarms(connection);
                        // A null result is logged as an error without an exception and, like a
                        // failure, yields an empty list.
                        if (alarms != null)
                        {
                            return alarms.ToList();
                        }
                        log.Error("An error occured while reading alarms from database <" + plant + ">");
                        return new List<Alarm>();
                    }
                }
                catch (Exception ex)
                {
                    log.Error("An error occured while reading alarms from database <" + plant + ">", ex);
                    return new List<Alarm>();
                }
            }
        }

        public List<Alarm> ReadNodeRelatedAlarmsFromDatabase(string plant, params uint[] nodekeyId)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("ReadNodeRelatedAlarmsFromDatabase"))
            {
                try
                {
                    if (string.IsNullOrEmpty(plant))
                    {
                        log.Error("Plant Id is <" + plant + ">");
                        return new List<Alarm>();
                    }

                    // Parallel iterations add to this bag concurrently, which a plain List would
                    // not tolerate; the bag is unordered, so the result is neither grouped by node
                    // nor ordered like nodekeyId.
                    var threadSafeList = new ConcurrentBag<Alarm>();

                    // With no ids the loop does nothing and an empty list is returned; a null
                    // array, or an exception in any iteration (surfacing as an
                    // AggregateException), reaches the catch below, so alarms already gathered for
                    // other nodes are discarded.
                    Parallel.ForEach<uint>(nodekeyId, (uint id) =>
                    {
                        // Each iteration opens and disposes its own connection, so no connection
                        // is shared between threads.
                        using (IConnection connection = this.ConnectionFactory.Create(plant))
                        {
                            // The uint is cast to int without a range check; in the default
                            // unchecked context an id above int.MaxValue wraps, for example
                            // 4294967295 becomes -1.
                            var alarms = this.AlarmConnector.GetActiveAlarmsForNode(connection, (int)id);
                            // A null result for one node is only logged; the other nodes still
                            // contribute their alarms.
                            if (alarms == null)
                            {
                                log.Error("An error occured while reading from database <" + plant + ">");
                            }
                            else
                            {
                                foreach (Alarm alarm in alarms)
                                {
                                    threadSafeList.Add(alarm);
                                }
                            }
                        }
                    });

                    // Alarms are not de-duplicated, so an alarm returned for two node ids appears
                    // twice.
                    return threadSafeList.ToList<Alarm>();
                }
                catch (Exception ex)
                {
                    log.Error("An error occured while reading alarms from database <" + plant + ">", ex);
                    return new List<Alarm>();
                }
            }

        }
    }
}
