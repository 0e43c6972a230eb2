/*
 * Wires the login panel's controls to an AccessViewModel taken from the DataContext, all in code.
 * Two parallel control sets, a normal and a mini layout, bind to the same view-model property
 * names. Clicks and Enter presses are forwarded to view-model methods such as SubmitLogin and
 * SubmitVoucher. Messages and playback details flow back through bindings, and empty values hide
 * their elements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Obnoria.Controls.Toolbox;
using Obnoria.Converters;
using Obnoria.Data;
using Obnoria.Data.oldAndBad;
using SELDENOR.ViewModels;

namespace SELDENOR.View
{
    public delegate void AccessViewClosedEvent(object sender);
    public delegate void EnableUIEvent(bool enableUI);
    public delegate void SelectProductGroupEvent(ProductGroup pProductGroup, Product pProduct);

    public partial class LoginView : UserControl
    {
        /// <summary>
        /// Resolved on every access by casting the DataContext; it is null until an AccessViewModel
        /// is set as DataContext, and every handler below calls through it.
        /// </summary>
        public AccessViewModel ModelView { get { return DataContext as AccessViewModel; } }

        public LoginView()
        {
            InitializeComponent();

            // Links the Normal and Mini layout roots to the view model's UseSmallLayout property
            // through the shared binding helper.
            BindingUtility.CreateLayoutSwitchBindings(Normal, Mini, "UseSmallLayout");

            // The asset's image URL is a string, so the converter turns it into an ImageSource
            // before it reaches the Image.
            ProgramImage.SetBinding(Image.SourceProperty, new Binding("CurrentPlayback.Asset.ImageUrl") { Converter = new UriStringToImageSourceConverter() });
            ProgramTitle.SetBinding(TextBlock.TextProperty, new Binding("CurrentPlayback.Asset.Title") );
            // The placeholder image shows only while there is no CurrentPlayback and collapses as
            // soon as one is set.
            DefaultImage.SetBinding(Image.VisibilityProperty, new Binding("CurrentPlayback") { Converter = new EmptyToVisibilityConverter() { EmptyVisibility = Visibility.Visible, NotEmptyVisibility = Visibility.Collapsed } });

            VoucherTextBox.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("VoucherCode"));
            VoucherErrorMessage.SetBinding(TextBlock.TextProperty, new Binding("VoucherErrorMessage"));
            // The message element hides itself when the voucher error text is empty, so clearing
            // VoucherErrorMessage in the view model removes it.
            VoucherErrorMessage.AddBinding(UIElement.VisibilityProperty, "VoucherErrorMessage", BindingMode.TwoWay, new EmptyToVisibilityConverter() { EmptyVisibility = Visibility.Collapsed, NotEmptyVisibility = Visibility.Visible });

            LoginNameBox.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("LoginName"));
            // Enter in the name box moves focus to the password box instead of submitting, so a
            // login is sent from a password field or a login button.
            LoginNameBox.KeyUp += (sender, e) => { if (e.Key == Key.Enter) LoginPasswordBox.Focus(); };
            LoginPasswordBox.SetBinding(LabelledPasswordBox.PasswordProperty, BindingUtility.CreateTwoWayBinding("LoginPassword"));
            LoginPasswordBox.KeyUp += (sender, e) => { if (e.Key == Key.Enter) ModelView.SubmitLogin(); };
            RememberMeButton.SetBinding(CheckBox.IsCheckedProperty, BindingUtility.CreateTwoWayBinding("RememberLogin"));

            ErrorMessage.SetBinding(TextBlock.TextProperty, new Binding("ErrorMessage"));
            ErrorMessage.AddBinding(UIElement.VisibilityProperty, "ErrorMessage", BindingMode.TwoWay, new EmptyToVisibilityConverter() { EmptyVisibility = Visibility.Collapsed, NotEmptyVisibility = Visibility.Visible });
            // The short message is the visible text, and the longer ErrorMessageExtended appears
            // only as its tooltip.
            ErrorMessage.SetBinding(ToolTipService.ToolTipProperty, new Binding("ErrorMessageExtended"));

            // Claim voucher clicked
            VoucherButton.Click += (sender, e) => { ModelView.SubmitVoucher(); };

            // New User Clicked
            NewUserButton.Click += (sender, e) => { ModelView.NewCustomer(); };

            // Login button clicked
            LoginButton.Click += (sender, e) => { ModelView.SubmitLogin(); };

            // Resend password button clicked
            ResendPasswordButton.Click += (sender, e) => { ModelView.ShowResendPasswordDialog(); };



            // The mini layout repeats the same bindings and handlers on its own controls, against
            // the same view-model properties, so either layout can submit the login.
            LoginNameBoxMini.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("LoginName"));
            LoginNameBoxMini.KeyUp += (sender, e) => { if (e.Key == Key.Enter) LoginPasswordBoxMini.Focus(); };
            LoginPasswordBoxMini.SetBinding(LabelledPasswordBox.PasswordProperty, BindingUtility.CreateTwoWayBinding("LoginPassword"));
            LoginPasswordBoxMini.KeyUp += (sender, e) => { if (e.Key == Key.Enter) ModelView.SubmitLogin(); };
            RememberMeButtonMini.SetBinding(CheckBox.IsCheckedProperty, BindingUtility.CreateTwoWayBinding("RememberLogin"));

            ErrorMessageMini.SetBinding(TextBlock.TextProperty, new Binding("ErrorMessage"));
            ErrorMessageMini.AddBinding(UIElement.VisibilityProperty, "ErrorMessage", BindingMode.TwoWay, new EmptyToVisibilityConverter() { EmptyVisibility = Visibility.Collapsed, NotEmptyVisibility = Visibility.Visible });
            ErrorMessageMini.SetBinding(ToolTipService.ToolTipProperty, new Binding("ErrorMessageExtended"));

            // Claim voucher clicked
            VoucherButtonMini.Click += (sender, e) => { ModelView.SubmitVoucher(); };

            // New User Clicked
            NewUserButtonMini.Click += (sender, e) => { ModelView.NewCustomer(); };

            // Login button clicked
            LoginButtonMini.Click += (sender, e) => { ModelView.SubmitLogin(); };

            // Resend password button clicked
            ResendPasswordButtonMini.Click += (sender, e) => { ModelView.ShowResendPasswordDialog(); };
        }


        // Received from SSOMerge dialog
        public void ModelView_OnSSOMerge(LoginResult pLoginResult)
        {
            // Switches this control to the SSOMergeState visual state with transitions.
            VisualStateManager.GoToState(this, "SSOMergeState", true);
        }

        // Opens the SSO popup dialog
        private void OpenSSOPopup(object sender, RoutedEventArgs e)
        {
            ModelView.OpenSSOPopup();
        }
    }
}
