// Stand-in for Silverlight's System.Windows.Messaging: local messaging between plug-ins on
// one machine. The host runs no other plug-in, so a message finds no receiver.
using System;

namespace System.Windows.Messaging
{
    public class LocalMessageSender
    {
        public LocalMessageSender(string receiverName, string receiverDomain)
        {
        }

        public void SendAsync(string message)
        {
        }
    }
}
