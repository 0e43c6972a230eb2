/*
 * Abstract base for messages that name a changed property. Each constructor passes the sender and
 * target on to MessageBase and stores the name unchanged, with no check for null or empty.
 */
using System.Linq.Expressions;

using MVVM.Helpers;

namespace MVVM.Messaging
{
    /// <summary>
    /// Base class for messages that need to carry property names.
    /// </summary>
    public abstract class PropertyChangedMessageBase : MessageBase
    {
        protected PropertyChangedMessageBase(object sender, string propertyName)
            : base(sender)
        {
            PropertyName = propertyName;
        }

        protected PropertyChangedMessageBase(object sender, object target, string propertyName)
            : base(sender, target)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// Message with no sender or target, only the property name.
        /// </summary>
        protected PropertyChangedMessageBase(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; protected set; }
    }
}
