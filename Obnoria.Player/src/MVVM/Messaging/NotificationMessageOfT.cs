using System.Linq.Expressions;
using MVVM.Helpers;
using MVVM.Observer;

namespace MVVM.Messaging
{
    /// <summary>
    /// Generic message class with <c>enum</c> notifications.
    /// </summary>
    /// <typeparam name="T">The type of the message content.</typeparam>
    /// <example>
    /// <code>
    /// public enum SimpleTask
    /// {
    ///   START, STOP, PAUSE, RESTART
    /// }
    ///		
    /// public void OnTaskMessageReceived(NotificationMessage&lt;SimpleTask&gt; message)
    /// {
    ///     switch (message.Content)
    ///     {
    ///         case SimpleTask.START:
    ///             break;
    ///         case SimpleTask.STOP:
    ///             break;
    ///         case SimpleTask.PAUSE:
    ///             break;
    ///         case SimpleTask.RESTART:
    ///             break;
    ///     }
    /// }
    /// 
    /// public void NotifyTask()
    /// {
    ///     // The NotificationMessage&lt;SimpleTask&gt; generic type argument ensures
    ///     // the compile time safety.
    ///     Messenger.Default.Send&lt;NotificationMessage&lt;SimpleTask&gt;&gt;(new NotificationMessage&lt;SimpleTask&gt;(this,
    ///                                                                                              SimpleTask.START,
    ///                                                                                              "Start task"));
    /// }
    /// </code>
    /// </example>
    public class NotificationMessage<T> : GenericMessage<T>
    {
        public NotificationMessage(T content, string notification)
            : base(content)
        {
            Notification = notification;
        }

        public NotificationMessage(object sender, T content, string notification)
            : base(sender, content)
        {
            Notification = notification;
        }

        public NotificationMessage(object sender, object target, T content, string notification)
            : base(sender, target, content)
        {
            Notification = notification;
        }

        /// <summary>
        /// User notification sent with this message.
        /// </summary>
        public string Notification { get; private set; }
    }
}
