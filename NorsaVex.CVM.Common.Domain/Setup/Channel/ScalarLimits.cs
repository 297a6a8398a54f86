namespace NorsaVex.CVM.Common.Domain.Setup.Channel
{
    /// <summary>
    /// The reference value and the alert and danger limits of a measurement; a part is null where it is not set.
    /// </summary>
    public class ScalarLimits
    {
        public ReferenceSetting Reference { get; set; }

        public LimitSetting AlertHigh { get; set; }

        public LimitSetting AlertLow { get; set; }

        public LimitSetting DangerHigh { get; set; }

        public LimitSetting DangerLow { get; set; }
    }

    public class ReferenceSetting
    {
        public double ReferenceValue { get; set; }
    }

    public class LimitSetting
    {
        public bool Enable { get; set; }

        public double LimitValue { get; set; }
    }
}
