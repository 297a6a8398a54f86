namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer
{
    /// <summary>
    /// Detector axis of an exported measurement node; None where the measurement has no detector.
    /// </summary>
    public enum DetectorType
    {
        None,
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
        AxisN
    }
}
