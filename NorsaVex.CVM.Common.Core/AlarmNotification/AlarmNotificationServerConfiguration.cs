namespace NorsaVex.CVM.Common.Core.AlarmNotification
{
    /// <summary>
    /// Contract for Email notification
    /// </summary>
    public class AlarmNotificationServerConfiguration
    {
        /// <summary>
        /// If True, the email notification will be used
        /// </summary>
        public bool ServiceIsActive { get; set; } = true;


        /// <summary>
        /// Email account username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Email account password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// SMTP Host's Address
        /// </summary>
        public string SmtpHost { get; set; }

        /// <summary>
        /// SMTP Host's Port
        /// </summary>
        public uint Port { get; set; } = 25;

        /// <summary>
        /// <see cref="System.Object.ToString"/>
        /// </summary>
        /// <returns>String state</returns>
        public override string ToString()
        {
            // The password is left out of this text so it does not reach logs.
            return string.Format("Config User: {0} Host: {1}:{2}", Username, SmtpHost, Port);
        }
    }
   
    /// <summary>
    /// Contract for events <see cref="INotificationEvent"/>
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// The type of notification, which will directly triggered, if notification has been initiated.
        /// </summary>
        Instantly = 0,
        /// <summary>
        /// Use Notification with 15 minutes interval in order to summerize information for more than one event notifications
        /// </summary>
        QuarterHourly,
        /// <summary>
        /// Use Notification with 1 hour interval in order to summerize information for more than one event notifications
        /// </summary>
        Hourly,
        /// <summary>
        /// Use Notification with 12 hour interval in order to summerize information for more than one event notifications
        /// </summary>
        HalfDaily,
        /// <summary>
        /// Use Notification with 24 hour interval in order to summerize information for more than one event notifications
        /// </summary>
        Daily,
        /// <summary>
        /// Use Notification with 7 days interval in order to summerize information for more than one event notifications
        /// </summary>
        Weekly,
    }
}
