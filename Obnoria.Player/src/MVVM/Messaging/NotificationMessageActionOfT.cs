/*
 * Notification message whose callback takes one argument of type TCallbackParameter. The
 * constructors hand the notification, any sender and target, and the callback unchanged to
 * NotificationMessageWithCallback. Execute is the typed entry point a recipient calls, and it
 * packs its single argument into the untyped form the base class's Execute accepts.
 */
using System;

namespace MVVM.Messaging
{
    /// <summary>
    /// The type parameter fixes the callback's argument type at compile time for sender and
    /// recipient alike. It is unconstrained, so both value types and reference types are accepted.
    /// </summary>
    public class NotificationMessageAction<TCallbackParameter> : NotificationMessageWithCallback
    {
        /// <summary>
        ///     Initializes a new instance of the 
        /// <see cref="NotificationMessageAction{TCallbackParameter}"/> class.
        /// </summary>
        /// <param name="notification">The message's notification (see <see cref="NotificationMessageWithCallback.Notification"/> for details).</param>
        /// <param name="callback">The callback method that can be invoked by a recipient.</param>
        public NotificationMessageAction(string notification, Action<TCallbackParameter> callback)
            : base(notification, callback)
        {
        }

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="NotificationMessageAction{TCallbackParameter}"/> class.
        /// </summary>
        /// <param name="sender">The message's original sender (see <see cref="MessageBase.Sender"/> for details).</param>
        /// <param name="notification">The message's notification (see <see cref="NotificationMessageWithCallback.Notification"/> for details).</param>
        /// <param name="callback">The callback method that can be invoked by a recipient.</param>
        public NotificationMessageAction(
            object sender,
            string notification,
            Action<TCallbackParameter> callback)
            : base(sender, notification, callback)
        {
        }

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="NotificationMessageAction{TCallbackParameter}"/> class.
        /// </summary>
        /// <param name="sender">The message's original sender (see <see cref="MessageBase.Sender"/> for details).</param>
        /// <param name="target">The message's intended target (see <see cref="MessageBase.Target"/> for details).</param>
        /// <param name="notification">The message's notification (see <see cref="NotificationMessageWithCallback.Notification"/> for details).</param>
        /// <param name="callback">The callback method that can be invoked by a recipient.</param>
        public NotificationMessageAction(
            object sender,
            object target,
            string notification,
            Action<TCallbackParameter> callback)
            : base(sender, target, notification, callback)
        {
        }

        /// <summary>
        /// Executes the wrapped callback method. The return 
        /// value of the callback method can then be retrieved
        /// using the <see cref="NotificationMessageWithCallback.CallbackResult"/>
        /// property.
        /// </summary>
        /// <param name="parameter">The parameter that will be passed to the callback method.</param>
        public void Execute(TCallbackParameter parameter)
        {
            // A one-element array matches the single argument an Action<TCallbackParameter> takes.
            // A null parameter still yields an array of length one holding null, not a null array.
            // Value types are boxed into object here, so the base sees the argument only as
            // object.
            Execute(new object[] { parameter });
        }
    }
}
