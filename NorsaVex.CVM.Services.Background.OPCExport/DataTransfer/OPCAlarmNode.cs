using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.Enums;

namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer
{
    /// <summary>
    /// The limit alarm flags of one node (alert and danger, high and low) with their quality.
    /// </summary>
    public class OPCAlarmNode
    {
        public uint Id { get; set; }

        public OPCQuality Quality { get; set; }

        public AlarmValue AlertHigh { get; set; } = new AlarmValue(OPCAlarmType.AlertHigh);

        public AlarmValue AlertLow { get; set; } = new AlarmValue(OPCAlarmType.AlertLow);

        public AlarmValue DangerHigh { get; set; } = new AlarmValue(OPCAlarmType.DangerHigh);

        public AlarmValue DangerLow { get; set; } = new AlarmValue(OPCAlarmType.DangerLow);

        public override string ToString()
        {
            return $"Alarm {Id} {Quality}: {AlertHigh}, {AlertLow}, {DangerHigh}, {DangerLow}";
        }
    }
}
