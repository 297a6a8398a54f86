using System.Collections.Generic;
using NorsaVex.CVM.Common.Core.Tools;

namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer
{
    /// <summary>
    /// The dynamic data of one address-space structure collected between two sends.
    /// </summary>
    public class OPCExportDynamicsTransferContainer
    {
        public ulong StructureId { get; set; }

        public List<OPCSampleValue> SampleValues { get; set; } = new List<OPCSampleValue>();

        public List<OPCMachineStateValue> MachineStateValues { get; set; } = new List<OPCMachineStateValue>();

        public List<OPCAlarmNode> AlarmNodes { get; set; } = new List<OPCAlarmNode>();

        public List<OPCSystemAlarmNode> SystemAlarmNodes { get; set; } = new List<OPCSystemAlarmNode>();

        public int ItemCount => SampleValues.Count + MachineStateValues.Count + AlarmNodes.Count + SystemAlarmNodes.Count;

        /// <summary>
        /// The bytes sent as dynamic data: the container as XML, as the namespace is sent.
        /// </summary>
        public static byte[] Serialize(OPCExportDynamicsTransferContainer container)
        {
            return container.ToBytes();
        }
    }
}
