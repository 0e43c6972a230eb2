/*
 * Switches the browser plug-in host between full-screen and windowed display each time its trigger
 * fires.
 */
using System.Windows.Interactivity;
using System.Windows;

namespace Obnoria.Behaviors
{
    public class FullscreenTriggerAction : TriggerAction<UIElement>
    {
        protected override void Invoke(object parameter)
        {
            Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
        }
    }
}
