namespace NorsaVex.CVM.Common.Core.Enumerations
{
    /// <summary>
    /// The Type of alarm set.
    /// </summary>
    public enum AlarmSetType : int
    {
        /// <summary>
        /// The numbers run from 0 in order of declaration, so new members must be added just before
        /// NoOfAlarmSet to keep the stored values.
        /// </summary>
        NotUsed = 0,
        Set,
        Clear,
        Spike,
        ClearAllAlarms,
        ClearSystemAlarms,
        ClearAllRecursive,
        ClearSystemRecursive,
        /// <summary>
        /// Count of the members above it, not an alarm set type.
        /// </summary>
        NoOfAlarmSet,
    }
}
