namespace NorsaVex.CVM.Common.Domain.Setup.Channel
{
    using NorsaVex.CVM.Common.Domain.Setup.Enums;

    /// <summary>
    /// The setup of one measurement node of a channel.
    /// </summary>
    public class MeasurementSetup
    {
        public int DbNodeKey { get; set; }

        public string Description { get; set; }

        public string Unit { get; set; }

        public MeasurementType Type { get; set; }

        public DetectorType Detector { get; set; }

        public ScalarLimits ScalarLimits { get; set; }
    }
}
