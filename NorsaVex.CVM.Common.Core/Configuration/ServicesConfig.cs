/*
 * Defines a System.Configuration section with a Shutdown flag and a keyed collection of service
 * entries, each with a required Name and Path. The collection keys entries by Name, so a Name can
 * appear only once in it, and each entry is written in the configuration XML as a Service element.
 */
using System.Configuration;

namespace NorsaVex.CVM.Common.Core.Configuration {

    public class ServiceEntry : ConfigurationElement {

        [ConfigurationProperty("Name", IsKey = true, IsRequired = true)]
        public string Name {
            get {
                return this["Name"] as string;
            }
            set {
                this["Name"] = value;
            }
        }

        [ConfigurationProperty("Path", IsRequired = true)]
        public string Path {
            get {
                return this["Path"] as string;
            }
            set {
                this["Path"] = value;
            }
        }      
    }

    public class ServiceEntryList : ConfigurationElementCollection {

        protected override ConfigurationElement CreateNewElement() {
            return new ServiceEntry();
        }

        protected override object GetElementKey(ConfigurationElement element) {
            return ((ServiceEntry)element).Name;
        }
    }

    public class ServicesConfig : ConfigurationSection {

        [ConfigurationProperty("Shutdown", DefaultValue = false)]
        public bool Shutdown {
            // The unboxing cast relies on DefaultValue: when the attribute is absent, the indexer
            // returns false rather than null.
            get { return (bool) this["Shutdown"]; }
            set { this["Shutdown"] = value; }
        }

        [ConfigurationProperty("Services"), ConfigurationCollection(typeof(ServiceEntryList), AddItemName = "Service")]
        public ServiceEntryList Services {
            get { return this["Services"] as ServiceEntryList; }
        }      
    } 
}
