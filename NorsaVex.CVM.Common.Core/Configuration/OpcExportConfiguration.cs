using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace NorsaVex.CVM.Common.Core.Configuration {
    [DataContract]
    public class OpcExportConfiguration {
        /// <summary>
        /// Port used by Default when no endpoint is configured; kept as a string to match the
        /// string-typed port in OpcAddresses.
        /// </summary>
        const string DefaultPort = "50070";

        /// <summary>
        ///  pair of local hostname and port
        /// </summary>
        public static KeyValuePair<string, string> Default {
            // Built fresh on each read, so a changed machine name is picked up; callers get a
            // copy, not shared state.
            get { return new KeyValuePair<string, string>(Environment.MachineName, DefaultPort); }
        }

        /// <summary>
        /// A list of OPC Endpoints which should receive the CVM Exports
        /// </summary>
        [DataMember]
        public List<KeyValuePairSeriable<string, string>> OpcAddresses { get; set; }

        /// <summary>
        /// A list of plants to export, in case this list is empty or null, all Plants are exported.
        /// </summary>
        [DataMember, XmlArray("Plants"), XmlArrayItem("Plant")]
        public List<string> Plants { get; set; }

        /// <summary>
        /// Resets the Configuration to make sure all values are set to a minimum of useful
        /// </summary>
        public OpcExportConfiguration() {
            // Both lists start empty rather than null, so IsValid and callers can enumerate them
            // without null checks.
            OpcAddresses = new List<KeyValuePairSeriable<string, string>>();
            Plants = new List<string>();
        }

        /// <summary>
        /// Checks whether the configuration is valid
        /// </summary>
        public bool IsValid() {
            //has to have at least hostname and port
            return OpcAddresses.Any() && Plants != null;
        }
    }

    /// <summary>
    /// XmlSerializer cannot write KeyValuePair properties, so this mutable class with a
    /// parameterless constructor stands in for it.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "OpcAddress")]
    public class KeyValuePairSeriable<TK, TV> {
        [XmlElement("Host")]
        public TK Key { get; set; }

        [XmlElement("Port")]
        public TV Value { get; set; }

        public KeyValuePairSeriable(TK key, TV value) {
            Key = key;
            Value = value;
        }

        public KeyValuePairSeriable(KeyValuePair<TK, TV> kvp) {
            Key = kvp.Key;
            Value = kvp.Value;
        }

        /// <summary>
        /// Required by XmlSerializer, which creates the object first and then sets Key and Value.
        /// </summary>
        public KeyValuePairSeriable() { }
    }
}
