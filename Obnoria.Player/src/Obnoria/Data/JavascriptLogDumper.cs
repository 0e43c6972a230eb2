/*
 * Forwards each logged message to a page script callback named Debug. This happens only when HTML
 * bridge access is enabled and the page URL query contains logToConsole=true; otherwise the
 * constructor returns before subscribing and callbacks stays null.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using Microsoft.SilverlightMediaFramework;
using Microsoft.SilverlightMediaFramework.Logging;
using Obnoria.Utilities.App;

namespace Obnoria.Data
{
    public class JavascriptLogDumper
    {
        private ScriptCallbacks callbacks;

        public JavascriptLogDumper()
        {
            if (!HtmlPage.IsEnabled)
                return;

            if (!HtmlPage.Document.DocumentUri.Query.Contains("logToConsole=true"))
                return;
        
            callbacks = new ScriptCallbacks();

            Logger.LogReceived += Logger_LogReceived;
        }

        private void Logger_LogReceived(object sender, SimpleEventArgs<Log> e)
        {
            callbacks.InvokeCallback("Debug", e.Result.Message);
        }
    }
}
