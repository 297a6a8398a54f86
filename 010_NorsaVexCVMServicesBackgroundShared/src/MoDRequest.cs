namespace NorsaVex.CVM.Services.Background.Shared
{
    using System.Runtime.Serialization;

    [DataContract]
    public class MoDRequest
    {
    }
}
