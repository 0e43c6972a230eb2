/*
 * Routes named calls to a JavaScript object found on the plug-in's host page, returning null
 * whenever that object or the named method is unavailable or the call throws.
 */
using System;
using System.Windows;
using System.Windows.Browser;

namespace Obnoria.Utilities.App
{
    public class ScriptCallbacks
    {

        private ScriptObject callbacks;

        public ScriptCallbacks()
        {
            if (Application.Current.Host.Settings.EnableHTMLAccess)
            {
                // The object is looked up once here, preferring callbackObj and falling back to
                // obnoriaCallbackRouter.
                callbacks = (ScriptObject)HtmlPage.Plugin.GetProperty("callbackObj");

                if (callbacks == null)
                {
                    callbacks = (ScriptObject)HtmlPage.Plugin.GetProperty("obnoriaCallbackRouter");
                }
            }
        }

        public object InvokeCallback(string methodName, params object[] args)
        {

            if (callbacks == null || callbacks.GetProperty(methodName) == null)
            {
                return null;
            }
            else
            {
                try
                {
                    return callbacks.Invoke(methodName, args);
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
        }

    }
}
