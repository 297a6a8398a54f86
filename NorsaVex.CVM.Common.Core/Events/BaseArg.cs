using System.Runtime.Serialization;

namespace NorsaVex.CVM.Common.Core.Events
{
    /// <summary>
    /// Base of all event arguments passed through the event aggregator; it is serialized by data
    /// contract.
    /// </summary>
    [DataContract]
    public class BaseArg
    {
        /// <summary>
        /// Name of the event emitting database / location.
        /// </summary>
        [DataMember]
        public string DatabaseName { get; private set; }
        public BaseArg(string databaseName)
        {
            DatabaseName = databaseName;
        }
    }
}
