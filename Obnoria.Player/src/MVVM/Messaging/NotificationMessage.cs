/*
 * Adds a notification string to MessageBase, which the recipient reads to tell what the sender
 * wants. The three constructors mirror the base ones, and each sets the string exactly once.
 */
namespace MVVM.Messaging
{
    /// <summary>
    /// Passes a string message to recipients registered in 
    /// the Messenger class.
    /// </summary>
    public class NotificationMessage : MessageBase
    {
        /// <summary>
        /// Initializes a new instance of the NotificationMessage class.
        /// </summary>
        /// <param name="notification">The message's notification. This should be 
        /// used by the recipient to determine what the sender intends.</param>
        public NotificationMessage(string notification)
        {
            // This overload runs the parameterless base constructor, so Sender and Target stay
            // null.
            Notification = notification;
        }

        /// <summary>
        /// Initializes a new instance of the NotificationMessage class.
        /// </summary>
        /// <param name="sender">The sender of the message.</param>
        /// <param name="notification">The message's notification. This should be 
        /// used by the recipient to determine what the sender intends.</param>
        public NotificationMessage(object sender, string notification)
            : base(sender)
        {
            Notification = notification;
        }

        /// <summary>
        /// Initializes a new instance of the NotificationMessage class.
        /// </summary>
        /// <param name="sender">The message's sender.</param>
        /// <param name="target">The message's intended target.
        /// This parameter can be used to give an indication as to whom
        /// the message was intended for. Of course, this is only a
        /// suggestion, and the Messenger can be used to broadcast the message
        /// to anybody.</param>
        /// <param name="notification">The message's notification. This should be 
        /// used by the recipient to determine what the sender intends.</param>
        public NotificationMessage(object sender, object target, string notification)
            : base(sender, target)
        {
            Notification = notification;
        }

        /// <summary>
        /// Gets the notification that was passed by the sender
        /// when this message was instanciated. The notification should be used by
        /// the recipient to determine what the sender of the message intended.
        /// </summary>
        public string Notification
        {
            get;
            // The private setter fixes Notification after construction, unlike Sender and Target,
            // which subclasses may still change.
            private set;
        }
    }
}
