namespace NorsaVex.CVM.Common.Core.AlarmNotification
{
    /// <summary>
    /// Days of the week used by the alarm notification, including a value for no day.
    /// </summary>
    public enum Weekdays : int
    {
        /// <summary>
        /// No day is declared.
        /// </summary>
        NoDay = 0,
        /// <summary>
        /// Monday.
        /// </summary>
        Monday = 1,
        /// <summary>
        /// Tuesday.
        /// </summary>
        Tuesday = 2,
        /// <summary>
        /// Wednesday.
        /// </summary>
        Wednesday = 3,
        /// <summary>
        /// Thursday.
        /// </summary>
        Thursday = 4,
        /// <summary>
        /// Friday.
        /// </summary>
        Friday = 5,
        /// <summary>
        /// Saturday.
        /// </summary>
        Saturday = 6,
        /// <summary>
        /// Sunday.
        /// </summary>
        Sunday = 7,
    }
}
