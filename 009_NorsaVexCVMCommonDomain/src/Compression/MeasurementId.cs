namespace NorsaVex.CVM.Common.Domain.Compression
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Base of every measurement the compression service takes and hands back.
    /// </summary>
    [DataContract]
    public class MeasurementId : NodeKeyBase
    {
    }
}
