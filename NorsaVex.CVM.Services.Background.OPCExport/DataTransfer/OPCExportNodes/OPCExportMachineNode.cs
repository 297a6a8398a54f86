/*
 * Exported machine node; it only fixes its structure type to Machine and keeps the base tags.
 */
using NorsaVex.CVM.Common.Core.OpcExport;

namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.OPCExportNodes
{
    public class OPCExportMachineNode : OPCExportBaseNode
    {
        public OPCExportMachineNode() : base(OpcStructureType.Machine)
        {
        }
    }
}
