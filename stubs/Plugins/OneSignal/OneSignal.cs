/*
 * Stands in for the Com.OneSignal package (push notifications). There is no push service here:
 * StartInit...EndInit keeps the app's handlers, SendTag/DeleteTag do nothing, and the
 * host delivers a push with OneSignal.Current.Deliver(json) (the received handler runs) and opens
 * it with OneSignal.Current.Open(notification) (the opened handler runs), as a phone would when
 * a notification arrives and is tapped.
 */
using System;
using System.Collections.Generic;
using Com.OneSignal.Abstractions;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.OneSignal.Abstractions
{
    public enum OSInFocusDisplayOption
    {
        Notification
    }

    public class OSNotificationPayload
    {
        public string title;
        public string body;
        public Dictionary<string, object> additionalData = new Dictionary<string, object>();
    }

    public class OSNotification
    {
        public enum DisplayType
        {
            Notification
        }

        public OSNotificationPayload payload = new OSNotificationPayload();
        public DisplayType displayType;
    }

    public class OSNotificationAction
    {
        public string actionID;
    }

    public class OSNotificationOpenedResult
    {
        public OSNotification notification;
        public OSNotificationAction action;
    }
}

namespace Com.OneSignal
{
    public class OneSignal
    {
        public delegate void NotificationReceived(OSNotification notification);
        public delegate void NotificationOpened(OSNotificationOpenedResult result);

        public static OneSignal Current { get; } = new OneSignal();

        NotificationReceived received;
        NotificationOpened opened;

        public Builder StartInit(string appId)
        {
            return new Builder(this);
        }

        public void SendTag(string key, string value)
        {
        }

        public void DeleteTag(string key)
        {
        }

        /// <summary>
        /// Host hook: a push arrives. The json holds title, body and additionalData, e.g.
        /// {"title":"..","body":"..","additionalData":{"ActionType":"0",...}}; the received handler
        /// runs with it and the notification is returned (for Open).
        /// </summary>
        public OSNotification Deliver(string json)
        {
            var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            var o = JObject.Load(reader);
            var notification = new OSNotification();
            notification.payload.title = (string)o["title"];
            notification.payload.body = (string)o["body"];
            if (o["additionalData"] is JObject data)
                foreach (var p in data.Properties())
                    notification.payload.additionalData[p.Name] = p.Value is JValue v ? v.Value : p.Value.ToString();
            received?.Invoke(notification);
            return notification;
        }

        /// <summary>
        /// Host hook: the user taps a notification; the opened handler runs.
        /// </summary>
        public void Open(OSNotification notification, string actionID = null)
        {
            opened?.Invoke(new OSNotificationOpenedResult
            {
                notification = notification,
                action = new OSNotificationAction { actionID = actionID }
            });
        }

        public class Builder
        {
            readonly OneSignal owner;
            NotificationReceived received;
            NotificationOpened opened;

            internal Builder(OneSignal owner)
            {
                this.owner = owner;
            }

            public Builder HandleNotificationReceived(NotificationReceived handler)
            {
                received = handler;
                return this;
            }

            public Builder HandleNotificationOpened(NotificationOpened handler)
            {
                opened = handler;
                return this;
            }

            public Builder InFocusDisplaying(OSInFocusDisplayOption option)
            {
                return this;
            }

            public void EndInit()
            {
                owner.received = received;
                owner.opened = opened;
            }
        }
    }
}
