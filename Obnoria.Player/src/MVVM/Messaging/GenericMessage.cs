/*
 * Wraps a single typed value for the messaging system. Each constructor passes its sender and
 * target to MessageBase and then stores the content as given, without checks. The protected setter
 * means only this class and its subclasses can replace the content after construction, so
 * receivers see a read-only value.
 */
namespace MVVM.Messaging
{
    /// <summary>
    /// A message class that can transport one piece of 
    /// typed content to a receiving part of the application.
    /// </summary>
    /// <typeparam name="T">The type of the content.</typeparam>
    public class GenericMessage<T> : MessageBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericMessage&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="content">The message content.</param>
        public GenericMessage(T content)
        {
            // Uses MessageBase's parameterless constructor; only the content is set here.
            this.Content = content;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericMessage&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="sender">The message sender.</param>
        /// <param name="content">The message content.</param>
        public GenericMessage(object sender, T content)
            : base(sender)
        {
            this.Content = content;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericMessage&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="sender">The message sender.</param>
        /// <param name="target">The message's intended target. This parameter can be used
        /// to give an indication as to whom the message was intended for. Of course
        /// this is only a visual hint for other developers. The MessengerInstance
        /// is still performing its duty and sends the message to every recipients
        /// who registered for this message.</param>
        /// <param name="content">The message content.</param>
        public GenericMessage(object sender, object target, T content)
            : base(sender, target)
        {
            // Sender and target go to MessageBase unchanged; the content may be null or
            // default(T), since nothing checks it.
            this.Content = content;
        }

        #endregion

        /// <summary>
        /// Gets or sets the message's content;
        /// </summary>
        public T Content { get; protected set; }
    }
}
