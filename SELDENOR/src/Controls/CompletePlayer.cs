/*
 * Extends the shared Obnoria player with a channel menu, a build readout, a playback statistics
 * reporter and script-facing calls for login, logout and user lookup. The constructors pick the
 * settings source, then wire the authentication, playback-ready and resize handlers. ApplySettings
 * writes the app name and version into the settings, creates the shared static logger once, and
 * sets up the entry-change logger and view model. Login outcomes from the embedded login view, the
 * web login service, auto-authentication and the base class event all reach
 * OnUserAuthenticationUpdated, which raises UserAuthenticationUpdated with the user and a status
 * name. Communication failures and unexplained login failures raise UserAuthenticationFailed
 * instead.
 */
using System;
using System.Windows.Controls;
using System.Windows;

using Microsoft.SilverlightMediaFramework.Player;
using Obnoria.Controls;
using SELDENOR.Player.Model;
using Obnoria.Model;
using SELDENOR.Player.Views;
using SELDENOR.Services.Access;


using System.Windows.Browser;
using Microsoft.SilverlightMediaFramework;
using Obnoria.Model.Helpers;
using Obnoria.Data;
using Obnoria.Data.oldAndBad;
using Obnoria.Utilities.App;

namespace SELDENOR.Controls
{
    /// <summary>
    /// Player element that uses the complete set of views found in Obnoria.View.
    /// </summary>
    [ScriptableType]
    public class CompletePlayer : Obnoria.Controls.CompletePlayer
    {

        /// <summary>
        /// The member names are sent to listeners as the message text of UserAuthenticationUpdated
        /// through ToString, so renaming a member changes what script receives.
        /// </summary>
        private enum AuthenticationStatus { LOGGED_IN, LOGGED_OUT, USER_AVAILABLE, USER_NOT_AVAILABLE, INVALID_CREDENTIALS };

        /// <summary>
        /// Created at most once per player, on whichever of MediaOpened or PlaybackReadyToStart
        /// fires first; the null check in both handlers keeps a second reporter and its threads
        /// from starting.
        /// </summary>
        private ReportingSilverlightApp2.StatisticsProcess statisticsProcess;

        /// <summary>
        /// Replaced with a new instance on each SetupEntryChangeLogger call; playlist entry changes
        /// on this player's media element reach script through it.
        /// </summary>
        protected Obnoria.Utilities.App.ScriptCallbacks scriptCallbacks;

        /// <summary>
        /// Static, so only the first player whose ApplySettings runs builds it; later players in
        /// the same app reuse it, and their AppName and AppVersion are never written into their
        /// settings.
        /// </summary>
        private static SELDENOR.Player.Logging.FennoniaLogger fennoniaLogger;

        /// <summary>
        /// Static and shared by all players; every SetupEntryChangeLogger call adds another
        /// EntryChanged handler, and each handler checks the sender so it reacts only to its own
        /// player's media element.
        /// </summary>
        private static PlaylistEntryChangeLogger entryChangeLogger;

        protected ChannelMenuView channelMenu;
        protected UserAuthentication userAuthentication;
        protected WebtvLoginService loginService;

        /// <summary>
        /// settingsPath takes the host as {0}, and the doubled braces come through that first
        /// format as a literal {0}, which is left as the placeholder for the referrer.
        /// </summary>
        private static string settingsHost = "player-settings.example";
        private static string settingsPath = @"http://{0}/webtv/obnoria/sl/settings.do?referrer={{0}}";

        /// <summary>
        /// Always built from the static default host, so it does not reflect a settingsServer
        /// passed to the two-string constructor; the build readout in OnApplyTemplate shows this
        /// host.
        /// </summary>
        protected override string SettingsUrl
        {
            get { return String.Format(settingsPath, settingsHost); }
        }

        public event EventHandler<DataAndMessageEventArgs<Obnoria.Data.User, string>> UserAuthenticationUpdated;
        public event EventHandler UserAuthenticationFailed;

        public CompletePlayer()
            : base(new SELDENOR.Player.Model.Settings())
        {
            initialize();
        }

        public CompletePlayer(string referrer)
            : base(new SELDENOR.Player.Model.Settings(), referrer, null)
        {
            initialize();
        }

        /// <summary>
        /// Formats the given server into settingsPath, so the base receives a settings address
        /// whose referrer placeholder is still open.
        /// </summary>
        public CompletePlayer(string settingsServer, String referrer)
            : base(new SELDENOR.Player.Model.Settings(), string.Format(settingsPath, settingsServer), referrer, null)
        {
            initialize();
        }

        /// <summary>
        /// Shared by every constructor. It sets the style key, supplies the access service, and
        /// hooks the events that report authentication to script, start statistics and clip the
        /// player on resize.
        /// </summary>
        private void initialize()
        {

            // Without this the control would look up the base class's default style instead of
            // this class's template.
            this.DefaultStyleKey = typeof(CompletePlayer);

            accessService = new AccessService();

            isAccessViewsEnabled = true; // Optional

            // Authentication reported by the base class itself reaches script as LOGGED_IN.
            this.UserAuthenticated += new EventHandler<SimpleEventArgs<Obnoria.Data.User>>(CompletePlayer_UserAuthenticated);
            this.PlaybackReadyToStart += new EventHandler<SimpleEventArgs<PlaybackDetails>>(CompletePlayer_PlaybackReadyToStart);

            this.SizeChanged += new SizeChangedEventHandler(CompletePlayer_SizeChanged);
        }

        /// <summary>
        /// Clips drawing to the control's current bounds, so content placed outside is not painted
        /// past the player. For example, a 640 by 360 player gets a clip rectangle from (0,0) of
        /// size 640 by 360.
        /// </summary>
        private void CompletePlayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            System.Windows.Media.RectangleGeometry r = new System.Windows.Media.RectangleGeometry();
            r.Rect = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
            this.Clip = r;
        }

        /// <summary>
        /// base.ApplySettings runs first so Settings is loaded before it is read. The casts below
        /// expect Settings to be the SELDENOR settings type, which every constructor passes to the
        /// base.
        /// </summary>
        protected override void ApplySettings()
        {
            base.ApplySettings();
            if (fennoniaLogger == null)
            {
                // A set AppVersion is joined to the base player's Version with a slash, so "2.1"
                // and "1.0" give "2.1/1.0"; otherwise Version alone is stored.
                if (string.IsNullOrEmpty(AppVersion))
                {
                    (Settings as SELDENOR.Player.Model.Settings).AppVersion = Version;
                }
                else
                {
                    (Settings as SELDENOR.Player.Model.Settings).AppVersion = AppVersion + '/' + Version;
                }

                if (string.IsNullOrEmpty(AppName))
                {
                    string fullAssemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                    string[] nameParts = fullAssemblyName.Split(',');
                    if (nameParts.Length > 0)
                    {
                        (Settings as SELDENOR.Player.Model.Settings).AppName = nameParts[0];
                    }
                    else
                    {
                        (Settings as SELDENOR.Player.Model.Settings).AppName = fullAssemblyName;
                    }
                }
                else
                {
                    (Settings as SELDENOR.Player.Model.Settings).AppName = AppName;
                }

                // Built after AppName and AppVersion are stored, so the settings object it
                // receives already holds them.
                fennoniaLogger = new SELDENOR.Player.Logging.FennoniaLogger(Settings as SELDENOR.Player.Model.Settings);
            }
            // These run on every ApplySettings call, not only the first, so the view model is
            // replaced and another entry-change handler is added each time.
            SetupEntryChangeLogger();
            SetupViewModel();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template lacks this part, or it is of another type, channelMenu stays null
            // and the menu wiring in SetupBindingsAndEvents is skipped.
            channelMenu = ((FrameworkElement)this.GetTemplateChild("ChannelMenu")) as ChannelMenuView;
            if (channelMenu != null)
            {
                // The menu is disabled unless EnableChannelMenu was set before the template was
                // applied; App sets it in the object initializer.
                channelMenu.IsEnabled = EnableChannelMenu;
            }

            // Show build info in the VersionText field
            TextBlock versionText = this.GetTemplateChild("VersionText") as TextBlock;
            if (versionText != null)
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                System.Reflection.AssemblyName name = new System.Reflection.AssemblyName(assembly.FullName);
                // The format indexes are out of order. {2} is this assembly's version, {1} is the
                // base player's Version, and {3} is the host of SettingsUrl.
                versionText.Text = string.Format("{0} build {2}. Obnoria.Player build: {1}. Server: {3}", name.Name, Version, name.Version.ToString(), new Uri(SettingsUrl).Host);
            }
        }

        /// <summary>
        /// Either this handler or the playback-ready handler may create the reporter first; the
        /// other then finds it non-null and does nothing.
        /// </summary>
        private void mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (statisticsProcess == null)
                statisticsProcess = new ReportingSilverlightApp2.StatisticsProcess(this, mediaElement,
                    GetTemplateChild("DebugText") as TextBlock);
        }

        private void CompletePlayer_PlaybackReadyToStart(object sender, SimpleEventArgs<PlaybackDetails> e)
        {
            if (statisticsProcess == null)
                statisticsProcess = new ReportingSilverlightApp2.StatisticsProcess(this, mediaElement,
                    GetTemplateChild("DebugText") as TextBlock);
        }

        /// <summary>
        /// mediaElement and videoPlayer are dereferenced here, so they must already exist when the
        /// base calls this.
        /// </summary>
        protected override void SetupBindingsAndEvents()
        {
            RetrieveUserObject();
            
            base.SetupBindingsAndEvents();

            mediaElement.MediaOpened += new RoutedEventHandler(mediaElement_MediaOpened);

            // The menu is wired only when the template supplied a ChannelMenuView and
            // EnableChannelMenu is true. Selecting an asset plays it by id, and activating the
            // player controls also activates the menu.
            if (channelMenu != null && EnableChannelMenu) {
                channelMenu.MenuEvent += (s, e) =>
                {
                    if (e.Type == MenuEventArgs.EVENT_TYPE.MENU_SELECTED)
                    {
                        this.Play(e.Asset.AssetId);
                    }
                };

                videoPlayer.ControlsActivated += (s, e2) => channelMenu.Activate() ;            
            }
        }

        /// <summary>
        /// Virtual so a subclass can put its own view model into additionalData.
        /// </summary>
        protected virtual void SetupViewModel()
        {
            additionalData = new SELDENOR.Player.ViewModels.PlayerViewModel();
        }

        protected virtual void SetupEntryChangeLogger()
        {
            if (entryChangeLogger == null)
                entryChangeLogger = new PlaylistEntryChangeLogger();
            entryChangeLogger.EntryChanged += new EventHandler<SimpleEventArgs<SimpleEntryInfo>>(entryChangeLogger_EntryChanged);

            // scriptCallbacks exists only after ApplySettings has run, and the entry-change
            // handler relies on it.
            scriptCallbacks = new ScriptCallbacks();
        }

        void entryChangeLogger_EntryChanged(object sender, SimpleEventArgs<SimpleEntryInfo> e)
        {
            // The shared logger may report entries from other players' media elements; only
            // changes on this player's mediaElement go to the PlaylistEntryChanged script
            // callback.
            if (sender == mediaElement)
            {
                scriptCallbacks.InvokeCallback("PlaylistEntryChanged", e.Result, this);
            }
        }

        /// <summary>
        /// Read only when the shared logger is first created, so it has to be set before settings
        /// are applied.
        /// </summary>
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        /// <summary>
        /// Read both when the template is applied and when events are set up.
        /// </summary>
        public Boolean EnableChannelMenu { get; set; }


        /**
         * 
         * 
         * STANDALONE AUTHENTICATION
         * 
         **/
        public void AuthenticateUser()
        {
            // On the first call the login view is created, added to the template root and hooked.
            // Later calls only make it visible again, and every call starts a new authentication
            // round.
            if (userAuthentication == null)
            {
                // The view gets its own new AccessService rather than the one stored in
                // accessService.
                userAuthentication = new UserAuthentication(Settings, new AccessService());
                templateRoot.Children.Add(userAuthentication);

                userAuthentication.UserAuthenticated += new System.EventHandler<SimpleEventArgs<Obnoria.Data.User>>(userAuthentication_UserAuthenticated);
                userAuthentication.UserLoggedOut += new System.EventHandler<SimpleEventArgs<bool>>(userAuthentication_UserLoggedOut);
                userAuthentication.CommunicationFailed += new System.EventHandler<SimpleEventArgs<Exception>>(userAuthentication_CommunicationFailed);
            }
            else
            {
                userAuthentication.Visibility = System.Windows.Visibility.Visible;
            }
            userAuthentication.AuthenticateUser();
        }

        public void FetchCurrentUser()
        {
            // A user already held in User.Global is reported at once as USER_AVAILABLE; otherwise
            // auto-authentication is tried.
            if (Obnoria.Data.User.Global != null)
            {
                OnUserAuthenticationUpdated(Obnoria.Data.User.Global, AuthenticationStatus.USER_AVAILABLE);
                return;
            }

            // A new authenticator on every call. Both handlers unhook themselves on either
            // outcome, so each authenticator reports to this player only once.
            Obnoria.Utilities.AutoAuthenticator authenticator = new Obnoria.Utilities.AutoAuthenticator(Settings);
            authenticator.OnAuthenticationNotPossible += new EventHandler<SimpleEventArgs<Obnoria.Data.User>>(authenticator_OnAuthenticationNotPossible);
            authenticator.OnAuthenticationCompleted += new EventHandler<SimpleEventArgs<Obnoria.Data.User>>(authenticator_OnAuthenticationCompleted);
            authenticator.TryAutoAuthenticate();
        }

        void authenticator_OnAuthenticationCompleted(object sender, SimpleEventArgs<Obnoria.Data.User> e)
        {
            (sender as Obnoria.Utilities.AutoAuthenticator).OnAuthenticationNotPossible -= authenticator_OnAuthenticationNotPossible;
            (sender as Obnoria.Utilities.AutoAuthenticator).OnAuthenticationCompleted -= authenticator_OnAuthenticationCompleted;

            // Unlike a web login, this path does not store the user in User.Global.
            OnUserAuthenticationUpdated(e.Result, AuthenticationStatus.USER_AVAILABLE);
        }

        void authenticator_OnAuthenticationNotPossible(object sender, SimpleEventArgs<Obnoria.Data.User> e)
        {
            (sender as Obnoria.Utilities.AutoAuthenticator).OnAuthenticationNotPossible -= authenticator_OnAuthenticationNotPossible;
            (sender as Obnoria.Utilities.AutoAuthenticator).OnAuthenticationCompleted -= authenticator_OnAuthenticationCompleted;

            OnUserAuthenticationUpdated(null, AuthenticationStatus.USER_NOT_AVAILABLE);
        }

        public void Login(String username, String password, bool rememberMe)
        {
            // The login service is created by whichever of Login or Logout runs first, and its
            // handlers are hooked only then, so they are attached once.
            if (loginService == null)
            {
                loginService = new WebtvLoginService();
                loginService.OnLoginCompleted += loginService_OnLoginCompleted;
                loginService.OnLogoutCompleted += loginService_OnLogoutCompleted;
            }
            loginService.Login(username, password, rememberMe);
        }

        public void Logout()
        {
            if (loginService == null)
            {
                loginService = new WebtvLoginService();
                loginService.OnLoginCompleted += loginService_OnLoginCompleted;
                loginService.OnLogoutCompleted += loginService_OnLogoutCompleted;
            }
            loginService.Logout();
        }

        /// <summary>
        /// A failed logout raises nothing and leaves User.Global in place.
        /// </summary>
        void loginService_OnLogoutCompleted(object sender, bool pSuccess)
        {
            if (pSuccess)
            {
                Obnoria.Data.User.Global = null;
                OnUserAuthenticationUpdated(null, AuthenticationStatus.LOGGED_OUT);
            }
        }

        /// <summary>
        /// A returned user is stored as the global user and reported as LOGGED_IN. A result without
        /// a user but with a non-empty error message is reported as INVALID_CREDENTIALS. Any other
        /// result, or a transport error, raises UserAuthenticationFailed.
        /// </summary>
        void loginService_OnLoginCompleted(object sender, LoginCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                if (e.Result != null && e.Result.User != null)
                {
                    Obnoria.Data.User.Global = e.Result.User;
                    OnUserAuthenticationUpdated(e.Result.User, AuthenticationStatus.LOGGED_IN);
                }
                else if (e.Result.ErrorMessage.Length > 0)
                {
                    OnUserAuthenticationUpdated(null, AuthenticationStatus.INVALID_CREDENTIALS);
                }
                else
                {
                    if (UserAuthenticationFailed != null)
                        UserAuthenticationFailed(this, new EventArgs());
                }
            }
            else
            {
                if (UserAuthenticationFailed != null)
                    UserAuthenticationFailed(this, new EventArgs());
            }


        }

        #region UserAuthentication VIEW events
        /// <summary>
        /// Collapses the view rather than removing it, so AuthenticateUser can show the same view
        /// again.
        /// </summary>
        private void hideLoginView()
        {
            // hide view
            if (userAuthentication != null)
                userAuthentication.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Forwards the view's exception args with the view as sender, whereas login-service
        /// failures send this player with empty EventArgs.
        /// </summary>
        void userAuthentication_CommunicationFailed(object sender, SimpleEventArgs<Exception> e)
        {
            hideLoginView();
            if (UserAuthenticationFailed != null)
                UserAuthenticationFailed(sender, e);
        }

        void userAuthentication_UserLoggedOut(object sender, SimpleEventArgs<bool> e)
        {
            hideLoginView();
            // Only a successful logout clears the global user; the view is hidden either way.
            if (e.Result)
            {
                Obnoria.Data.User.Global = null;
                OnUserAuthenticationUpdated(null, AuthenticationStatus.LOGGED_OUT);
            }
        }

        void userAuthentication_UserAuthenticated(object sender, SimpleEventArgs<Obnoria.Data.User> e)
        {
            hideLoginView();
            OnUserAuthenticationUpdated(e.Result, AuthenticationStatus.LOGGED_IN);
        }
        #endregion UserAuthentication VIEW events

        void CompletePlayer_UserAuthenticated(object sender, SimpleEventArgs<Obnoria.Data.User> e)
        {
            OnUserAuthenticationUpdated(e.Result, AuthenticationStatus.LOGGED_IN);
        }

        /// <summary>
        /// The only place UserAuthenticationUpdated is raised. The status travels as its enum
        /// member name, such as "USER_NOT_AVAILABLE", and the user may be null.
        /// </summary>
        private void OnUserAuthenticationUpdated(Obnoria.Data.User user, AuthenticationStatus status)
        {
            if (UserAuthenticationUpdated != null)
                UserAuthenticationUpdated(this, new DataAndMessageEventArgs<Obnoria.Data.User, string>(user, status.ToString()));
        }
    }

    
}
