/*
 * Loads settings once into the shared Settings.Global and reports the result through static
 * events. A request whose type Global already matches is answered at once with Global. Otherwise a
 * SettingsClient fetches from the request's SettingsSource, and calls made while a fetch is
 * pending are ignored. On success the fetched data is merged into Global and OnSettingsLoaded
 * fires. On failure the pending slot is cleared and OnSettingsLoadError fires.
 */
using System;
using System.Windows;
using Microsoft.SilverlightMediaFramework;
using Microsoft.SilverlightMediaFramework.Data;
using Obnoria.Model;

namespace Obnoria.Data
{
    public static class SettingsLoader
    {
        static SettingsLoadedEvent _onSettingsLoaded;
        public static event SettingsLoadedEvent OnSettingsLoaded
        {
            add { _onSettingsLoaded += value; }
            remove { _onSettingsLoaded -= value; }
        }

        static EventHandler<SimpleEventArgs<Exception>> _onSettingsLoadError;
        public static event EventHandler<SimpleEventArgs<Exception>> OnSettingsLoadError
        {
            add { _onSettingsLoadError += value; }
            remove { _onSettingsLoadError -= value; }
        }

        /// <summary>
        /// Non-null only while a fetch is running, and doubles as the guard against overlapping
        /// fetches.
        /// </summary>
        static Obnoria.Model.Settings loadingSettings;

        public static void LoadSettings(Obnoria.Model.Settings settings)
        {
            //Check to see if there is already a global settings
            if (Obnoria.Model.Settings.Global != null && settings.GetType().IsAssignableFrom(Obnoria.Model.Settings.Global.GetType()))
            {
                if (_onSettingsLoaded != null)
                    _onSettingsLoaded(null, Obnoria.Model.Settings.Global);
                return;
            }

            //Make sure two requests to few the settings file are not occuring at once
            if (loadingSettings == null)
            {
                // A call ignored here gets its result only through OnSettingsLoaded, and its
                // settings object is not used.
                loadingSettings = settings;
                Microsoft.SilverlightMediaFramework.Data.Settings.SettingsClient settingsClient = new Microsoft.SilverlightMediaFramework.Data.Settings.SettingsClient(settings.SettingsSource);
                settingsClient.RequestCompleted += settingsClient_RequestCompleted;
                settingsClient.RequestFailed += settingsClient_RequestFailed;
                settingsClient.Fetch();
            }
        }

        static void settingsClient_RequestCompleted(object sender, SimpleEventArgs<Microsoft.SilverlightMediaFramework.Data.Settings.SettingsBase> e)
        {
            // Global is replaced only when missing or of an incompatible type. Otherwise the
            // existing instance absorbs the fetched values.
            if (Obnoria.Model.Settings.Global == null || !loadingSettings.GetType().IsAssignableFrom(Obnoria.Model.Settings.Global.GetType()))
                Obnoria.Model.Settings.Global = loadingSettings;
            Obnoria.Model.Settings.Global.Merge(e.Result);
            if (_onSettingsLoaded != null)
            {
                _onSettingsLoaded(null, Obnoria.Model.Settings.Global);
            }

            // Cleared after listeners run, so a LoadSettings call made from a handler is answered
            // from Global.
            loadingSettings = null;
        }

        static void settingsClient_RequestFailed(object sender, SimpleEventArgs<Exception> e)
        {
            loadingSettings = null;

            if(_onSettingsLoadError!=null)
                _onSettingsLoadError(null,e);
        }

    }

}
