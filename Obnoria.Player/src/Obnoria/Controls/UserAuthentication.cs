/*
 * Drives sign-in for the player. The constructor starts loading settings, and once they load it
 * tries automatic authentication through an AutoAuthenticator. On success it stores the user in
 * User.Global and raises UserAuthenticated. If automatic sign-in isn't possible, it adds the
 * access service's view to the template root and starts a login; when LoginCompleted changes, it
 * tries automatic authentication again and removes the view. InternalState becomes READY after
 * either outcome, and AuthenticateUser acts only then. Logout goes through a separate login
 * service and clears User.Global on success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using Obnoria.Data;
using Obnoria.Data.oldAndBad;
using Obnoria.Model;
using Obnoria.Utilities;
using System.Linq;
using System.Windows.Interactivity;
using Microsoft.SilverlightMediaFramework;
using Obnoria.Services.Access;
using MVVM.Observer;

namespace Obnoria.Controls
{
	/// <summary>
	/// The template must supply a Panel named TemplateRoot, which hosts the access service's view
	/// during login.
	/// </summary>
	[TemplatePart(Name = ElementName.TemplateRoot, Type = typeof(Panel))]
    public class UserAuthentication : Control
    {
        private IAccessService accessService;
	    private Panel templateRoot;
        private Settings settings;

	    public event EventHandler<SimpleEventArgs<User>> UserAuthenticated;
        public event EventHandler<SimpleEventArgs<bool>> UserLoggedOut;
        public event EventHandler<SimpleEventArgs<Exception>> CommunicationFailed;

	    /// <summary>
	    /// Starts as INITIALIZING and is set to READY only by the two auto-authenticator outcomes.
	    /// </summary>
	    private InternalStatus InternalState { get; set; }
		
        public UserAuthentication(Settings settings, IAccessService accessService)
        {
            InternalState = InternalStatus.INITIALIZING;
            DefaultStyleKey = typeof(UserAuthentication);
            this.settings = settings;
            this.accessService = accessService;
            LoadSettings(settings);
        }

        private void RetrieveUserObject()
        {
            // A new authenticator is made for each attempt, and whichever of its two handlers
            // fires removes both.
            AutoAuthenticator autoAuthenticator = new AutoAuthenticator(settings);
            autoAuthenticator.OnAuthenticationCompleted += autoAuthenticator_OnAuthenticationCompleted;
            autoAuthenticator.OnAuthenticationNotPossible += autoAuthenticator_OnAuthenticationNotPossible;

            autoAuthenticator.TryAutoAuthenticate();
        }

	    private void autoAuthenticator_OnAuthenticationNotPossible(object sender, SimpleEventArgs<User> e)
	    {
		    ((AutoAuthenticator) sender).OnAuthenticationCompleted -= autoAuthenticator_OnAuthenticationCompleted;
		    ((AutoAuthenticator)sender).OnAuthenticationNotPossible -= autoAuthenticator_OnAuthenticationNotPossible;

			// Returns true only when an access service exists, so the login starts only then.
			if (addRemoveAccessView(true))
		    {
				accessService.InitLogin(null);
				// DoOnce runs the callback a single time, on the next change of LoginCompleted.
				accessService.Data.OnChanged(s => s.LoginCompleted).DoOnce(s => onLoginCompleted());
		    }

		    // Set to READY even without an access service, so a later AuthenticateUser call can
		    // retry.
		    InternalState = InternalStatus.READY;
	    }

		private void autoAuthenticator_OnAuthenticationCompleted(object sender, SimpleEventArgs<User> e)
		{
            ((AutoAuthenticator)sender).OnAuthenticationCompleted -= autoAuthenticator_OnAuthenticationCompleted;
            ((AutoAuthenticator)sender).OnAuthenticationNotPossible -= autoAuthenticator_OnAuthenticationNotPossible;

            // Stored globally so AuthenticateUser can answer later calls without another attempt.
            User.Global = e.Result;

			if (UserAuthenticated != null)
            {
				UserAuthenticated(this, e);
            }

			InternalState = InternalStatus.READY;
		}

        private void onLoginCompleted()
        {            
            // A second automatic attempt now that the login has finished; its result arrives
            // through the completed and not-possible handlers.
            RetrieveUserObject();
	        addRemoveAccessView(false);
        }

        private bool addRemoveAccessView(bool add)
        {
	        if (accessService != null)
	        {
		        if (add)
		        {
			        // Adds the view only when the template root exists and doesn't already hold
			        // it, so repeated calls don't add it twice.
			        if (templateRoot != null && !templateRoot.Children.Contains((FrameworkElement)accessService.AccessView))
			        {
				        templateRoot.Children.Add((FrameworkElement)accessService.AccessView);
			        }
		        }
		        else if (templateRoot != null && templateRoot.Children.Contains((FrameworkElement)accessService.AccessView))
		        {
			        templateRoot.Children.Remove((FrameworkElement)accessService.AccessView);
		        }
		        // Returns true whenever the access service exists, whether or not anything was
		        // added or removed.
		        return true;
	        }

	        return false;
        }

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			templateRoot = GetTemplateChild(ElementName.TemplateRoot) as Panel;
		}

		private void LoadSettings(Settings settings)
        {
            // SettingsLoader's events are static, so whichever handler fires removes both and this
            // instance doesn't stay subscribed.
            SettingsLoader.OnSettingsLoaded += settingsLoaded;
            SettingsLoader.OnSettingsLoadError += settingsLoadError;
            SettingsLoader.LoadSettings(settings);
        }

        private void settingsLoaded(object sender, Microsoft.SilverlightMediaFramework.Data.Settings.SettingsBase settings)
        {
			SettingsLoader.OnSettingsLoaded -= settingsLoaded;
            SettingsLoader.OnSettingsLoadError -= settingsLoadError;

            // Authentication waits for the settings because the AutoAuthenticator is constructed
            // with them.
            RetrieveUserObject();
        }

        private void settingsLoadError(object sender, SimpleEventArgs<Exception> e)
        {
			SettingsLoader.OnSettingsLoaded -= settingsLoaded;
            SettingsLoader.OnSettingsLoadError -= settingsLoadError;

            // On a load error no authentication is tried and InternalState stays INITIALIZING, so
            // AuthenticateUser keeps doing nothing.
            if (CommunicationFailed != null)
			{
                CommunicationFailed(this, e);
			}
        }

        public void TryAutoAuthenticate()
        {
        }

        /// <summary>
        /// Authenticates the current user. The logged in user object will be returned if the user is logged in accordingly.
        /// The logged in user object will be NULL if the user is not logged in.
        /// </summary>
        public void AuthenticateUser()
        {
			// Calls made before READY are ignored and raise no event.
			if(InternalState == InternalStatus.READY)
			{
                // A cached user is reported at once; otherwise a new automatic attempt runs and
                // reports through its handlers.
                if (User.Global != null)
				{
					if (UserAuthenticated != null)
					{
						UserAuthenticated(this, new SimpleEventArgs<User>(User.Global));
					}
				}
				else
				{
					RetrieveUserObject();
				}
			}
        }

        /// <summary>
        /// Performs the logout command
        /// </summary>
        public void Logout()
        {
            // Each logout uses a new service, and its result arrives in service_OnLogoutCompleted.
            var service = new WebtvLoginService();
            service.OnLogoutCompleted += service_OnLogoutCompleted;
            service.Logout();
        }

        private void service_OnLogoutCompleted(object sender, bool pSuccess)
        {
            // After a failed logout the cached user stays, but UserLoggedOut still fires with
            // false.
            if (pSuccess)
                User.Global = null;

            if (UserLoggedOut != null)
            {
                UserLoggedOut(this, new SimpleEventArgs<bool>(pSuccess));
            }
        }

		#region inner Types

		private static class ElementName
		{
			public const string TemplateRoot = "TemplateRoot";
		}

		#endregion
	}
}
