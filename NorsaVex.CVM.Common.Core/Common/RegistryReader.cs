using NorsaVex.Common.Core.Interfaces;

namespace NorsaVex.Common.Core.Tools
{
    /// <summary>
    /// <see cref="IRegistryReader"/> over the registry.
    /// </summary>
    public class RegistryReader : IRegistryReader
    {
    }
}
