/*
 * Exported machine part node; it only fixes its structure type to MachinePart and keeps the base
 * tags.
 */
using NorsaVex.CVM.Common.Core.OpcExport;

namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.OPCExportNodes
{
    public class OPCExportMachinePartNode : OPCExportBaseNode
    {
        public OPCExportMachinePartNode() : base(OpcStructureType.MachinePart)
        {
        }
    }
}
