using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.OPCExportNodes;

namespace NorsaVex.CVM.Services.Background.OPCExport.Interfaces
{
    /// <summary>
    /// Builds the export node tree for one database.
    /// </summary>
    public interface IOPCExportTreeReader
    {
        /// <summary>
        /// Liest eine Domäne in einen OPCExportBaseNode ein
        /// </summary>
        OPCExportBaseNode ReadFromDatabase(string database);
    }
}
