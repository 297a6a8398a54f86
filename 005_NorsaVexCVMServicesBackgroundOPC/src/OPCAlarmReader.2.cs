using System.Collections.Generic;

using NorsaVex.CVM.Common.Domain.Common;
using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
using Unity;
using NorsaVex.CVM.Common.DataAccessLayer;
using System.Linq;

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
        
        /// <summary>
        /// Returns the alarms of every given node key, read from the plant's database, combined
        /// into one list.
        /// </summary>
        List<Alarm> ReadNodeRelatedAlarmsFromDatabase(string plant, params uint[] nodekeyId);
    }

    public class OPCAlarmReader : IOPCAlarmReader
    {
        private IUnityContainer unityContainer;
        
        public OPCAlarmReader(IUnityContainer container)
        {
            unityContainer = container;
        }

        /// <summary>
        /// A new connection context is resolved and disposed per call, so no database connection
        /// outlives the method.
        /// </summary>
        public List<Alarm> ReadNodeRelatedAlarmsFromDatabase(string plant, params uint[] nodekeyId)
        {
            var alarms = new List<Alarm>();

            using (var connectionContext = unityContainer.Resolve<CVMConnectionContext>())
            {
                connectionContext.DbContext.IntializeLocalConnection(plant);
                var alarmDo = connectionContext.DbContext.AlarmDo;

                // Alarms for all given node keys are collected into one list; null results are
                // skipped, and an empty key array yields an empty list.
                foreach (uint nk in nodekeyId)
                {
                    // Each node key is read on the same plant connection opened above.
                    var readAlarms = alarmDo.ReadAlarmsByNodekeyId(nk, true, false);

                    if (readAlarms != null)
                    {
                        alarms.AddRange(readAlarms);                        
                    }
                }
            }

            return alarms;
        }

        /// <summary>
        /// The initial empty list is replaced by the query result, so the return value is whatever
        /// ReadInitialAlarms returns.
        /// </summary>
        public List<Alarm> ReadAlarmsFromDatabase(string plant)
        {
            List<Alarm> alarms = new List<Alarm>();

            // The local connection must be initialized for the plant before any data object is
            // used.
            using (ICVMConnectionContext connectionContext = unityContainer.Resolve<ICVMConnectionContext>())
            {
                connectionContext.DbContext.IntializeLocalConnection(plant);

                alarms = connectionContext.DbContext.AlarmDo.ReadInitialAlarms(true, false);
            }

            return alarms;
        }

        /// <summary>
        /// Re-reads only the listed alarm ids from the plant's database; the empty starting list is
        /// replaced by the query result.
        /// </summary>
        public List<Alarm> UpdateReadAlarmsFromDatabase(string plant, List<int> alarmIds)
        {
            List<Alarm> alarms = new List<Alarm>();

            using (ICVMConnectionContext connectionContext = unityContainer.Resolve<ICVMConnectionContext>())
            {

                connectionContext.DbContext.IntializeLocalConnection(plant);

                alarms = connectionContext.DbContext.AlarmDo.ReadAlarms(alarmIds).ToList();
            }

            return alarms;
        }
    }
}
