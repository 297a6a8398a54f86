namespace NorsaVex.CVM.Common.Domain.LogView
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DeltaStatus
    {
    }
}
