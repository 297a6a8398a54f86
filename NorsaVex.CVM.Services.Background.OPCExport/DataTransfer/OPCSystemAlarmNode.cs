/*
 * Groups the four system alarm flags of one node. Each flag is created with its OPCAlarmType, so
 * none is null after construction.
 */
using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.Enums;

namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer
{
    /// <summary>
    /// The system alarm flags of one node; any active flag makes the node's values BAD.
    /// </summary>
    public class OPCSystemAlarmNode
    {
        /// <summary>
        /// Set by the owning export node's Id setter together with its alarm node, so all three
        /// share one id.
        /// </summary>
        public uint Id { get; set; }

        public AlarmValue CVMSystemAlarm { get; set; } = new AlarmValue(OPCAlarmType.CvmSystemAlarm);

        public AlarmValue DataConnectionLost { get; set; } = new AlarmValue(OPCAlarmType.DataConnectionLost);

        public AlarmValue SensorFailureDetected { get; set; } = new AlarmValue(OPCAlarmType.SensorFailureDetected);

        public AlarmValue ChanellDataQualityIsBad { get; set; } = new AlarmValue(OPCAlarmType.ChannelDataQualityIsBad);

        public bool SomeAreActive()
        {
            // True when any of the four flags has its State set. A fresh node returns false, since
            // every AlarmValue starts with State false.
            return CVMSystemAlarm.State || DataConnectionLost.State || SensorFailureDetected.State || ChanellDataQualityIsBad.State;
        }

        public override string ToString()
        {
            return $"SystemAlarm {Id}: {CVMSystemAlarm}, {DataConnectionLost}, {SensorFailureDetected}, {ChanellDataQualityIsBad}";
        }
    }
}
