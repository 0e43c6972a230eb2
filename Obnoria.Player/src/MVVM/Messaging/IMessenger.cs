/*
 * Messenger contract: recipients register an action per message type, optionally receiving derived
 * types too. Send delivers messages, and unregistering works per recipient, per type or per
 * action.
 */
using System;

namespace MVVM.Messaging
{
    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);
        void Register<TMessage>(object recipient, bool receiveDerivedMessagesToo, Action<TMessage> action);
        void Send<TMessage, TTarget>(TMessage message);
        void Unregister(object recipient);
        void Unregister<TMessage>(object recipient);
        void Unregister<TMessage>(object recipient, Action<TMessage> action);
    }
}
