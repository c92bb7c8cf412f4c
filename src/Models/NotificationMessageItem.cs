using System;

namespace ralnelia.Models
{
    /// <summary>
    /// A push notification kept on the device.
    /// </summary>
    public class NotificationMessageItem
    {
        public string Title { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// The sender's user id, when the notification names one.
        /// </summary>
        public string UserId { get; set; }

        public DateTime ReceivedDate { get; set; }
    }
}
