/*
 * Connector kinds numbered 0 to 8 without gaps; Scalar is 0 and so the default value.
 */
namespace NorsaVex.CVM.Common.Core.Enumerations
{
    /// <summary>
    /// Type of connector.
    /// </summary>
    public enum ConnectorType : int
    {
        Scalar = 0,
        NodeKey =1,
        Alarm =2,
        FilteredAlarm =3,
        FilteredNote=4,
        AlarmDetails=5,
        MachineState=6,
        DeletionConnector= 7,
        TrendedMeasurement = 8
    }
}
