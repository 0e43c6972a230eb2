/*
 * Extends a notification with a delegate the recipient can invoke to answer the sender. Every
 * constructor rejects a null callback before storing it, so Execute can rely on _callback being
 * set. Because the delegate is untyped, the arguments and the return value are matched to its
 * signature only at call time.
 */
using System;

namespace MVVM.Messaging
{
    /// <summary>
    /// Passes a string message (<see cref="NotificationMessage.Notification"/>) and a callback 
    /// method to the recipient. Recipients can execute the callback method 
    /// and provide additional meta data as a parameter to the callback method.
    /// </summary>
    public class NotificationMessageWithCallback : NotificationMessage
    {
        /// <summary>
        /// Readonly and checked in every constructor, so it is never null once the object exists.
        /// </summary>
        private readonly Delegate _callback;

        /// <summary>
        /// Initializes a new instance of the NotificationMessageWithCallback class.
        /// </summary>
        /// <param name="notification">The notification sent to recipients.</param>
        /// <param name="callback">The callback that recipients can use
        /// to send information back to the sender of the message.</param>
        public NotificationMessageWithCallback(string notification, Delegate callback)
            : base(notification)
        {
            // The base constructor has already run when this check throws, but the exception still
            // stops the half-built message from reaching anyone.
            CheckCallback(callback);
            _callback = callback;
        }

        /// <summary>
        /// Initializes a new instance of the NotificationMessageWithCallback class.
        /// </summary>
        /// <param name="sender">The sender of the message.</param>
        /// <param name="notification">The message's notification. This should be 
        /// used by the recipient to determine what the sender intends.</param>
        /// <param name="callback">The callback that recipients can use
        /// to send information back to the sender of the message.</param>
        public NotificationMessageWithCallback(object sender, string notification, Delegate callback)
            : base(sender, notification)
        {
            CheckCallback(callback);
            _callback = callback;
        }

        /// <summary>
        /// Initializes a new instance of the NotificationMessageWithCallback class.
        /// </summary>
        /// <param name="sender">The sender of the message.</param>
        /// <param name="target">The message's intended target.
        /// This parameter can be used to give an indication as to whom
        /// the message was intended for. Of course, this is only a
        /// suggestion, and the Messenger can be used to broadcast the message
        /// to anybody.</param>
        /// <param name="notification">The message's notification. This should be 
        /// used by the recipient to determine what the sender intends.
        /// same type as the callback parameter.</param>
        /// <param name="callback">The callback that recipients can use
        /// to send information back to the sender of the message.</param>
        public NotificationMessageWithCallback(object sender, object target, string notification, Delegate callback)
            : base(sender, target, notification)
        {
            CheckCallback(callback);
            _callback = callback;
        }

        /// <summary>
        /// Executes the callback and passes optional parameters to it.
        /// </summary>
        /// <param name="arguments">Contains the arguments that will be passed to
        /// the callback when executed.</param>
        /// <returns>The return type is object and not <see langword="T"/>, because
        /// this class is not strongly typed.</returns>
        public virtual object Execute(params object[] arguments)
        {
            // DynamicInvoke matches the arguments to the delegate's parameters by reflection, so a
            // wrong count or type throws at call time, not compile time. An exception thrown by
            // the callback arrives wrapped in TargetInvocationException, and a void callback
            // returns null.
            return _callback.DynamicInvoke(arguments);
        }

        private static void CheckCallback(Delegate callback)
        {
            if (callback == null)
            {
                // The exception names the "callback" parameter so the failing constructor argument
                // is clear.
                throw new ArgumentNullException("callback", "Callback may not be null");
            }
        }
    }
}
