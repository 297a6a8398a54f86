using System;
using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.Enums;

namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer
{
    /// <summary>
    /// One alarm flag: its kind, whether it is active and when it last changed.
    /// </summary>
    public class AlarmValue
    {
        public AlarmValue()
        {
        }

        public AlarmValue(OPCAlarmType alarm)
        {
            Alarm = alarm;
        }

        public OPCAlarmType Alarm { get; set; }

        public bool State { get; set; }

        public DateTime LastChange { get; set; }

        public override string ToString()
        {
            return $"{Alarm}={State} ({LastChange:o})";
        }
    }
}
