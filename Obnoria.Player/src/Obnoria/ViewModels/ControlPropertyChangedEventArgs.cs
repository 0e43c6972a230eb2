/*
 * Event data pairing a changed control's dependency property with its new value; the constructor
 * sets both, and both stay settable.
 */
using System;
using System.Windows;

namespace Obnoria.ViewModels
{
    class ControlPropertyChangedEventArgs : EventArgs
    {
        public ControlPropertyChangedEventArgs(DependencyProperty controlProperty, object newValue)
        {
            ControlProperty = controlProperty;
            NewValue = newValue;
        }

        public DependencyProperty ControlProperty { get; set; }
        public object NewValue { get; set; }
    }
}
