using System.ServiceModel;

namespace NorsaVex.CVM.TestService
{
    /// <summary>The test service's contract; the supervisor tests compile this file too, to host and call it.</summary>
    [ServiceContract]
    public interface IEcho
    {
        [OperationContract]
        string Echo(string text);
    }

    public class Echo : IEcho
    {
        string IEcho.Echo(string text) => text;
    }
}
