/*
 * Two data-contract types carry Windows service settings. WinService holds a service's name,
 * display name, start mode and start order, and WinServiceInformation also carries a reported
 * state.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceProcess;

namespace NorsaVex.CVM.Common.Core.Configuration {
    [DataContract]
    public class WinService {

        [DataMember]
        public String ServiceName { get; set; }

        [DataMember]
        public String DisplayName { get; set; }
       
        [DataMember]
        public ServiceStartMode ServiceStartType { get; set; }

        [DataMember]
        public int StartOrder { get; set; }

        public override string ToString() {
            // Joins name, start mode and order with pipes, leaving out DisplayName. For example,
            // service Svc with Automatic start and order 2 gives Svc|Automatic|2.
            return string.Format("{0}|{1}|{2}", ServiceName, ServiceStartType, StartOrder);
        }
    }

    [DataContract]
    public class WinServiceInformation {
        [DataMember]
        public String ServiceName { get; set; }

        [DataMember]
        public String DisplayName { get; set; }

        [DataMember]
        public WinServiceState State { get; set; }

        [DataMember]
        public WinServiceStartMode StartMode { get; set; }

        [DataMember]
        public int StartOrder { get; set; }
    }
}
