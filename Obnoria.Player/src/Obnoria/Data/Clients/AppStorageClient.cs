/*
 * Keeps application settings in the site-wide IsolatedStorageSettings, with every key namespaced
 * by a prefix so several clients can share one store. If the store can't be obtained, storage
 * stays null. Each operation then raises IsolatedStorageAccessFailed and falls back to the default
 * or false instead of throwing. Get and Set behave the same way on an IsolatedStorageException.
 */
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Obnoria.Data.Clients
{
    class AppStorageClient
    {
        string propertyPrefix;
        IsolatedStorageSettings storage;

        /// <summary>
        /// With prefix "player.", Get("volume", 0.5) reads the key "player.volume" and returns 0.5
        /// if it is absent. The stored object comes back as is, so the caller must cast it.
        /// </summary>
        public object Get(string propertyName, object defaultValue)
        {
            try
            {
                if (storage == null)
				{
					InvokeFailedEvent();
					return defaultValue;
				}
					
                
                if (storage.Contains(propertyPrefix + propertyName))
					return storage[propertyPrefix + propertyName];
				
                return defaultValue;
            }
            catch (IsolatedStorageException)
            {
                InvokeFailedEvent();
                
                return defaultValue; // have to return something
            }
        }

        /// <summary>
        /// Returns false on failure so the caller knows nothing was stored; an existing key is
        /// overwritten.
        /// </summary>
        public bool Set(string propertyName, object value)
        {
            try
            {
                if (storage == null)
                {
                    InvokeFailedEvent();
                    return false;
                }

                storage[propertyPrefix + propertyName] = value;
				return true;
            }
            catch (IsolatedStorageException)
            {
                InvokeFailedEvent();
                return false;
            }
        }

        public void Reset()
        {
            if (storage == null)
            {
                InvokeFailedEvent();
                return;
            }

			// Matching keys are collected first because removing entries while enumerating Keys
			// would invalidate the enumeration. Keys without this prefix are left alone.
			List<string> removeList = new List<string>();
			foreach (var key in storage.Keys)
			{
				if (((string)key).StartsWith(propertyPrefix))
                    removeList.Add((string)key);
			}
		
			foreach (var key in removeList)
            {
                storage.Remove(key);
            }
        }

        /// <summary>
        /// Becomes false when the constructor fails to get the store. It can't change afterwards,
        /// because storage is assigned only in the constructor.
        /// </summary>
        public bool IsEnabled
        {
            get { return storage != null; }
        }

        public AppStorageClient(string prefix)
        {
            this.propertyPrefix = prefix;
            try
            {
                storage = IsolatedStorageSettings.SiteSettings;
            }
            catch (Exception)
            {
                // throws a security exception if no SilverlightPermissionsAttribute attribute is applied
                // on application object
            }
        }

        public event EventHandler IsolatedStorageAccessFailed;

        /// <summary>
        /// The event is raised only when a handler is attached, with this client as the sender.
        /// </summary>
        private void InvokeFailedEvent()
        {
            if (IsolatedStorageAccessFailed != null)
                IsolatedStorageAccessFailed(this, new EventArgs());
        }
    }
}
