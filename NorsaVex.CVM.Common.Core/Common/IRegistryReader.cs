namespace NorsaVex.Common.Core.Interfaces
{
    /// <summary>
    /// Access to the registry.
    /// </summary>
    public interface IRegistryReader
    {
    }
}
