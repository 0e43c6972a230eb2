/*
 * Signs the user in automatically once settings have loaded. The constructor starts loading the
 * settings, and a TryAutoAuthenticate call made before loading finishes is remembered and replayed
 * when loading succeeds. After loading, the user-object service is asked for the current user; the
 * result raises OnAuthenticationCompleted, after storing the user in User.Global, or otherwise
 * OnAuthenticationNotPossible. A settings load error raises CommunicationFailed instead.
 */
using System;
using Obnoria.Data.oldAndBad;
using Obnoria.Controls;
using Microsoft.SilverlightMediaFramework.Data.Settings;
using Microsoft.SilverlightMediaFramework;
using Obnoria.Data;
using Obnoria.Model;

namespace Obnoria.Utilities
{
    public class AutoAuthenticator
    {
        public event EventHandler<SimpleEventArgs<User>> OnAuthenticationCompleted;
        public event EventHandler<SimpleEventArgs<User>> OnAuthenticationNotPossible;
        public event EventHandler<SimpleEventArgs<Exception>> CommunicationFailed;


        private InternalStatus InternalState {get;set;}
        private bool AuthenticateWhenReady { get; set; }

        public AutoAuthenticator(Settings settings)
        {
            InternalState = InternalStatus.INITIALIZING;
            AuthenticateWhenReady = false;
            LoadSettings(settings);

        }

        public void TryAutoAuthenticate()
        {
            if (InternalState == InternalStatus.READY)
            {
                UserObjectService service = new UserObjectService();
                service.OnUserObjectReady += new UserObjectService.UserObjectReadyEvent(UserObjectService_OnUserObjectReady);
                service.GetUserObject();
            }
            else
            {
                // The call is deferred: settingsLoaded reruns this method once the state becomes
                // READY.
                AuthenticateWhenReady = true;
            }
        }

        private void LoadSettings(Settings settings)
        {
            SettingsLoader.OnSettingsLoaded += new SettingsLoadedEvent(settingsLoaded);
            SettingsLoader.OnSettingsLoadError += new EventHandler<SimpleEventArgs<Exception>>(settingsLoadError);
            SettingsLoader.LoadSettings(settings);

        }

        private void settingsLoaded(object sender, SettingsBase settings)
        {

            // Both handlers are removed on either outcome, so this instance handles one load
            // result only once; removal matches the delegates by target and method.
            SettingsLoader.OnSettingsLoaded -= new SettingsLoadedEvent(settingsLoaded);
            SettingsLoader.OnSettingsLoadError -= new EventHandler<SimpleEventArgs<Exception>>(settingsLoadError);

            InternalState = InternalStatus.READY;

            if (AuthenticateWhenReady)
            {
                TryAutoAuthenticate();
            }


        }

        private void settingsLoadError(object sender, SimpleEventArgs<Exception> e)
        {
            SettingsLoader.OnSettingsLoaded -= new SettingsLoadedEvent(settingsLoaded);
            SettingsLoader.OnSettingsLoadError -= new EventHandler<SimpleEventArgs<Exception>>(settingsLoadError);

            // The state stays INITIALIZING, so later TryAutoAuthenticate calls only set the flag
            // and never reach the service.
            if (CommunicationFailed != null)
            {
                CommunicationFailed(this, e);
            }
        }

        private void UserObjectService_OnUserObjectReady(object sender, LoginCompletedEventArgs e)
        {
            if (e.Result != null && e.Result.Success)
            {
                User.Global = e.Result.User;
                if (OnAuthenticationCompleted != null)
                {
                    OnAuthenticationCompleted(this, new SimpleEventArgs<User>(e.Result.User));
                }
            }
            else
            {
                if (OnAuthenticationNotPossible != null)
                {
                    // A failed result still passes on its user when one was returned; a null
                    // result passes null.
                    OnAuthenticationNotPossible(this,new SimpleEventArgs<User>(e.Result != null ? e.Result.User : null));
                }
            }
        }
    }
}
