using System.Collections.Generic;

namespace NorsaVex.CVM.Common.Core.AlarmNotification
{
    /// <summary>
    /// This contract limits the notification context to a specific group of subscribers <see cref="ISubscriber"/>
    /// </summary>
    public class AlarmSubscriberGroup
    {
        /// <summary>
        /// Group identifier
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Responsible subscriber
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// If this list is available, the messages will be sent to all subscriber
        /// </summary>
        public List<string> Subscribers { get; set; } = new List<string>();

    }

}
