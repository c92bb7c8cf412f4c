// Stand-in for the Com.OneSignal package: the external user id, and a received-notification handler that the host feeds.
using System.Collections.Generic;

namespace Com.OneSignal
{
    public delegate void NotificationReceived(OSNotification notification);

    public class OneSignal
    {
        NotificationReceived _received;

        OneSignal()
        {
        }

        public static OneSignal Current { get; } = new OneSignal();

        /// <summary>
        /// The id the app gave for the signed-in user, or null.
        /// </summary>
        public string ExternalUserId { get; private set; }

        public Builder StartInit(string appId)
        {
            return new Builder(this);
        }

        public void SetExternalUserId(string externalId)
        {
            ExternalUserId = externalId;
        }

        public void RemoveExternalUserId()
        {
            ExternalUserId = null;
        }

        /// <summary>
        /// Called by the host when a push notification arrives; goes to the handler given at init.
        /// </summary>
        public void Receive(string title, string body, IDictionary<string, object> data)
        {
            var payload = new OSNotificationPayload
            {
                title = title,
                body = body,
                additionalData = data == null ? new Dictionary<string, object>() : new Dictionary<string, object>(data)
            };
            _received?.Invoke(new OSNotification { payload = payload });
        }

        /// <summary>
        /// Collects the handlers until EndInit hands them to OneSignal.
        /// </summary>
        public class Builder
        {
            readonly OneSignal _oneSignal;
            NotificationReceived _received;

            internal Builder(OneSignal oneSignal)
            {
                _oneSignal = oneSignal;
            }

            public Builder HandleNotificationReceived(NotificationReceived handler)
            {
                _received = handler;
                return this;
            }

            public void EndInit()
            {
                _oneSignal._received = _received;
            }
        }
    }

    public class OSNotification
    {
        public OSNotificationPayload payload { get; set; }
    }

    public class OSNotificationPayload
    {
        public string title { get; set; }

        public string body { get; set; }

        public Dictionary<string, object> additionalData { get; set; }
    }
}
