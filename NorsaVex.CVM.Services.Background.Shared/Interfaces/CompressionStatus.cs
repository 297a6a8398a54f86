namespace NorsaVex.CVM.Services.Background.Shared.Interfaces
{
    /// <summary>
    /// Compression state of a plant.
    /// </summary>
    public enum CompressionStatus
    {
        Stopped,
        Started,
    }
}
