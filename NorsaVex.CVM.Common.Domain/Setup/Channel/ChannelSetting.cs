namespace NorsaVex.CVM.Common.Domain.Setup.Channel
{
    /// <summary>
    /// The sensor settings of a channel.
    /// </summary>
    public class ChannelSetting
    {
        public string Unit { get; set; }

        public double SensorAngle { get; set; }

        public double OffsetValue { get; set; }
    }
}
