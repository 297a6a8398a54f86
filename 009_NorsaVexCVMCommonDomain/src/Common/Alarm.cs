namespace NorsaVex.CVM.Common.Domain.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// An alarm raised on a node.
    /// </summary>
    [DataContract]
    public class Alarm : NodeKeyBase
    {
    }
}
