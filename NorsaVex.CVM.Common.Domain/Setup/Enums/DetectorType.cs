namespace NorsaVex.CVM.Common.Domain.Setup.Enums
{
    /// <summary>
    /// The axis a measurement is taken on; stored by name in the plant database.
    /// </summary>
    public enum DetectorType
    {
        undef,
        XAxis,
        YAxis,
        ZAxis,
        Axis1,
        Axis2,
        Axis3,
        Axis4,
        Axis5,
        Axis6,
        AxisN,
    }
}
