namespace NorsaVex.CVM.Services.Background.OPCExport.DataTransfer.Enums
{
    /// <summary>
    /// Quality sent with each value and alarm node: BAD while a system alarm of the node is active,
    /// NotInitialized while no sample has arrived.
    /// </summary>
    public enum OPCQuality
    {
        GOOD,
        BAD,
        NotInitialized
    }
}
