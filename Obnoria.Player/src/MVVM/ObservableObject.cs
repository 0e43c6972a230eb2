/*
 * Base class that raises PropertyChanged for a named property and, in debug builds, can check that
 * the name is a real public property of the runtime type. Subclasses call OnPropertyChanged from
 * their setters. VerifyPropertyName is separate and is not called by OnPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace MVVM
{
    /// <summary>
    /// A base class for objects enabling property change notification.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Multicast event for notifying when a property was changed.
        /// </summary>
        /// <remarks>
        /// The PropertyChanged event must be public for the binding to
        /// work correctly in Microsoft Silverlight/WPF. This is because
        /// although the binding sets up an event handler referencing
        /// your object's PropertyChanged event, the binding is located
        /// outside of your object.
        /// </remarks>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies subscribers that the value for the specified property has changed.
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the event to a local first means a handler removed on another thread between
            // the null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Warns the developer if <paramref name="propertyName"/> is not valid.
        /// </summary>
        /// <param name="propertyName">The name of the property to verify.</param>
        /// <exception cref="System.ArgumentException">Exception is thrown if 
        /// <paramref name="propertyName"/> is not a public property belonging to object.</exception>
        [DebuggerStepThrough]
        [Conditional("DEBUG")]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            Type type = GetType();
            // GetProperty searches the public properties of the runtime type, inherited ones
            // included, so a subclass property passes. Because of Conditional("DEBUG"), calls to
            // this method are left out of builds without DEBUG, so it can only throw in debug
            // builds.
            if (type.GetProperty(propertyName) == null)
                throw new ArgumentException("Property not found", propertyName);
        }

        #endregion // INotifyPropertyChanged Members
    }
}
