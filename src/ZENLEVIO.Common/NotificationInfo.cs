/*
 * Broadcasts user messages through two static events, one for information and one for errors, so
 * any code can report without a reference to whatever displays them. A message's kind and text are
 * fixed at construction, and a message raised with no subscriber is dropped.
 */
namespace ZENLEVIO.Common
{
    using System;

    public enum EEventType
    {
        Info,
        Error,
    }

    /// <summary>
    /// A message for the user; the static events hand it to whatever the host subscribed.
    /// </summary>
    public class NotificationInfo
    {
        public static event Action<NotificationInfo> NotifyInfo;
        public static event Action<NotificationInfo> NotifyException;

        public NotificationInfo(EEventType eventType, string message)
        {
            EventType = eventType;
            Message = message;
        }

        public EEventType EventType { get; private set; }

        public string Message { get; private set; }

        public static void RaiseNotifyInfo(string message)
        {
            RaiseNotifyInfo(new NotificationInfo(EEventType.Info, message));
        }

        public static void RaiseNotifyInfo(NotificationInfo notificationInfo)
        {
            // The local copy keeps an unsubscribe on another thread, between the check and the
            // call, from leaving a null delegate to invoke.
            Action<NotificationInfo> notifyInfo = NotifyInfo;
            if (notifyInfo != null)
            {
                notifyInfo(notificationInfo);
            }
        }

        public static void RaiseNotifyException(NotificationInfo notificationInfo)
        {
            // There is no string overload here, so callers build the NotificationInfo themselves.
            Action<NotificationInfo> notifyException = NotifyException;
            if (notifyException != null)
            {
                notifyException(notificationInfo);
            }
        }
    }
}
