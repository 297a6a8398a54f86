using System;

namespace NorsaVex.CVM.Common.Core.AlarmNotification
{
    /// <summary>
    /// This Contract expresses the basic notification conventions - when, why and what to send
    /// </summary>
    public class AlarmNotificationConfiguration
    {
        /// <summary>
        /// If true event notification activated
        /// </summary>
        public bool IsActive { get; set; }
        
        /// <summary>
        /// The plant's name as string
        /// </summary>
        public string Plant { get; set; }
        
        /// <summary>
        /// The node id of the node in the {Plant}.
        /// </summary>
        public int NodeId { get; set; } = 1; //The parent is defined as TreeNode with node id 1.

        /// <summary>
        /// Subscriber's account name 
        /// </summary>
        public string SubscriberName { get; set; }

        /// <summary>
        /// The subscriber's Guid 
        /// </summary>
        public string SubscriberGuid { get; set; }

        /// <summary>
        /// The nodes alarm state is the notification base
        /// </summary>
        public string NodePath { get; set; }

        /// <summary>
        /// The node's caption
        /// </summary>
        public string NodeCaption { get; set; }

        /// <summary>
        /// If true, the status <see cref="AlarmState.ALARM"/> will be triggered for notification.
        /// </summary>
        public bool Alert { get; set; }

        /// <summary>
        /// If true, the status <see cref="AlarmState.DANGER"/> will be triggered for notification.
        /// </summary>
        public bool Danger { get; set; }

        /// <summary>
        /// If true, the status <see cref="AlarmState.SYSTEM"/> will be triggered for notification.
        /// </summary>
        public bool System { get; set; }

        /// <summary>
        /// If true, the notification is based on the database event <see cref="AlarmState.MONITORING_EVENTS"/>.
        /// </summary>
        public bool Event { get; set; }

        /// <summary>
        /// Time interval for notification (see <see cref="NotificationType"/>
        /// </summary>
        public NotificationType NotificationType { get; set; }

        /// <summary>
        /// If this day is declared, every notification, also, Email and SMS, should be blocked
        /// </summary>
        public Weekdays DayInWeek { get; set; }

        /// <summary>
        /// If time is declared, every notification, also, Email and SMS, should be sent on time or at least on this time
        /// </summary>
        public DateTime Time { get; set; }

        ///<summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        ///</summary>
        ///
        ///<returns>
        ///A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        ///</returns>
        ///<filterpriority>2</filterpriority>
        public override string ToString()
        {
            // Used for log output only; null fields appear as empty text.
            return string.Format("Rule: {0} Plant: {1}/{2} Type: {3}", SubscriberName, Plant, NodeCaption, NotificationType);
        }
    }
}
