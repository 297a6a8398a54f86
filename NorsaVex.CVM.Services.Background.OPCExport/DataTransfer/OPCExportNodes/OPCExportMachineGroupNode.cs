/*
 * Exported machine group node; it only fixes its structure type to MachineGroup and keeps the base
 * tags.
 */
using NorsaVex.CVM.Common.Core.OpcExport;

namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.OPCExportNodes
{
    public class OPCExportMachineGroupNode : OPCExportBaseNode
    {
        public OPCExportMachineGroupNode() : base(OpcStructureType.MachineGroup)
        {
        }
    }
}
