/*
 * Counter kinds numbered implicitly from 0, so inserting a member shifts the value of every later
 * member.
 */
namespace NorsaVex.CVM.Common.Core.Enumerations
{
    /// <summary>
    /// Types of Counters.
    /// </summary>
    public enum TypeOfCounter : int
    {
        ScalarsPerSecond = 0,
        ArraysPerSecond,
        AlarmsPerSeconds,
        EventsPerSeconds,
        DurationCmmRequestScalarImport,
        DurationCmmRequestArrayImport,
        DurationScalarDbImport,
        DurationArrayDbImport
    }

}
