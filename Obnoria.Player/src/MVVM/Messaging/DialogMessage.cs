using System;
using System.Windows;

namespace MVVM.Messaging
{
    /// <summary>
    /// Class used to send a message with the intention of showing a dialog window (MessageBox)
    /// </summary>
    public class DialogMessage : GenericMessage<string>
    {
        /// <summary>
        /// Initializes a new instance of the DialogMessage class.
        /// </summary>
        /// <param name="content">The notification that the message will carry.</param>
        /// <param name="callback">The callback method that will be called when the user dismisses the window.</param>
        public DialogMessage(string content, Action<MessageBoxResult> callback)
            : base(content)
        {
            Callback = callback;
        }

        /// <summary>
        /// Initializes a new instance of the DialogMessage class.
        /// </summary>
        /// <param name="sender">The message's original sender.</param>
        /// <param name="content">The notification that the message will carry.</param>
        /// <param name="callback">The callback method that will be called when the user dismisses the window.</param>
        public DialogMessage(object sender, string content, Action<MessageBoxResult> callback)
            : base(sender, content)
        {
            Callback = callback;
        }

        /// <summary>
        /// Initializes a new instance of the DialogMessage class.
        /// </summary>
        /// <param name="sender">The message's original sender.</param>
        /// <param name="target">The message's intended target. This parameter can be used
        /// to give an indication as to whether a message should be processed or not.</param>
        /// <param name="content">The notification that the message will carry.</param>
        /// <param name="callback">The callback method that will be called when the user dismisses the window.</param>
        public DialogMessage(object sender, object target, string content, Action<MessageBoxResult> callback)
            : base(sender, target, content)
        {
            Callback = callback;
        }

        /// <summary>
        /// Gets a value indicating if buttons such as OK/Cancel should be shown on the dialog window.
        /// </summary>
        public MessageBoxButton Button { get; set; }

        /// <summary>
        /// Gets the callback method that will be called when the user dismisses the window.
        /// </summary>
        public Action<MessageBoxResult> Callback { get; private set; }

        /// <summary>
        /// Gets the caption that will be shown on the dialog window.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets value that specifies the default result of the message box. This allows default response to itself if the user hits Enter on the keyboard.
        /// </summary>
        public MessageBoxResult DefaultResult { get; set; }

        /// <summary>
        /// Invokes the Callback method.
        /// </summary>
        /// <param name="result">The result of the message box (btnCancel or btnOK).</param>
        public void ProcessCallback(MessageBoxResult result)
        {
            if (Callback != null) Callback(result);
        }
    }
}
