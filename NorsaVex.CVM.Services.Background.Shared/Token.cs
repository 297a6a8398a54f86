/*
 * A serializable record of one client: its id, kind, last contact, timeout and a list of node
 * keys.
 */
namespace NorsaVex.CVM.Services.Background.Shared
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using NorsaVex.CVM.Common.Domain;

    /// <summary>
    /// A client known to the CVM services.
    /// </summary>
    [DataContract]
    public class Token
    {
        /// <summary>
        /// No initializer creates this list, so it stays null until it is set.
        /// </summary>
        [DataMember]
        public List<NodeKey> AlarmKeys { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public DateTime LastContact { get; set; }

        [DataMember]
        public int Timeout { get; set; }

        [DataMember]
        public TokenType TokenType { get; set; }
    }
}
