/*
 * Assembly-internal handler signature for control property changes.
 */

namespace Obnoria.ViewModels
{
    internal delegate void ControlPropertyChangedEventHandler(object sender, ControlPropertyChangedEventArgs e);
}
