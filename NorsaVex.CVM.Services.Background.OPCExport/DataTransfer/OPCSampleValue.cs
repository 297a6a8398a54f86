/*
 * Holds one value update sent as dynamic data; OPCMachineStateValue extends it with a state name.
 */
using System;
using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.Enums;

namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer
{
    /// <summary>
    /// The current value of one measurement node.
    /// </summary>
    public class OPCSampleValue
    {
        public uint Id { get; set; }

        public double Value { get; set; }

        public OPCQuality Quality { get; set; }

        public DateTime Timestamp { get; set; }

        public override string ToString()
        {
            // The o specifier writes the timestamp in round-trip form.
            return $"Value {Id}: {Value} {Quality} {Timestamp:o}";
        }
    }
}
