/*
 * Binds the payment screen to an AccessViewModel taken from the DataContext and forwards button
 * presses to it. The selected provider's Type decides which of the credit card, partner, CPA,
 * voucher and Klarna panels is shown. The provider list comes from
 * SelectedProduct.ProductProviders, and whenever it changes the first provider is selected. Card,
 * partner and voucher boxes hold two-way bindings, while the Klarna number and PIN are copied into
 * the view model just before SendKlarnaPin or SubmitPayment is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SELDENOR.ViewModels;
using Obnoria.Data;
using Obnoria.Converters;
using System.Collections.Specialized;
using Obnoria.Model;
using Obnoria.Data.oldAndBad;
using Obnoria.Controls.Toolbox;

namespace SELDENOR.View {
    public partial class PaymentView : UserControl {

        /// <summary>
        /// Null whenever DataContext is not an AccessViewModel; every handler below dereferences it
        /// without a check.
        /// </summary>
        public AccessViewModel ModelView {
            get { return DataContext as AccessViewModel; }
        }

        public PaymentView() {
            InitializeComponent();

            // CreditCard
            CreditCardPayment.SetBinding(UserControl.VisibilityProperty, createVisibilityBinding(ProductProviderType.CREDITCARD));
            PartnerPayment.SetBinding(UserControl.VisibilityProperty, createVisibilityBinding(ProductProviderType.PARTNER));
            CpaPayment.SetBinding(UserControl.VisibilityProperty, createVisibilityBinding(ProductProviderType.CPA));
            VoucherPayment.SetBinding(UserControl.VisibilityProperty, createVisibilityBinding(ProductProviderType.VOUCHER));
            KlarnaMobilPayment.SetBinding(UserControl.VisibilityProperty, createVisibilityBinding(ProductProviderType.KLARNA));

            // PaymentOptions
            PaymentOptions.SetBinding(ListBox.ItemsSourceProperty, new Binding("SelectedProduct.ProductProviders"));

            // ProductOptions
            ValueToVisibilityConverter paidProductConverter = new ValueToVisibilityConverter() { MatchVisibility = Visibility.Collapsed, MismatchVisibility = Visibility.Visible, CompareValue = true };
            ValueToVisibilityConverter voucherConverter = new ValueToVisibilityConverter() { MatchVisibility = Visibility.Visible, MismatchVisibility = Visibility.Collapsed, CompareValue = true };
            ProductOptions.SetBinding(ProductOptionsView.VisibilityProperty, new Binding("ProductSetup.IsFree") { Converter = paidProductConverter });
            VoucherInfo.SetBinding(ProductOptionsView.VisibilityProperty, new Binding("ProductSetup.IsVoucher") { Converter = voucherConverter });



            //// CreditCard
            CreditCardNumberBox.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("CardNumber"));
            CreditCardExpiryMonthBox.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("CardExpiryMonth"));
            CreditCardExpiryYearBox.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("CardExpiryYear"));
            CreditCardCvcBox.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("Cvc"));
            CvcTip.SetBinding(TextBox.VisibilityProperty, new Binding("CvcVisibility"));

            // Errors
            ErrorMessage.SetBinding(ContentControl.ContentProperty, new Binding("ErrorMessage") { Converter = new StringToTextBlockConverter() });
            // Visibility follows the same ErrorMessage text and is configured to collapse when it
            // is empty, so clearing ErrorMessage hides the error line.
            BindingUtility.AddBinding(this.ErrorMessage, UIElement.VisibilityProperty, "ErrorMessage", BindingMode.TwoWay, new EmptyToVisibilityConverter() { EmptyVisibility = Visibility.Collapsed, NotEmptyVisibility = Visibility.Visible });
            this.ErrorMessage.MouseLeftButtonUp += new MouseButtonEventHandler(ErrorMessage_MouseLeftButtonUp);

            // Partner
            PartnerLoginNameBox.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("PartnerUsername"));
            PartnerPasswordBox.SetBinding(LabelledPasswordBox.PasswordProperty, BindingUtility.CreateTwoWayBinding("PartnerPassword"));
            PartnerPaymentHeader.SetBinding(TextBlock.TextProperty, new Binding("SelectedProductProvider.ShortName"));
            PartnerPaymentHeader2.SetBinding(TextBlock.TextProperty, new Binding("SelectedProductProvider.ShortName"));

            // Voucher
            VoucherCode.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("VoucherCode"));

            // EULA
            EulaModalDialog.SetBinding(ModalDialog.VisibilityProperty, new Binding("EulaVisibility"));

            // The CVC button and the tip itself both toggle the tip, so a click on the shown tip
            // hides it again; one handler fits both events because MouseButtonEventArgs derives
            // from RoutedEventArgs.
            CreditCardCvcButton.Click += new RoutedEventHandler(CreditCardCvcButton_Click);
            CvcTip.MouseLeftButtonUp += new MouseButtonEventHandler(CreditCardCvcButton_Click);
            NextButton.Click += new RoutedEventHandler(NextButton_Click);
            GetPinButton.Click += new RoutedEventHandler(GetPinButton_Click);

            PaymentOptions.ItemsChanged += new ListBoxGeneric.ItemsChangedEventHandler(PaymentOptions_ItemChanged);
        }

        /// <summary>
        /// Opens the error dialog only when ErrorMessageExtended is non-empty, showing the short
        /// and the extended text separated by a blank line; otherwise the click does nothing.
        /// </summary>
        void ErrorMessage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // If Error message has a more extended error description
            // show it in the error dialog on top
            if (!string.IsNullOrEmpty(ModelView.ErrorMessageExtended)) {
                ErrorDetails.Text = ModelView.ErrorMessage + "\r\n\r\n" + ModelView.ErrorMessageExtended;
                ErrorDialog.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The mobile number is copied before the call so that SendKlarnaPin sees it; the asset id
        /// is -1 when nothing is playing.
        /// </summary>
        void GetPinButton_Click(object sender, RoutedEventArgs e) {
            ModelView.Mobilenumber = KlarnaMobilenumber.Text;
            ModelView.SendKlarnaPin(ModelView.SelectedProductGroup, ModelView.SelectedProduct, ModelView.SelectedProductProvider, ModelView.CurrentPlayback == null ? -1 : ModelView.CurrentPlayback.AssetId);
        }

        /// <summary>
        /// KlarnaPin text is copied into Pincode on every Next press, whatever provider is
        /// selected, before SubmitPayment receives the same group, product, provider and playback
        /// asset id, or -1, as the PIN request.
        /// </summary>
        void NextButton_Click(object sender, RoutedEventArgs e) {
            ModelView.Pincode = KlarnaPin.Text;
            ModelView.SubmitPayment(ModelView.SelectedProductGroup, ModelView.SelectedProduct, ModelView.SelectedProductProvider, ModelView.CurrentPlayback == null ? -1 : ModelView.CurrentPlayback.AssetId);
        }

        /// <summary>
        /// Flips CvcVisibility between Visible and Collapsed; any value other than Visible, such as
        /// Hidden, becomes Visible.
        /// </summary>
        void CreditCardCvcButton_Click(object sender, RoutedEventArgs e) {
            if (ModelView.CvcVisibility == Visibility.Visible) {
                ModelView.CvcVisibility = Visibility.Collapsed;
            }
            else {
                ModelView.CvcVisibility = Visibility.Visible;
            }
         }

        /// <summary>
        /// With a non-empty list the first provider is selected, while an empty list leaves the
        /// selection as it is; the CVC tip is hidden in both cases.
        /// </summary>
        void PaymentOptions_ItemChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (PaymentOptions.Items.Count > 0) {
                PaymentOptions.SelectedIndex = 0;
            }
            ModelView.CvcVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Resets the card, partner and Klarna fields and both error texts of the view model to
        /// empty strings.
        /// </summary>
        void Clear() {
            ModelView.CardNumber = String.Empty;
            ModelView.CardExpiryMonth = String.Empty;
            ModelView.CardExpiryYear = String.Empty;
            ModelView.Cvc = String.Empty;
            ModelView.ErrorMessage = String.Empty;
            ModelView.ErrorMessageExtended = String.Empty;
            ModelView.PartnerUsername = String.Empty;
            ModelView.PartnerPassword = String.Empty;
            ModelView.Mobilenumber = String.Empty;
            ModelView.Pincode = String.Empty;
        }

        /// <summary>
        /// Acts only when the click's original source is a RadioButton whose Tag holds a
        /// ProductProvider; any other source or Tag leaves SelectedProductProvider unchanged.
        /// </summary>
        private void PaymentOptionRadio_Click(object sender, RoutedEventArgs e) {
            RadioButton rb = e.OriginalSource as RadioButton;
            if (rb != null) {
                ProductProvider pp = rb.Tag as ProductProvider;
                if (pp != null) {
                    ModelView.SelectedProductProvider = pp;
                }
            }
        }

        /// <summary>
        /// Each payment panel gets its own binding to SelectedProductProvider.Type, with a
        /// converter set to show on a match with pType and collapse otherwise, so a KLARNA provider
        /// sets the Klarna panel visible and the other panels collapsed.
        /// </summary>
        private Binding createVisibilityBinding(ProductProviderType pType) {
            return new Binding("SelectedProductProvider.Type") {
                    Converter = new ValueToVisibilityConverter() { MatchVisibility = Visibility.Visible, MismatchVisibility = Visibility.Collapsed, CompareValue = pType }
                };
        }
    }
}
