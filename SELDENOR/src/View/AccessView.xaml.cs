/*
 * Drives a multi-step access flow (login, subscription products, registration, payment and
 * completion) from an AccessViewModel held as DataContext. The constructor binds each step panel's
 * visibility to the view model's CurrentStep, so changing the step in the view model switches what
 * is shown. IAccessView calls pass their data on to the view model, and internal callbacks tie
 * view-model changes to controls and to this view's own events. ModelView is read from
 * DataContext, so the view model must be assigned through IAccessView.AccessViewModel before any
 * forwarding call or handler runs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Obnoria.Controls.Toolbox;
using Obnoria.Converters;
using Obnoria.Data;
using Obnoria.Data.oldAndBad;
using Obnoria.Model;
using Obnoria.Services.Access;
using SELDENOR.ViewModels;

namespace SELDENOR.View
{
    public partial class AccessView : UserControl, IAccessView
    {
        #region Events, setup & teardown
        /// <summary>
        /// Raised without arguments by ModelView_OnLogin and ModelView_OnPaymentComplete, each
        /// after a null check, so having no subscriber is allowed.
        /// </summary>
        public event AccessViewModel.LoginEvent OnLogin;
        public event AccessViewModel.PaymentCompleteEvent OnPaymentComplete;

        /// <summary>
        /// Yields null when DataContext is unset or is not an AccessViewModel, and every member
        /// that dereferences it then throws NullReferenceException.
        /// </summary>
        public AccessViewModel ModelView
        {
            get
            {
                return this.DataContext as AccessViewModel;
            }
        }

        public AccessView()
        {
            InitializeComponent();

            // The overlay is visible only while UiEnabled matches false, so it covers the steps
            // until the view model turns UiEnabled back on.
            var uiEnabled = new Binding("UiEnabled")
            {
                Converter = new ValueToVisibilityConverter()
                {
                    MatchVisibility = Visibility.Visible,
                    MismatchVisibility = Visibility.Collapsed,
                    CompareValue = false
                }
            };

            DisableLayer.SetBinding(UserControl.VisibilityProperty, uiEnabled);

            // Each panel gets its own compare value; for example, ProductsStep is visible when
            // CurrentStep equals Subscription and collapsed for any other step.
            LoginStep.SetBinding(UserControl.VisibilityProperty, createStepVisibilityBinding(AccessViewModel.MenuStep.Welcome));
            ProductsStep.SetBinding(UserControl.VisibilityProperty, createStepVisibilityBinding(AccessViewModel.MenuStep.Subscription));
            RegistrationStep.SetBinding(UserControl.VisibilityProperty, createStepVisibilityBinding(AccessViewModel.MenuStep.Registration));
            PaymentStep.SetBinding(UserControl.VisibilityProperty, createStepVisibilityBinding(AccessViewModel.MenuStep.Payment));
            CompletedStep.SetBinding(UserControl.VisibilityProperty, createStepVisibilityBinding(AccessViewModel.MenuStep.Completed));
            
            // These bindings name only a path, so they resolve against DataContext and start
            // working once the view model is assigned.
            EmailAddressBox.SetBinding(TextBox.TextProperty, BindingUtility.CreateTwoWayBinding("ResendPasswordEmail"));
            EmailAddressError.SetBinding(TextBlock.TextProperty, BindingUtility.CreateTwoWayBinding("ResendPasswordError"));
            ResendPasswordModalDialog.SetBinding(UIElement.VisibilityProperty, BindingUtility.CreateTwoWayBinding("ResendPasswordDialog"));
            ResendPasswordReceitModalDialog.SetBinding(UIElement.VisibilityProperty, BindingUtility.CreateTwoWayBinding("ResendPasswordReceitDialog"));
            SendPasswordButton.Click += SendPasswordButton_Click;
            // Pressing Enter in the email box starts the same resend as clicking the send button.
            EmailAddressBox.KeyUp += (sender, e) => { if (e.Key == Key.Enter) { ModelView.ResendPassword(); } };
        }
        
        void SendPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            ModelView.ResendPassword();
        }
        #endregion Events, setup & teardown

        #region IAccessView

        IAccessService IAccessView.AccessService { get; set; }

        IAccessViewModel IAccessView.AccessViewModel
        {
            get { return this.DataContext as IAccessViewModel; }
            // Assigning here replaces DataContext, which re-points every binding set up in the
            // constructor at the new view model.
            set { this.DataContext = value; }
        }

        public void ShowLogin(PlaybackDetails playback)
        {
            ModelView.InitLogin(playback);
        }

        /// <summary>
        /// A null productGroupId or productId reaches the view model as -1, so a call with
        /// productId null passes -1; productGroups and program are not passed on.
        /// </summary>
        public void ShowPurchase(PlaybackDetails playback, List<ProductGroup> productGroups, Asset program, int? productGroupId, int? productId)
        {
            ModelView.InitPurchase(playback, productGroupId ?? -1, productId ?? -1);
        }

        public void ShowReceipt(string orderId, CompletedOrderDetails orderResult, Asset program, List<ProductGroup> productGroups, int? productGroupId, int? productId)
        {
            ModelView.ShowReceipt(orderId);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Both product option lists get the same index so the registration and payment steps show
        /// the same choice, and the payment method goes back to its first entry.
        /// </summary>
        public void SelectProduct(int selectedIndex)
        {
            this.RegistrationStep.ProductOptions.ProductLockingOptions.SelectedIndex = selectedIndex; 
            this.PaymentStep.ProductOptions.ProductLockingOptions.SelectedIndex = selectedIndex;
            this.PaymentStep.PaymentOptions.SelectedIndex = 0; 
        }

        #endregion

        #region Internal callbacks

        /// <summary>
        /// Reacts only to ScaleFactor and applies it to both axes, so the password dialog scales
        /// evenly.
        /// </summary>
        internal void ModelView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ScaleFactor")
            {
                this.PwdDialogScale.ScaleX = this.ModelView.ScaleFactor;
                this.PwdDialogScale.ScaleY = this.ModelView.ScaleFactor;
            }
        }

        void ModelView_OnPaymentComplete()
        {
            // Setting UiEnabled collapses DisableLayer through its binding before listeners are
            // told that payment is done.
            this.ModelView.UiEnabled = true;

            if (this.OnPaymentComplete != null)
            {
                this.OnPaymentComplete();
            }
        }

        internal void ModelView_OnSSOMerge(LoginResult loginResult)
        {
            this.LoginStep.ModelView_OnSSOMerge(loginResult);
        }

        /// <summary>
        /// Empties the error texts and every entered field on the view model, card details
        /// included, and collapses the CVC field.
        /// </summary>
        private void Clear()
        {
            this.ModelView.ErrorMessage = string.Empty;
            this.ModelView.ErrorMessageExtended = string.Empty;

            this.ModelView.LoginName = string.Empty;
            this.ModelView.LoginPassword = string.Empty;

            this.ModelView.VoucherCode = string.Empty;
            this.ModelView.VoucherErrorMessage = string.Empty;

            this.ModelView.FirstName = string.Empty;
            this.ModelView.LastName = string.Empty;
            this.ModelView.EmailAddress = string.Empty;
            this.ModelView.MobileNumber = string.Empty;
            this.ModelView.Nickname = string.Empty;
            this.ModelView.Birthdate = string.Empty;
            this.ModelView.Zip = string.Empty;

            this.ModelView.CardNumber = string.Empty;
            this.ModelView.CardExpiryMonth = string.Empty;
            this.ModelView.CardExpiryYear = string.Empty;
            this.ModelView.Cvc = string.Empty;
            this.ModelView.CvcVisibility = Visibility.Collapsed;

            this.ModelView.PartnerUsername = string.Empty;
            this.ModelView.PartnerPassword = string.Empty;

            this.ModelView.RegisterLoginName = string.Empty;
            this.ModelView.RegisterPassword = string.Empty;
            this.ModelView.RegisterConfirmPassword = string.Empty;
            this.ModelView.Mobilenumber = string.Empty;
            this.ModelView.Pincode = string.Empty;
        }

        #endregion Internal callbacks

        #region Private helpers

        private void ModelView_OnLogin(LoginResult loginResult)
        {
            if (this.OnLogin != null)
            {
                this.OnLogin();
            }
        }

        /// <summary>
        /// A new binding and converter are built for each step because each one needs its own
        /// CompareValue.
        /// </summary>
        private Binding createStepVisibilityBinding(AccessViewModel.MenuStep step)
        {
            return new Binding("CurrentStep")
            {
                Converter = new ValueToVisibilityConverter()
                {
                    MatchVisibility = Visibility.Visible,
                    MismatchVisibility = Visibility.Collapsed,
                    CompareValue = step
                }
            };
        }

        #endregion Private helpers
    }
}
