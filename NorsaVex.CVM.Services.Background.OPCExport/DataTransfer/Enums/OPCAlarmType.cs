namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.Enums
{
    /// <summary>
    /// Which flag of an alarm node or system alarm node an <see cref="AlarmValue"/> stands for.
    /// </summary>
    public enum OPCAlarmType
    {
        AlertHigh,
        AlertLow,
        DangerHigh,
        DangerLow,
        CvmSystemAlarm,
        DataConnectionLost,
        SensorFailureDetected,
        ChannelDataQualityIsBad
    }
}
