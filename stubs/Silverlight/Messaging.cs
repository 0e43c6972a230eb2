// Stand-in for Silverlight's System.Windows.Messaging: local messaging between plug-ins on
// one machine. The host runs no other plug-in, so a message finds no receiver.
using System;

namespace System.Windows.Messaging
{
    public class LocalMessageSender
    {
        public LocalMessageSender(string receiverName, string receiverDomain)
        {
            ReceiverName = receiverName;
            ReceiverDomain = receiverDomain;
        }

        public string ReceiverName { get; private set; }
        public string ReceiverDomain { get; private set; }
        public event EventHandler<SendCompletedEventArgs> SendCompleted;

        public void SendAsync(string message)
        {
            var handler = SendCompleted;
            if (handler != null)
                handler(this, new SendCompletedEventArgs(message, new SendFailedException("No receiver named " + ReceiverName)));
        }
    }

    public class SendCompletedEventArgs : EventArgs
    {
        public SendCompletedEventArgs(string message, Exception error)
        {
            Message = message;
            Error = error;
        }

        public string Message { get; private set; }
        public Exception Error { get; private set; }
    }

    public class SendFailedException : Exception
    {
        public SendFailedException(string message) : base(message)
        {
        }
    }
}
