using NorsaVex.CVM.Common.Core.OpcExport;

namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.OPCExportNodes
{
    /// <summary>
    /// The root of an exported plant tree, stamped with the structure id its namespace and data are
    /// sent under.
    /// </summary>
    public class OPCExportPlantNode : OPCExportBaseNode
    {
        public OPCExportPlantNode() : base(OpcStructureType.Plant)
        {
        }

        public ulong StructureId { get; set; }

        /// <summary>
        /// A 64-bit FNV-1a hash of the tree's ids, types and captions: the same tree gives the same
        /// id, a changed tree another one.
        /// </summary>
        public ulong GetBranchId()
        {
            ulong hash = 14695981039346656037;
            AddToHash(this, ref hash);
            return hash;
        }

        private static void AddToHash(OPCExportBaseNode node, ref ulong hash)
        {
            foreach (var c in $"({node.Id}|{node.Type}|{node.Caption}")
            {
                hash = (hash ^ c) * 1099511628211;
            }
            foreach (var child in node.Children)
            {
                AddToHash(child, ref hash);
            }
            hash = (hash ^ ')') * 1099511628211;
        }
    }
}
