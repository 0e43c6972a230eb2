/*
 * Holds an optional sender and intended target for a message passed between objects. Both are set
 * only through the constructors or by subclasses, since the setters are protected.
 */
namespace MVVM.Messaging
{
    /// <summary>
    /// Base class for passing a message between two objects. After creating
    /// a message, it is passed to a <see cref="Messenger"/>.
    /// </summary>
    public class MessageBase
    {
        /// <summary>
        /// Initializes a new instance of the MessageBase class.
        /// </summary>
        public MessageBase()
        {
        }

        /// <summary>
        /// Initializes a new instance of the MessageBase class.
        /// </summary>
        /// <param name="sender">The message's sender.</param>
        public MessageBase(object sender)
        {
            // The parameterless constructor leaves Sender null; a subclass can still set it later
            // through the protected setter.
            Sender = sender;
        }

        /// <summary>
        /// Initializes a new instance of the MessageBase class.
        /// </summary>
        /// <param name="sender">The message's sender.</param>
        /// <param name="target">The message's intended target.
        /// This parameter can be used to give an indication as to whom
        /// the message was intended for. Of course, this is only a
        /// suggestion, and the Messenger can be used to broadcast the message
        /// to anybody.</param>
        public MessageBase(object sender, object target)
            : this(sender)
        {
            // Nothing in this class acts on Target beyond storing it, so the target is only a hint
            // to whoever reads the message.
            Target = target;
        }

        /// <summary>
        /// Gets the message's sender.
        /// </summary>
        public object Sender
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the message's intended target. This property can be used to
        /// give an indication as to whom the message was intended for.
        /// Of course, this is only a suggestion, and the Messenger can be
        /// used to broadcast the message to anybody.
        /// </summary>
        public object Target
        {
            get;
            protected set;
        }
    }
}
