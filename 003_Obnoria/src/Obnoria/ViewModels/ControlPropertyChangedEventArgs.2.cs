/*
 * Assembly-internal handler signature for control property changes.
 */
using Obnoria.ViewModels.Helpers;

namespace Obnoria.ViewModels
{
    internal delegate void ControlPropertyChangedEventHandler(object sender, ControlPropertyChangedEventArgs e);
}
