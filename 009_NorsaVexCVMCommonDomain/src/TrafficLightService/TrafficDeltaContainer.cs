namespace NorsaVex.CVM.Common.Domain.TrafficLightService
{
    using System.Runtime.Serialization;

    [DataContract]
    public class TrafficDeltaContainer
    {
    }
}
