/*
 * Message carrying a property's old and new values of type T. The three constructors differ only
 * in whether a sender and a target are passed to the base.
 */
namespace MVVM.Messaging
{
    public class PropertyChangedMessage<T> : PropertyChangedMessageBase
    {
        public PropertyChangedMessage(object sender, T oldValue, T newValue, string propertyName)
            : base(sender, propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public PropertyChangedMessage(T oldValue, T newValue, string propertyName)
            : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public PropertyChangedMessage(object sender, object target, T oldValue, T newValue, string propertyName) : base(sender, target, propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// Private setters mean only the constructors set these values, so recipients read them
        /// unchanged.
        /// </summary>
        public T NewValue { get; private set; }
        
        public T OldValue { get; private set; }
    }
}
