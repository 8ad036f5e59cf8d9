namespace JaltaLin.Contracts
{
    /// <summary>
    /// Regular is the zero default.
    /// </summary>
    public enum MessageType
    {
        Regular,
        Reminder,
        Birthday,
        Menu,
        /// <summary>
        /// Same values as Regular and Reminder.
        /// </summary>
        Normal = Regular,
        EventReminder = Reminder
    }
}
