/*
 * Wires the registration form to an AccessViewModel in code, binding two parallel sets of
 * controls, a Normal layout and a Mini layout, to the same view-model properties and routing
 * button clicks to view-model methods. Because both sets use the same two-way paths, text entered
 * in one layout is held by the view model and shows in the other when UseSmallLayout switches
 * between them. Visibility of messages and product panels is derived from view-model values
 * through converters.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Obnoria.Controls.Toolbox;
using Obnoria.Converters;
using Obnoria.Data;
using SELDENOR.ViewModels;

namespace SELDENOR.View
{
    public partial class RegistrationView
    {
        /// <summary>
        /// Casts DataContext on each read and yields null when it is not an AccessViewModel; the
        /// click handlers read it only when clicked, so the DataContext can be set after
        /// construction.
        /// </summary>
        public AccessViewModel ModelView
        {
            get
            {
                return DataContext as AccessViewModel;
            }
        }
    
        public RegistrationView()
        {
            InitializeComponent();

            // Passes both layout panels and the UseSmallLayout path to the layout-switch helper.
            BindingUtility.CreateLayoutSwitchBindings(Normal, Mini, "UseSmallLayout");

            FirstNameBox.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("FirstName"));
            LastNameBox.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("LastName"));
            EmailAddressBox.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("EmailAddress"));
            MobileNumberBox.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("MobileNumber"));
            BirthdateBox.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("Birthdate"));
            ZipBox.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("Zip"));
            MobilePrefix.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("MobilePrefix"));
            UserInfoErrorMessage.SetBinding(TextBlock.TextProperty, new Binding("UserInfoErrorMessage"));
            // Shared by all error-message bindings: an empty message collapses its TextBlock, and
            // any other text shows it.
            var emptyToVisibilityConverterNormal =
                new EmptyToVisibilityConverter { EmptyVisibility = Visibility.Collapsed, NotEmptyVisibility = Visibility.Visible };

            BindingUtility.AddBinding(UserInfoErrorMessage, VisibilityProperty, "UserInfoErrorMessage", BindingMode.TwoWay, emptyToVisibilityConverterNormal);

            // Compares the bound value with true: true gives Collapsed, anything else gives
            // Visible.
            var mismatchIsConnectedValueToVisibilityConverter = new ValueToVisibilityConverter
                                                                {
                                                                    MatchVisibility = Visibility.Collapsed,
                                                                    MismatchVisibility = Visibility.Visible,
                                                                    CompareValue = true
                                                                };
            // The opposite of the converter above: a value equal to true gives Visible, anything
            // else gives Collapsed.
            var matchIsConnectedValueToVisibilityConverter = new ValueToVisibilityConverter
                                                                {
                                                                    MatchVisibility = Visibility.Visible,
                                                                    MismatchVisibility = Visibility.Collapsed,
                                                                    CompareValue = true
                                                                };
            
            // Product options show only when ProductSetup.IsFree is not true; the voucher panel
            // below shows only when IsVoucher is true.
            ProductOptions.SetBinding(VisibilityProperty, new Binding("ProductSetup.IsFree")
            {
                Converter = mismatchIsConnectedValueToVisibilityConverter
            });
            VoucherInfo.SetBinding(VisibilityProperty, new Binding("ProductSetup.IsVoucher")
            {
                Converter = matchIsConnectedValueToVisibilityConverter
            });

            BindingUtility.AddBinding(LoginNameBox, TextBox.TextProperty, "RegisterLoginName", BindingMode.TwoWay);
            // Both password fields bind two-way, so the view model holds the password and its
            // confirmation side by side.
            PasswordBox.SetBinding(LabelledPasswordBox.PasswordProperty, BindingUtility.CreateTwoWayBinding("RegisterPassword"));
            ConfirmPasswordBox.SetBinding(LabelledPasswordBox.PasswordProperty, BindingUtility.CreateTwoWayBinding("RegisterConfirmPassword"));

            AcceptEULACheck.SetBinding(ToggleButton.IsCheckedProperty, BindingUtility.CreateTwoWayBinding("AcceptEula"));
            AcceptNFFCheck.SetBinding(ToggleButton.IsCheckedProperty, BindingUtility.CreateTwoWayBinding("AcceptNFF"));

            ErrorMessage.SetBinding(TextBlock.TextProperty, new Binding("ErrorMessage"));
            BindingUtility.AddBinding(ErrorMessage, VisibilityProperty, "ErrorMessage", BindingMode.TwoWay, emptyToVisibilityConverterNormal);
            // The tooltip carries ErrorMessageExtended, so the short message shows inline and the
            // longer text on hover.
            ErrorMessage.SetBinding(ToolTipService.ToolTipProperty, new Binding("ErrorMessageExtended"));

            // Each lambda reads ModelView at click time rather than capturing it now.
            ResendPasswordButton.Click += (sender, e) => ModelView.ShowResendPasswordDialog();
            NextButton.Click += (sender, e) => ModelView.SubmitRegistration();


            // The Mini layout starts here and repeats the bindings above with the same paths,
            // leaving out birthdate, zip, mobile prefix and the EULA and NFF checkboxes.
            BindingUtility.AddBinding(FirstNameBoxMini, TextBox.TextProperty, "FirstName", BindingMode.TwoWay);
            LastNameBoxMini.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("LastName"));
            EmailAddressBoxMini.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("EmailAddress"));
            MobileNumberBoxMini.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("MobileNumber"));
            UserInfoErrorMessageMini.SetBinding(TextBlock.TextProperty, new Binding("UserInfoErrorMessage"));
            BindingUtility.AddBinding(UserInfoErrorMessageMini, VisibilityProperty, "UserInfoErrorMessage", BindingMode.TwoWay, emptyToVisibilityConverterNormal);
            // Unlike the Normal layout, which hides product options when IsFree is true, the Mini
            // layout shows a free-product message in that case.
            FreeMessage.SetBinding(VisibilityProperty, new Binding("ProductSetup.IsFree")
            {
                Converter = matchIsConnectedValueToVisibilityConverter
            });
            VoucherInfoMini.SetBinding(VisibilityProperty, new Binding("ProductSetup.IsVoucher")
            {
                Converter = matchIsConnectedValueToVisibilityConverter
            });

            LoginNameBoxMini.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("RegisterLoginName"));
            PasswordBoxMini.SetBinding(LabelledPasswordBox.PasswordProperty, BindingUtility.CreateTwoWayBinding("RegisterPassword"));
            ConfirmPasswordBoxMini.SetBinding(LabelledPasswordBox.PasswordProperty, BindingUtility.CreateTwoWayBinding("RegisterConfirmPassword"));


            ErrorMessageMini.SetBinding(TextBlock.TextProperty, new Binding("ErrorMessage"));
            BindingUtility.AddBinding(ErrorMessageMini, VisibilityProperty, "ErrorMessage", BindingMode.TwoWay, emptyToVisibilityConverterNormal);
            ErrorMessageMini.SetBinding(ToolTipService.ToolTipProperty, new Binding("ErrorMessageExtended"));

            ResendPasswordButtonMini.Click += (sender, e) => ModelView.ShowResendPasswordDialog();
            NextButtonMini.Click += (sender, e) => ModelView.SubmitRegistration();
            // BackButton is wired only here and calls GoBack; it has no Normal counterpart in this
            // constructor.
            BackButton.Click += (sender, e) => ModelView.GoBack();
        }
    }
}
