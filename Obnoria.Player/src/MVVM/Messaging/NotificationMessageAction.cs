/*
 * Narrows the callback message to a parameterless Action, so the compiler ensures the delegate
 * takes no arguments and callers pass none. Each constructor forwards to the matching base
 * constructor, which still rejects a null Action.
 */
using System;

namespace MVVM.Messaging
{
    /// <summary>
    /// Passes a message containing a notification string and a callback
    /// delegate to recipients registered in the Messenger class.
    /// The associated callback method takes no parameter.
    /// </summary>
    public class NotificationMessageAction : NotificationMessageWithCallback
    {
        /// <summary>
        /// Initializes a new instance of the NotificationMessageAction class.
        /// </summary>
        /// <param name="notification">The notification sent to recipients.</param>
        /// <param name="callback">The callback that recipients can use
        /// to send information back to the sender of the message.</param>
        public NotificationMessageAction(string notification, Action callback)
            : base(notification, callback)
        {
        }

        /// <summary>
        /// Initializes a new instance of the NotificationMessageAction class.
        /// </summary>
        /// <param name="sender">The sender of the message.</param>
        /// <param name="notification">The message's notification. This should be 
        /// used by the recipient to determine what the sender intends.</param>
        /// <param name="callback">The callback that recipients can use
        /// to send information back to the sender of the message.</param>
        public NotificationMessageAction(object sender, string notification, Action callback)
            : base(sender, notification, callback)
        {
        }

        /// <summary>
        /// Initializes a new instance of the NotificationMessageAction class.
        /// </summary>
        /// <param name="sender">The sender of the message.</param>
        /// <param name="target">The message's intended target.
        /// This parameter can be used to give an indication as to whom
        /// the message was intended for. Of course, this is only a
        /// suggestion, and the Messenger can be used to broadcast the message
        /// to anybody.</param>
        /// <param name="notification">The message's notification. This should be 
        /// used by the recipient to determine what the sender intends.</param>
        /// <param name="callback">The callback that recipients can use
        /// to send information back to the sender of the message.</param>
        public NotificationMessageAction(object sender, object target, string notification, Action callback)
            : base(sender, target, notification, callback)
        {
        }

        /// <summary>
        /// Executes the callback.
        /// </summary>
        public void Execute()
        {
            // Calls the base Execute with an empty argument array, which matches Action's empty
            // parameter list, and drops the null result. A call with no arguments binds to this
            // overload instead of the params one. The inherited Execute is still callable with
            // arguments, but any passed would not match an Action.
            base.Execute();
        }
    }
}
