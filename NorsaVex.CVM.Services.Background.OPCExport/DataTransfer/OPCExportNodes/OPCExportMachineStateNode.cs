/*
 * Exported machine state node; it only fixes its structure type to MachineState and keeps the base
 * tags.
 */
using NorsaVex.CVM.Common.Core.OpcExport;

namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.OPCExportNodes
{
    public class OPCExportMachineStateNode : OPCExportBaseNode
    {
        public OPCExportMachineStateNode() : base(OpcStructureType.MachineState)
        {
        }
    }
}
