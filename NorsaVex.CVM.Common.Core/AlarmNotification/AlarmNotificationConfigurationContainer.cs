using System.Collections.Generic;
using System.Runtime.Serialization;

namespace NorsaVex.CVM.Common.Core.AlarmNotification
{
    /// <summary>
    /// Configuration container for the AlarmNotificationService.
    /// </summary>
    [DataContract]
    public class AlarmNotificationConfigurationContainer
    {
        /// <summary>
        /// The notifications.
        /// </summary>
        [DataMember]
        public List<AlarmNotificationConfiguration> NotificationConfigurations { get; set; } = new List<AlarmNotificationConfiguration>();

        /// <summary>
        /// Complete collection of all available alarm subscribers, which could be assigned at the <see cref="AlarmNotificationConfiguration"/>.
        /// </summary>
        [DataMember]
        public List<AlarmSubscriberGroup> SubscriberGroups { get; set; } = new List<AlarmSubscriberGroup>();

        /// <summary>
        /// The email configuration.
        /// </summary>
        [DataMember]
        public AlarmNotificationServerConfiguration EmailConfiguration { get; set; } = new AlarmNotificationServerConfiguration();
    }
}
