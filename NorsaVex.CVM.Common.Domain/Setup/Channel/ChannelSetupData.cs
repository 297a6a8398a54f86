namespace NorsaVex.CVM.Common.Domain.Setup.Channel
{
    using System.Collections.Generic;

    /// <summary>
    /// The setup of one channel node: its settings and the setups of its primary and scalar measurements.
    /// </summary>
    public class ChannelSetupData
    {
        public int DbNodeKey { get; set; }

        public ChannelSetting ChannelSetting { get; set; }

        public List<MeasurementSetup> PrimaryMeasurement { get; } = new List<MeasurementSetup>();

        public List<MeasurementSetup> ScalarMeasurement { get; } = new List<MeasurementSetup>();
    }
}
