/*
 * Drives a multi-step access flow for playback: sign-in, choosing a product, registering a new
 * user and paying. Each step and form field is exposed as a notifying property for data binding.
 * Most commands validate input, disable the UI and call an injected service, and the service
 * answers through an event whose handler re-enables the UI, sets error texts and moves
 * CurrentStep. Product data arrives through GetProductSetup and its ready handler, which filter
 * and preselect products before a step is chosen. Outward events and the LoginCompleted and
 * PaymentCompleted flags tell the host when the flow ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Browser;
using System.Windows;
using System.Text.RegularExpressions;
using Obnoria.Data;
using Obnoria.Data.oldAndBad;
using Obnoria.Model;
using Obnoria.Services.Access;

namespace SELDENOR.ViewModels
{
    public class AccessViewModel : MVVM.ViewModelBase, IAccessViewModel
    {
        /// <summary>
        /// Steps in flow order. GoBack maps Registration and Payment back to Subscription and
        /// Subscription to Welcome, while several handlers jump straight to Payment or Completed.
        /// </summary>
        public enum MenuStep { Welcome = 0, Subscription = 1, Registration = 2, Payment = 3, Completed = 4 }

        /// <summary>
        /// Events raised toward the host. The code that raises them checks for subscribers first,
        /// so an unsubscribed event is simply skipped. OnSSOMerge reuses the LoginEvent signature.
        /// </summary>
        public delegate void LoginEvent();
        public event LoginEvent OnLogin;
        public delegate void LogoutEvent();
        public event LogoutEvent OnLogout;
        public event LoginEvent OnSSOMerge;
        public delegate void RegisterEvent(bool result);
        public event RegisterEvent OnRegistered;
        public delegate void PaymentCompleteEvent();
        public event PaymentCompleteEvent OnPaymentComplete;
        public delegate void CloseEvent();
        public event CloseEvent OnAccessViewClose;
        /// <summary>
        /// Carries the index of the chosen product within SelectedProductGroup.Products, as
        /// computed in ProductsStep_OnSelectProductGroup.
        /// </summary>
        public delegate void ProductSetupReadyEvent(int preSelectedIndex);
        public event ProductSetupReadyEvent OnProductSelected;

        /// <summary>
        /// Services are fixed at construction, and the constructor subscribes to their completion
        /// events; that is how login, product, registration and payment results come back to this
        /// class.
        /// </summary>
        private readonly ILoginService loginService;
        private readonly IProductService productService;
        private readonly IRegistrationService registrationService;
        private readonly IPurchaseService purchaseService;

        /// <summary>
        /// Address for the account merge. It is set only when a login fails with error type sso and
        /// is read again by OpenSSOPopup, so the popup needs such a failure first.
        /// </summary>
        private string ssoMergeUrl;

        private System.Windows.Visibility _viewVisibility;
        /// <summary>
        /// Starts Collapsed. The login, free-registration and EndPurchaseAndPlay paths collapse it
        /// when the flow ends, and ViewVisible wraps it as a boolean.
        /// </summary>
        public System.Windows.Visibility ViewVisibility
        {
            get
            {
                return _viewVisibility;
            }
            set
            {
                _viewVisibility = value;
                OnPropertyChanged("ViewVisibility");
            }
        }

        private System.Windows.Visibility _voucherVisibility;
        /// <summary>
        /// Visible only when the constructor's enablePayment flag is true; nothing else in this
        /// class changes it.
        /// </summary>
        public System.Windows.Visibility VoucherVisibility
        {
            get
            {
                return _voucherVisibility;
            }
            set
            {
                _voucherVisibility = value;
                OnPropertyChanged("VoucherVisibility");
            }
        }

        /// <summary>
        /// Copied into every payment and pin transaction built here. AccessService fills it from
        /// the global settings.
        /// </summary>
        public string Referrer { get; set; }

        private MenuStep _currentStep;
        /// <summary>
        /// Raises a change on every assignment, even when the value is the same, so bound views
        /// react each time.
        /// </summary>
        public MenuStep CurrentStep
        {
            get
            {
                return _currentStep;
            }
            set
            {
                _currentStep = value;
                OnPropertyChanged("CurrentStep");
            }
        }

        private bool _uiEnabled;
        /// <summary>
        /// Set false while a service call is pending and back to true in the matching result
        /// handler.
        /// </summary>
        public bool UiEnabled
        {
            get
            {
                return _uiEnabled;
            }
            set
            {
                _uiEnabled = value;
                OnPropertyChanged("UiEnabled");
            }
        }

        /// <summary>
        /// Plain property without change notification. InitLogin sets it false, while InitPurchase
        /// and a paid registration set it true. It decides whether a selection leads to Payment or
        /// to Registration.
        /// </summary>
        public bool IsLoggedIn
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the user returned by a successful login.
        /// </summary>
        public User User
        {
            get;
            set;
        }

        private PlaybackDetails _currentPlayback;
        public PlaybackDetails CurrentPlayback
        {
            get
            {
                return _currentPlayback;
            }
            set
            {
                _currentPlayback = value;
                OnPropertyChanged("CurrentPlayback");
                // Fills a missing image address from the asset id. The first placeholder gets
                // AssetId / 1000 by integer division and the second gets the full id, so 123456
                // gives 123 and 123456. The change notification above runs before this fill.
                // InitLogin and InitPurchase fill the address before assigning, so for them the
                // notified object already carries it.
                if (_currentPlayback != null && _currentPlayback.Asset != null && string.IsNullOrEmpty(_currentPlayback.Asset.ImageUrl) && _currentPlayback.AssetId > 0)
                {
                    _currentPlayback.Asset.ImageUrl = string.Format(@"http://media.example/tvid/VMan-P{0}/VMan-P{1}.jpg", _currentPlayback.AssetId / 1000, _currentPlayback.AssetId);
                }
            }
        }

        private bool _useSmallLayout;
        public bool UseSmallLayout
        {
            get
            {
                return _useSmallLayout;
            }
            set
            {
                _useSmallLayout = value;
                OnPropertyChanged("UseSmallLayout");
            }
        }

        private double _actualScaledWidth;
        public double ActualScaledWidth
        {
            get
            {
                return _actualScaledWidth;
            }
            set
            {
                _actualScaledWidth = value;
                OnPropertyChanged("ActualScaledWidth");
                // AccessService feeds the view's ActualWidth here on every size change. Below 500
                // the small layout is used with a scale factor of 1.5, otherwise 1.0. For example,
                // 480 gives the small layout and 1.5, while 500 gives the normal layout and 1.0.
                UseSmallLayout = (_actualScaledWidth < 500.0);
                ScaleFactor = UseSmallLayout ? 1.5 : 1.0;
            }
        }

        private double _scaleFactor;
        public double ScaleFactor
        {
            get
            {
                return _scaleFactor;
            }
            set
            {
                _scaleFactor = value;
                OnPropertyChanged("ScaleFactor");
            }
        }

        private System.Windows.Visibility _resendPasswordDialog;
        /// <summary>
        /// The password reset uses two dialogs. ShowResendPasswordDialog opens the entry dialog,
        /// and a valid address in ResendPassword swaps it for the receipt dialog.
        /// </summary>
        public System.Windows.Visibility ResendPasswordDialog
        {
            get
            {
                return _resendPasswordDialog;
            }
            set
            {
                _resendPasswordDialog = value;
                OnPropertyChanged("ResendPasswordDialog");
            }
        }

        private System.Windows.Visibility _resendPasswordReceitDialog;
        public System.Windows.Visibility ResendPasswordReceitDialog
        {
            get
            {
                return _resendPasswordReceitDialog;
            }
            set
            {
                _resendPasswordReceitDialog = value;
                OnPropertyChanged("ResendPasswordReceitDialog");
            }
        }

        private string _resendPasswordEmail;
        public string ResendPasswordEmail
        {
            get
            {
                return _resendPasswordEmail;
            }
            set
            {
                _resendPasswordEmail = value;
                OnPropertyChanged("ResendPasswordEmail");
            }
        }

        private string _resendPasswordError;
        public string ResendPasswordError
        {
            get
            {
                return _resendPasswordError;
            }
            set
            {
                _resendPasswordError = value;
                OnPropertyChanged("ResendPasswordError");
            }
        }

        private string _programImageUrl;
        public string ProgramImageUrl
        {
            get
            {
                return _programImageUrl;
            }
            set
            {
                _programImageUrl = value;
                OnPropertyChanged("ProgramImageUrl");
            }
        }

        private string _programTitle;
        public string ProgramTitle
        {
            get
            {
                return _programTitle;
            }
            set
            {
                _programTitle = value;
                OnPropertyChanged("ProgramTitle");
            }
        }

        private string _voucherCode;
        public string VoucherCode
        {
            get
            {
                return _voucherCode;
            }
            set
            {
                _voucherCode = value;
                OnPropertyChanged("VoucherCode");
            }
        }

        private string _voucherErrorMessage;
        public string VoucherErrorMessage
        {
            get
            {
                return _voucherErrorMessage;
            }
            set
            {
                _voucherErrorMessage = value;
                OnPropertyChanged("VoucherErrorMessage");
            }
        }

        private System.Windows.Visibility _voucherErrorMessageVisibility;
        public System.Windows.Visibility VoucherErrorMessageVisibility
        {
            get
            {
                return _voucherErrorMessageVisibility;
            }
            set
            {
                _voucherErrorMessageVisibility = value;
                OnPropertyChanged("VoucherErrorMessageVisibility");
            }
        }

        private string _loginName;
        /// <summary>
        /// Sign-in credentials read by SubmitLogin. SubmitRegistration also copies the registration
        /// credentials into them when it falls back to a login.
        /// </summary>
        public string LoginName
        {
            get
            {
                return _loginName;
            }
            set
            {
                _loginName = value;
                OnPropertyChanged("LoginName");
            }
        }

        private string _loginPassword;
        public string LoginPassword
        {
            get
            {
                return _loginPassword;
            }
            set
            {
                _loginPassword = value;
                OnPropertyChanged("LoginPassword");
            }
        }

        private bool _rememberLogin;
        public bool RememberLogin
        {
            get
            {
                return _rememberLogin;
            }
            set
            {
                _rememberLogin = value;
                OnPropertyChanged("RememberLogin");
            }
        }

        private string _productOptionsHeading;
        public string ProductOptionsHeading
        {
            get
            {
                return _productOptionsHeading;
            }
            set
            {
                _productOptionsHeading = value;
                OnPropertyChanged("ProductOptionsHeading");
            }
        }

        private string _productName;
        public string ProductName
        {
            get
            {
                return _productName;
            }
            set
            {
                _productName = value;
                OnPropertyChanged("ProductName");
            }
        }

        private string _productDetails;
        public string ProductDetails
        {
            get
            {
                return _productDetails;
            }
            set
            {
                _productDetails = value;
                OnPropertyChanged("ProductDetails");
            }
        }

        private DateTime _productExpiryDate;
        public DateTime ProductExpiryDate
        {
            get
            {
                return _productExpiryDate;
            }
            set
            {
                _productExpiryDate = value;
                OnPropertyChanged("ProductExpiryDate");
            }
        }

        private string _price;
        public string Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
                OnPropertyChanged("Price");
            }
        }

        private string _period;
        public string Period
        {
            get
            {
                return _period;
            }
            set
            {
                _period = value;
                OnPropertyChanged("Period");
            }
        }

        private string _productNote1;
        public string ProductNote1
        {
            get
            {
                return _productNote1;
            }
            set
            {
                _productNote1 = value;
                OnPropertyChanged("ProductNote1");
            }
        }

        private string _productNote2;
        public string ProductNote2
        {
            get
            {
                return _productNote2;
            }
            set
            {
                _productNote2 = value;
                OnPropertyChanged("ProductNote2");
            }
        }

        private ProductSetup _productSetup;
        /// <summary>
        /// Current offer. It is null while GetProductSetup waits or after a failed fetch, and
        /// SubmitVoucher and NewCustomer replace it with synthetic setups. Its IsFree and IsVoucher
        /// flags steer the login and registration result handlers.
        /// </summary>
        public ProductSetup ProductSetup
        {
            get
            {
                return _productSetup;
            }
            set
            {
                _productSetup = value;
                OnPropertyChanged("ProductSetup");
            }
        }

        private string _productSetupErrorMessage;
        public string ProductSetupErrorMessage
        {
            get
            {
                return _productSetupErrorMessage;
            }
            set
            {
                _productSetupErrorMessage = value;
                OnPropertyChanged("ProductSetupErrorMessage");
            }
        }

        private ProductGroup _selectedProductGroup;
        public ProductGroup SelectedProductGroup
        {
            get
            {
                return _selectedProductGroup;
            }
            set
            {
                _selectedProductGroup = value;
                OnPropertyChanged("SelectedProductGroup");
            }
        }

        private Product _selectedProduct;
        public Product SelectedProduct
        {
            get
            {
                return _selectedProduct;
            }
            set
            {
                _selectedProduct = value;
                OnPropertyChanged("SelectedProduct");
            }
        }

        private ProductProvider _selectedProductProvider;
        public ProductProvider SelectedProductProvider
        {
            get
            {
                return _selectedProductProvider;
            }
            set
            {
                _selectedProductProvider = value;
                OnPropertyChanged("SelectedProductProvider");
            }
        }

        private int _filterProductGroupId;
        /// <summary>
        /// Filters passed to GetProductSetup, where zero or less means no filter. The ready handler
        /// can overwrite the group filter with the group that holds the filtered product.
        /// </summary>
        public int FilterProductGroupId
        {
            get
            {
                return _filterProductGroupId;
            }
            set
            {
                _filterProductGroupId = value;
                OnPropertyChanged("FilterProductGroupId");
            }
        }

        private int _filterProductId;
        public int FilterProductId
        {
            get
            {
                return _filterProductId;
            }
            set
            {
                _filterProductId = value;
                OnPropertyChanged("FilterProductId");
            }
        }

        private string _firstName;
        public string FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                _firstName = value;
                OnPropertyChanged("FirstName");
            }
        }

        private string _lastName;
        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                _lastName = value;
                OnPropertyChanged("LastName");
            }
        }

        private string _emailAddress;
        public string EmailAddress
        {
            get
            {
                return _emailAddress;
            }
            set
            {
                _emailAddress = value;
                OnPropertyChanged("EmailAddress");
            }
        }

        private string _mobileNumber;
        public string MobileNumber
        {
            get
            {
                return _mobileNumber;
            }
            set
            {
                _mobileNumber = value;
                OnPropertyChanged("MobileNumber");
            }
        }

        private string _mobilePrefix;
        /// <summary>
        /// Defaults to +47. SubmitRegistration trims it and drops a leading plus before joining it
        /// to the number.
        /// </summary>
        public string MobilePrefix
        {
            get
            {
                return _mobilePrefix;
            }
            set
            {
                _mobilePrefix = value;
                OnPropertyChanged("MobilePrefix");
            }
        }

        private string _gender;
        public string Gender
        {
            get
            {
                return _gender;
            }
            set
            {
                _gender = value;
                OnPropertyChanged("Gender");
            }
        }

        private Collection<string> _genderOptions;
        /// <summary>
        /// The first entry is a placeholder that the constructor selects. SubmitRegistration
        /// rejects any Gender containing three dots, which among these options matches only that
        /// entry.
        /// </summary>
        public Collection<string> GenderOptions
        {
            get
            {
                return _genderOptions;
            }
            set
            {
                _genderOptions = value;
                OnPropertyChanged("GenderOptions");
            }
        }

        private string _zip;
        public string Zip
        {
            get
            {
                return _zip;
            }
            set
            {
                _zip = value;
                OnPropertyChanged("Zip");
            }
        }

        private string _birthdate;
        public string Birthdate
        {
            get
            {
                return _birthdate;
            }
            set
            {
                _birthdate = value;
                OnPropertyChanged("Birthdate");
            }
        }

        private string _userInfoErrorMessage;
        public string UserInfoErrorMessage
        {
            get
            {
                return _userInfoErrorMessage;
            }
            set
            {
                _userInfoErrorMessage = value;
                OnPropertyChanged("UserInfoErrorMessage");
            }
        }

        private System.Windows.Visibility _userInfoErrorMessageVisibility;
        public System.Windows.Visibility UserInfoErrorMessageVisibility
        {
            get
            {
                return _userInfoErrorMessageVisibility;
            }
            set
            {
                _userInfoErrorMessageVisibility = value;
                OnPropertyChanged("UserInfoErrorMessageVisibility");
            }
        }

        private string _registerLoginName;
        /// <summary>
        /// Sent as both the username and the nickname of the new user; the Nickname property itself
        /// is not sent.
        /// </summary>
        public string RegisterLoginName
        {
            get
            {
                return _registerLoginName;
            }
            set
            {
                _registerLoginName = value;
                OnPropertyChanged("RegisterLoginName");
            }
        }

        private string _nickname;
        public string Nickname
        {
            get
            {
                return _nickname;
            }
            set
            {
                _nickname = value;
                OnPropertyChanged("Nickname");
            }
        }

        private string _registerPassword;
        public string RegisterPassword
        {
            get
            {
                return _registerPassword;
            }
            set
            {
                _registerPassword = value;
                OnPropertyChanged("RegisterPassword");
            }
        }

        private string _registerConfirmPassword;
        public string RegisterConfirmPassword
        {
            get
            {
                return _registerConfirmPassword;
            }
            set
            {
                _registerConfirmPassword = value;
                OnPropertyChanged("RegisterConfirmPassword");
            }
        }

        private bool _acceptEula;
        public bool AcceptEula
        {
            get
            {
                return _acceptEula;
            }
            set
            {
                _acceptEula = value;
                OnPropertyChanged("AcceptEula");
            }
        }

        private bool _acceptNFF;
        public bool AcceptNFF
        {
            get
            {
                return _acceptNFF;
            }
            set
            {
                _acceptNFF = value;
                OnPropertyChanged("AcceptNFF");
            }
        }

        private System.Windows.Visibility _eulaVisibility;
        public System.Windows.Visibility EulaVisibility
        {
            get
            {
                return _eulaVisibility;
            }
            set
            {
                _eulaVisibility = value;
                OnPropertyChanged("EulaVisibility");
            }
        }

        private string _mobilenumber;
        /// <summary>
        /// Number used by the mobile pin and payment transactions. It is separate from
        /// MobileNumber, which registration uses.
        /// </summary>
        public string Mobilenumber
        {
            get
            {
                return _mobilenumber;
            }
            set
            {
                _mobilenumber = value;
                OnPropertyChanged("Mobilenumber");
            }
        }

        private string _pincode;
        /// <summary>
        /// Pin the user enters after SendKlarnaPin; it is sent with the payment transaction. Both
        /// the constructor and Clear set it to empty.
        /// </summary>
        public string Pincode
        {
            get
            {
                return _pincode;
            }
            set
            {
                _pincode = value;
                OnPropertyChanged("Pincode");
            }
        }

        private bool _nextButtonEnabled;
        /// <summary>
        /// Starts true and is set true again when a pin request succeeds.
        /// </summary>
        public bool NextButtonEnabled
        {
            get
            {
                return _nextButtonEnabled;
            }
            set
            {
                _nextButtonEnabled = value;
                OnPropertyChanged("NextButtonEnabled");
            }
        }

        /// <summary>
        /// Order id returned by a successful pin request and sent back with the mobile payment.
        /// Clear leaves it unchanged.
        /// </summary>
        public string OrderId
        {
            get;
            set;
        }

        private string _cardNumber;
        public string CardNumber
        {
            get
            {
                return _cardNumber;
            }
            set
            {
                _cardNumber = value;
                OnPropertyChanged("CardNumber");
            }
        }

        private string _cardExpiryMonth;
        public string CardExpiryMonth
        {
            get
            {
                return _cardExpiryMonth;
            }
            set
            {
                _cardExpiryMonth = value;
                OnPropertyChanged("CardExpiryMonth");
            }
        }

        private string _cardExpiryYear;
        public string CardExpiryYear
        {
            get
            {
                return _cardExpiryYear;
            }
            set
            {
                _cardExpiryYear = value;
                OnPropertyChanged("CardExpiryYear");
            }
        }

        private string _cvc;
        public string Cvc
        {
            get
            {
                return _cvc;
            }
            set
            {
                _cvc = value;
                OnPropertyChanged("Cvc");
            }
        }

        private System.Windows.Visibility _cvcVisibility;
        /// <summary>
        /// Collapsed by Clear; nothing else in this class shows it.
        /// </summary>
        public System.Windows.Visibility CvcVisibility
        {
            get
            {
                return _cvcVisibility;
            }
            set
            {
                _cvcVisibility = value;
                OnPropertyChanged("CvcVisibility");
            }
        }

        private string _errorMessage;
        /// <summary>
        /// Short text shown to the user. Handlers set it from service results, and SubmitLogin and
        /// SubmitRegistration use it as their validation result.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        private string _errorMessageExtended;
        /// <summary>
        /// Detailed text built from an exception chain by the login and payment result handlers. It
        /// is cleared on each login attempt and after a login result that carries no error.
        /// </summary>
        public string ErrorMessageExtended
        {
            get
            {
                return _errorMessageExtended;
            }
            set
            {
                _errorMessageExtended = value;
                OnPropertyChanged("ErrorMessageExtended");
            }
        }

        private System.Windows.Visibility _errorMessageVisibility;
        public System.Windows.Visibility ErrorMessageVisibility
        {
            get
            {
                return _errorMessageVisibility;
            }
            set
            {
                _errorMessageVisibility = value;
                OnPropertyChanged("ErrorMessageVisibility");
            }
        }

        private string _partnerPaymentHeader;
        public string PartnerPaymentHeader
        {
            get
            {
                return _partnerPaymentHeader;
            }
            set
            {
                _partnerPaymentHeader = value;
                OnPropertyChanged("PartnerPaymentHeader");
            }
        }

        private string _partnerPaymentInstructions;
        public string PartnerPaymentInstructions
        {
            get
            {
                return _partnerPaymentInstructions;
            }
            set
            {
                _partnerPaymentInstructions = value;
                OnPropertyChanged("PartnerPaymentInstructions");
            }
        }

        private string _partnerUsername;
        /// <summary>
        /// Credentials for the partner provider, sent by SubmitPartnerPayment and emptied by Clear.
        /// </summary>
        public string PartnerUsername
        {
            get
            {
                return _partnerUsername;
            }
            set
            {
                _partnerUsername = value;
                OnPropertyChanged("PartnerUsername");
            }
        }

        private string _partnerPassword;
        public string PartnerPassword
        {
            get
            {
                return _partnerPassword;
            }
            set
            {
                _partnerPassword = value;
                OnPropertyChanged("PartnerPassword");
            }
        }

        /// <summary>
        /// Stores the services and subscribes to their events before setting the defaults. The
        /// payment flag only decides voucher visibility, and the remaining defaults hide every
        /// dialog and leave the terms unaccepted.
        /// </summary>
        public AccessViewModel(ILoginService loginService, IProductService productService, IRegistrationService registrationService, IPurchaseService purchaseService, bool enablePayment)
        {
            this.loginService = loginService;
            this.productService = productService;
            this.loginService.OnLoginCompleted += loginService_OnLoginCompleted;
            // Logout is reported outward only when it succeeded and something has subscribed.
            loginService.OnLogoutCompleted += (sender, success) =>
                                                  {
                                                      if (OnLogout != null)
                                                      {
                                                          if (success)
                                                          {
                                                              OnLogout();
                                                          }
                                                      }
                                                  };
            this.productService.OnProductSetupReady +=
                new GetProductSetupReadyEvent(productService_OnProductSetupReady);
            this.registrationService = registrationService;
            this.registrationService.OnRegisterUser += registrationService_OnRegisterUser;
            this.purchaseService = purchaseService;
            this.purchaseService.OnPaymentComplete += purchaseService_OnPaymentComplete;
            this.purchaseService.OnKlarnaPinStatus += purchaseService_OnKlarnaPinStatus;
            this.ViewVisibility = Visibility.Collapsed;
            // AccessService passes true, so the voucher entry is visible there.
            this.VoucherVisibility = enablePayment ? Visibility.Visible : Visibility.Collapsed;
            this.AcceptEula = false;
            this.AcceptNFF = false;
            this.NextButtonEnabled = true;
            this.EulaVisibility = Visibility.Collapsed;
            this.Pincode = "";
            this.ResendPasswordDialog = Visibility.Collapsed;
            this.ResendPasswordReceitDialog = Visibility.Collapsed;

            // When the product service reports isMock, a setup for program id 0 without filters is
            // requested at once, so products load without any Init call.
            if (this.productService.isMock)
                this.GetProductSetup(0, -1, -1);
            // Gender starts on the placeholder, so registration fails the gender check until the
            // user picks a real option.
            this.GenderOptions = new Collection<string> { "Kjønn...", "Kvinne", "Mann" };
            this.Gender = this.GenderOptions[0];
            this.MobilePrefix = "+47";
        }

        /// <summary>
        /// Replaces the product setup with one flagged both free and voucher, holding a single
        /// synthetic product with one VOUCHER provider. Because of that provider, a later
        /// SubmitPayment routes to SubmitVoucherPayment.
        /// </summary>
        public void SubmitVoucher()
        {
            this.ProductSetup = new ProductSetup();
            this.ProductSetup.IsFree = true;
            this.ProductSetup.IsVoucher = true;
            var selectedProduct = new Product();
            selectedProduct.Name = "Gavekort";
            selectedProduct.ProductProviders = new ObservableCollection<ProductProvider>();
            selectedProduct.ProductProviders.Add(new ProductProvider { Name = "Gavekort", Type = ProductProviderType.VOUCHER });
            this.SelectedProduct = selectedProduct;
            this.SelectedProductProvider = this.SelectedProduct.ProductProviders[0];
            this.SelectedProductGroup = null;
            // Signed-in users go straight to Payment, others register first. After login or
            // registration, the IsVoucher flag sends them on to Payment.
            this.CurrentStep = this.IsLoggedIn ? MenuStep.Payment : MenuStep.Registration;
        }

        /// <summary>
        /// Resets the address and error before showing the dialog, so a reopened dialog starts
        /// empty.
        /// </summary>
        public void ShowResendPasswordDialog()
        {
            this.ResendPasswordEmail = string.Empty;
            this.ResendPasswordError = string.Empty;
            this.ResendPasswordDialog = Visibility.Visible;
        }

        public void ResendPassword()
        {
            var emailRegex = new Regex(@"^([^@\,\s])+@([a-zA-Z0-9\-]+\.)+[a-zA-Z]{2,4}$");
            var emailMatch = emailRegex.Match(this.ResendPasswordEmail);
            if (emailMatch.Success)
            {
                // The receipt dialog replaces the entry dialog before the request is sent,
                // whatever the request's outcome.
                this.ResendPasswordDialog = Visibility.Collapsed;
                this.ResendPasswordReceitDialog = Visibility.Visible;
                var resendPasswordService = new ResendPasswordService();
                resendPasswordService.ResendPassword(this.ResendPasswordEmail);
            }
            else
            {
                this.ResendPasswordError = "Ikke en gyldig e-postadresse";
            }
        }

        /// <summary>
        /// Checks that both fields are filled, picking one of three messages, and only then
        /// disables the UI and starts the login. The result arrives in
        /// loginService_OnLoginCompleted, which enables the UI again.
        /// </summary>
        public void SubmitLogin()
        {
            this.ErrorMessage = "";
            this.ErrorMessageExtended = string.Empty;
            if (string.IsNullOrEmpty(this.LoginName) && string.IsNullOrEmpty(this.LoginPassword))
            {
                this.ErrorMessage = "Du må fylle ut brukernavn og passord";
            }
            else if (string.IsNullOrEmpty(this.LoginName))
            {
                this.ErrorMessage = "Du må fylle ut brukernavn";
            }
            else if (string.IsNullOrEmpty(this.LoginPassword))
            {
                this.ErrorMessage = "Du må fylle ut passord";
            }

            // Relies on ErrorMessage having been reset to empty at the top; any validation message
            // set above stops the call.
            if (this.ErrorMessage == string.Empty)
            {
                this.UiEnabled = false;
                this.loginService.Login(this.LoginName, this.LoginPassword, this.RememberLogin);
            }
        }

        /// <summary>
        /// Starts sign-up from a cleared form. Without a current playback, a synthetic free,
        /// non-voucher setup is used and the user goes straight to Registration. With one, the
        /// Subscription step shows while the real setup for that asset is fetched, and the ready
        /// handler picks the next step.
        /// </summary>
        public void NewCustomer()
        {
            this.Clear();
            if (this.CurrentPlayback == null)
            {
                var productSetupMock = new ProductSetup();
                productSetupMock.IsFree = true;
                productSetupMock.ProgramName = "TV 2 Obnoria";
                productSetupMock.IsVoucher = false;
                this.ProductSetup = productSetupMock;
                this.CurrentStep = MenuStep.Registration;
            }
            else
            {
                this.CurrentStep = MenuStep.Subscription;
                this.GetProductSetup(this.CurrentPlayback.AssetId, -1, -1);
            }
        }

        /// <summary>
        /// Empties form inputs and errors so a new flow starts blank. Step, product selection,
        /// OrderId, Gender, MobilePrefix and both acceptance flags are left as they are.
        /// </summary>
        private void Clear()
        {
            this.ErrorMessage = string.Empty;
            this.ErrorMessageExtended = string.Empty;
            this.LoginName = string.Empty;
            this.LoginPassword = string.Empty;
            this.VoucherCode = string.Empty;
            this.VoucherErrorMessage = string.Empty;
            this.FirstName = string.Empty;
            this.LastName = string.Empty;
            this.EmailAddress = string.Empty;
            this.MobileNumber = string.Empty;
            this.Nickname = string.Empty;
            this.Birthdate = string.Empty;
            this.Zip = string.Empty;
            this.CardNumber = string.Empty;
            this.CardExpiryMonth = string.Empty;
            this.CardExpiryYear = string.Empty;
            this.Cvc = string.Empty;
            this.CvcVisibility = Visibility.Collapsed;
            this.PartnerUsername = string.Empty;
            this.PartnerPassword = string.Empty;
            this.RegisterLoginName = string.Empty;
            this.RegisterPassword = string.Empty;
            this.RegisterConfirmPassword = string.Empty;
            this.Mobilenumber = string.Empty;
            this.Pincode = string.Empty;
        }

        /// <summary>
        /// Starts the flow at Welcome for the given playback as a signed-out user, with an empty
        /// form and an enabled UI. The image address is filled before CurrentPlayback is assigned,
        /// so the setter's notification already sees it.
        /// </summary>
        public void InitLogin(PlaybackDetails playback)
        {
            if (playback != null && playback.Asset != null && string.IsNullOrEmpty(playback.Asset.ImageUrl) && playback.AssetId > 0)
            {
                playback.Asset.ImageUrl = string.Format(@"http://media.example/tvid/VMan-P{0}/VMan-P{1}.jpg", playback.AssetId / 1000, playback.AssetId);
            }
            this.Clear();
            this.UiEnabled = true;
            this.CurrentPlayback = playback;
            this.CurrentStep = MenuStep.Welcome;
            this.IsLoggedIn = false;
        }

        /// <summary>
        /// Starts at Subscription as a signed-in user and fetches the setup for the asset with the
        /// given filters. playback must not be null, because its AssetId is read for the fetch.
        /// </summary>
        public void InitPurchase(PlaybackDetails playback, int productGroupId, int productId)
        {
            if (playback != null && playback.Asset != null && string.IsNullOrEmpty(playback.Asset.ImageUrl) && playback.AssetId > 0)
            {
                playback.Asset.ImageUrl = string.Format(@"http://media.example/tvid/VMan-P{0}/VMan-P{1}.jpg", playback.AssetId / 1000, playback.AssetId);
            }
            this.IsLoggedIn = true;
            this.Clear();
            this.UiEnabled = true;
            this.CurrentPlayback = playback;
            this.CurrentStep = MenuStep.Subscription;
            this.GetProductSetup(playback.AssetId, productGroupId, productId);
        }

        public void ShowReceipt(string orderId)
        {
            this.CurrentStep = MenuStep.Completed;
        }

        /// <summary>
        /// Welcome and Completed have no earlier step and stay as they are. Registration and
        /// Payment both return to Subscription, not to each other.
        /// </summary>
        public void GoBack()
        {
            switch (this.CurrentStep)
            {
                case MenuStep.Subscription:
                    this.CurrentStep = MenuStep.Welcome;
                    return;
                case MenuStep.Registration:
                    this.CurrentStep = MenuStep.Subscription;
                    return;
                case MenuStep.Payment:
                    this.CurrentStep = MenuStep.Subscription;
                    return;
            }
        }

        /// <summary>
        /// AccessService wires this event to ViewVisible = false, which collapses the view.
        /// </summary>
        public void CloseAccessView()
        {
            if (OnAccessViewClose != null)
                OnAccessViewClose();
        }

        /// <summary>
        /// Handles the login result in three tiers. A transport error shows a generic message with
        /// details. A refused login shows the service's message, or starts an account merge for
        /// error type sso. A success stores the user and either continues a voucher flow to Payment
        /// or ends the flow.
        /// </summary>
        private void loginService_OnLoginCompleted(object sender, LoginCompletedEventArgs e)
        {
            this.UiEnabled = true;
            if (e.Error != null)
            {
                // Joins the messages of the exception and its inner exceptions, stopping at a null
                // inner exception or an empty message, then breaks lines after each ". ". For
                // example, an outer "A. B" with an inner "C" yields the header line, then "A.",
                // "B", an empty line and "C".
                var error = "Detaljert feil:\r\n" + e.Error.Message;
                var exception = e.Error.InnerException;
                while (exception != null && exception.Message != string.Empty)
                {
                    error += "\r\n\r\n" + exception.Message;
                    exception = exception.InnerException;
                }
                error = error.Replace(". ", ".\r\n");
                this.ErrorMessageExtended = error;
                this.ErrorMessage = "Det er dessverre ikke mulig å logge på akkurat nå.\r\nVennligst prøv igjen senere.";
                return;
            }

            var result = e.Result;
            this.ErrorMessageExtended = string.Empty;
            if (!result.Success)
            {
                // For error type sso, the error message carries the merge address. The current
                // page URI is URL-encoded and appended as a callback, and the result is opened in
                // a new browser window and kept for OpenSSOPopup. OnSSOMerge lets the view react,
                // and AccessService routes it to the view's merge handler.
                if (e.Result.ErrorType.Equals("sso"))
                {
                    this.ssoMergeUrl = e.Result.ErrorMessage + @"&callback=" + HttpUtility.UrlEncode(HtmlPage.Document.DocumentUri.ToString());
                    HtmlPage.Window.Navigate(new Uri(this.ssoMergeUrl), "_blank", "toolbar=1,menubar=1,resizable=1,scrollbars=1,top=200,left=200");
                    this.ErrorMessage = "Du må slå sammen dine TV 2-brukere før du kan gå videre.";
                    if (OnSSOMerge != null)
                        OnSSOMerge();
                }
                else
                {
                    this.ErrorMessage = result.ErrorMessage;
                }
                return;
            }

            this.ErrorMessage = string.Empty;
            this.User = result.User;
                        
            // Inside Registration, a voucher setup continues to Payment, where the voucher code is
            // redeemed; any other case ends the flow. The view is collapsed only when OnLogin has
            // a subscriber, but LoginCompleted is set either way.
            if (CurrentStep == MenuStep.Registration)
            {
                if (this.ProductSetup.IsVoucher)
                {
                    CurrentStep = MenuStep.Payment;
                }
                else
                {
                    if (OnLogin != null)
                    {
                        ViewVisibility = System.Windows.Visibility.Collapsed;
                        OnLogin();
                    }
                    LoginCompleted = true;
                }

            }
            else
            {
                if (OnLogin != null)
                {
                    ViewVisibility = System.Windows.Visibility.Collapsed;
                    OnLogin();
                }
                LoginCompleted = true;
            }
        }

        /// <summary>
        /// Reopens the merge page stored by the last sso login failure as an 800 by 600 popup at
        /// position 200,200. It does nothing when the page disallows popups.
        /// </summary>
        public void OpenSSOPopup()
        {
            if (HtmlPage.IsPopupWindowAllowed)
            {
                var popup = new HtmlPopupWindowOptions();
                popup.Left = 200;
                popup.Top = 200;
                popup.Width = 800;
                popup.Height = 600;
                HtmlPage.PopupWindow(new Uri(this.ssoMergeUrl), "new", popup);
            }
        }

        /// <summary>
        /// The outcome arrives through the OnLogoutCompleted handler set up in the constructor.
        /// </summary>
        public void Logout()
        {
            this.loginService.Logout();
        }

        /// <summary>
        /// Stores the filters for the ready handler, disables the UI and clears the previous setup
        /// and error before the asynchronous fetch. A value of -1 for either filter, as NewCustomer
        /// passes, means no filtering, because the handler filters only on values above zero.
        /// productService_OnProductSetupReady completes the call.
        /// </summary>
        public void GetProductSetup(int progId, int filterProductGroupId, int filterProductId)
        {
            this.FilterProductGroupId = filterProductGroupId;
            this.FilterProductId = filterProductId;
            this.UiEnabled = false;
            this.ProductSetup = null;
            this.ProductSetupErrorMessage = string.Empty;
            this.productService.GetProductSetup(progId, filterProductGroupId, filterProductId);
        }

        /// <summary>
        /// Picks the step once the setup is stored and filtered, working on the ProductSetup
        /// property that the calling handler set to the same object. A free setup ends at Completed
        /// for signed-in users and at Registration otherwise.
        /// </summary>
        private void OnProductSetupReady(ProductSetup productSetup)
        {
            this.UiEnabled = true;
            if (this.ProductSetup.IsFree)
            {
                this.CurrentStep = (this.IsLoggedIn ? MenuStep.Completed : MenuStep.Registration);
                return;
            }

            // With a group filter, the first remaining group is selected with its first product,
            // which moves on to Payment or Registration; an empty group leaves the step unchanged.
            // Without a filter, the step stays so the user chooses on the Subscription step.
            if (this.FilterProductGroupId > 0 && this.ProductSetup.ProductGroups.Count > 0)
            {
                if (this.ProductSetup.ProductGroups[0].Products.Count > 0)
                {
                    this.ProductsStep_OnSelectProductGroup(this.ProductSetup.ProductGroups[0], this.ProductSetup.ProductGroups[0].Products[0]);
                    return;
                }
                this.ProductsStep_OnSelectProductGroup(this.ProductSetup.ProductGroups[0], null);
            }
        }

        /// <summary>
        /// Called by the view's product step through AccessService and by OnProductSetupReady. It
        /// records the group and product, takes the product's first provider as the default and
        /// reports the product's position to the view through OnProductSelected. It then moves on
        /// to Payment when signed in, or to Registration otherwise.
        /// </summary>
        public void ProductsStep_OnSelectProductGroup(ProductGroup pProductGroup, Product pProduct)
        {
            var productIndex = 0;
            this.SelectedProductGroup = pProductGroup;
            if (pProduct != null)
            {
                this.SelectedProduct = pProduct;
                // The index is the position of the first product with the same Id. In a group with
                // Ids 4, 9 and 12, choosing 9 gives 1; if no Id matches, the index ends at the
                // group's product count.
                foreach (Product product in this.SelectedProductGroup.Products)
                {
                    if (product.Id == this.SelectedProduct.Id)
                    {
                        break;
                    }
                    productIndex++;
                }
            }
            else
            {
                // With no product given, an empty group keeps the new group selection but returns
                // before touching product, provider or step.
                if (pProductGroup.Products.Count == 0)
                {
                    return;
                }
                this.SelectedProduct = pProductGroup.Products[0];
            }

            // The selected product needs at least one provider, and the first one becomes the
            // default payment method.
            this.SelectedProductProvider = this.SelectedProduct.ProductProviders[0];

            if (OnProductSelected != null)
            {
                OnProductSelected(productIndex);
            }

            this.CurrentStep = (this.IsLoggedIn ? MenuStep.Payment : MenuStep.Registration);
        }

        /// <summary>
        /// On error, the setup stays null, the message is shown and the UI is re-enabled without
        /// any step change.
        /// </summary>
        private void productService_OnProductSetupReady(object sender, GetProductSetupReadyEventArgs args)
        {
            if (args.Error != null)
            {
                this.ProductSetup = null;
                this.ProductSetupErrorMessage = args.Error.Message;
                this.UiEnabled = true;
                return;
            }

            // Overrides the program name of the setup and of each group with the current asset's
            // title whenever that title is known.
            if (this.CurrentPlayback != null && this.CurrentPlayback.Asset != null && this.CurrentPlayback.Asset.Title != null)
            {
                args.Result.ProgramName = this.CurrentPlayback.Asset.Title;
                foreach (var productGroup in args.Result.ProductGroups)
                {
                    productGroup.ProgramName = this.CurrentPlayback.Asset.Title;
                }
            }

            this.ProductSetup = args.Result;
            // Product filter: every product whose Id differs is removed, and the group holding the
            // match overwrites FilterProductGroupId so the group filter below keeps only that
            // group. With filter 7 and groups A{3,7} and B{5}, the result is A{7}. If several
            // groups hold product 7, the last one processed wins.
            if (this.FilterProductId > 0)
            {
                var productsToRemove = new List<Product>();
                foreach (var productGroup in this.ProductSetup.ProductGroups)
                {
                    foreach (var product in productGroup.Products)
                    {
                        if (product.Id != this.FilterProductId)
                        {
                            productsToRemove.Add(product);
                            continue;
                        }
                        this.FilterProductGroupId = productGroup.Id;
                    }
                    foreach (var productToRemove in productsToRemove)
                    {
                        productGroup.Products.Remove(productToRemove);
                    }
                }
            }
            // Group filter: only groups whose Id equals FilterProductGroupId remain. If no group
            // has that Id, the setup is left with no groups.
            if (this.FilterProductGroupId > 0)
            {
                var groupsToRemove = new List<ProductGroup>();
                foreach (var productGroup in this.ProductSetup.ProductGroups)
                {
                    if (productGroup.Id != this.FilterProductGroupId)
                    {
                        groupsToRemove.Add(productGroup);
                    }
                }
                foreach (var groupToRemove in groupsToRemove)
                {
                    this.ProductSetup.ProductGroups.Remove(groupToRemove);
                }
            }

            // Preselects the first remaining group and its first product for the view before the
            // step is chosen. args.Result is the same object as ProductSetup.
            if (args.Result.ProductGroups.Count > 0)
            {
                this.SelectedProductGroup = args.Result.ProductGroups[0];
                if (args.Result.ProductGroups[0].Products.Count > 0)
                {
                    this.SelectedProduct = args.Result.ProductGroups[0].Products[0];
                }
            }

            this.OnProductSetupReady(args.Result);
        }

        /// <summary>
        /// Validates the registration form, stopping at the first missing or invalid field in a
        /// fixed order. On success it disables the UI and sends a new User to the registration
        /// service, and registrationService_OnRegisterUser handles the reply.
        /// </summary>
        public void SubmitRegistration()
        {
            var emailRegex = new Regex(@"^([^@\,\s])+@([a-zA-Z0-9\-]+\.)+[a-zA-Z]{2,4}$");
            var allFieldsAreBlank = string.IsNullOrEmpty(this.FirstName) && string.IsNullOrEmpty(this.LastName) && string.IsNullOrEmpty(this.EmailAddress) && string.IsNullOrEmpty(this.MobileNumber);
            // If name, email and mobile are all blank but a username and password were typed, the
            // form is treated as a sign-in with those credentials instead of a registration.
            if (allFieldsAreBlank && !string.IsNullOrEmpty(this.RegisterLoginName) && !string.IsNullOrEmpty(this.RegisterPassword))
            {
                this.LoginName = this.RegisterLoginName;
                this.LoginPassword = this.RegisterPassword;
                this.SubmitLogin();
                return;
            }

            if (string.IsNullOrEmpty(this.FirstName))
            {
                this.ErrorMessage = "Du må fylle ut fornavn";
            }
            else if (string.IsNullOrEmpty(this.LastName))
            {
                this.ErrorMessage = "Du må fylle ut etternavn";
            }
            else if (string.IsNullOrEmpty(this.EmailAddress))
            {
                this.ErrorMessage = "Du må fylle ut e-postadresse";
            }
            else if (string.IsNullOrEmpty(this.MobileNumber))
            {
                this.ErrorMessage = "Du må fylle ut mobilnummer";
            }
            else if (string.IsNullOrEmpty(this.MobilePrefix))
            {
                this.ErrorMessage = "Du må fylle ut landskode for mobil (+47 for Norge)";
            }
            else if (string.IsNullOrEmpty(this.RegisterLoginName))
            {
                this.ErrorMessage = "Du må fylle ut brukernavn";
            }
            else if (string.IsNullOrEmpty(this.RegisterPassword))
            {
                this.ErrorMessage = "Du må fylle ut passord";
            }
            else if (string.IsNullOrEmpty(this.RegisterConfirmPassword))
            {
                this.ErrorMessage = "Du må gjenta passord";
            }
            else if (this.RegisterPassword != this.RegisterConfirmPassword)
            {
                this.ErrorMessage = "Passordene er ikke like";
            }
            else if (!emailRegex.Match(this.EmailAddress).Success)
            {
                this.ErrorMessage = "Ugyldig e-postadresse";
            }
            else if (this.Gender.IndexOf("...") > -1)
            {
                // The placeholder first option contains three dots, so an unchanged gender choice
                // fails here.
                this.ErrorMessage = "Du må oppgi kjønn";
            }
            else if (string.IsNullOrEmpty(this.Birthdate))
            {
                this.ErrorMessage = "Du må oppgi fødselsdato";
            }
            else if (string.IsNullOrEmpty(this.Zip))
            {
                this.ErrorMessage = "Du må oppgi postnummer";
            }
            else if (!this.AcceptEula)
            {
                this.ErrorMessage = "Brukervilkårene må leses og aksepteres før registrering";
            }
            else
            {
                this.ErrorMessage = string.Empty;
            }

            if (string.IsNullOrEmpty(this.ErrorMessage))
            {
                this.UiEnabled = false;
                // MobilePrefix is normalised in place: " +47 " becomes "47", so Mobile is sent as
                // "47 12345678". A second submit sees "47" and leaves it unchanged.
                this.MobilePrefix = this.MobilePrefix.Trim();
                if (this.MobilePrefix.StartsWith("+"))
                {
                    this.MobilePrefix = this.MobilePrefix.Substring(1);
                }
                // Gender maps "Kvinne" to 1 and every other value to 2; after the check above,
                // that other value is "Mann". The username doubles as the nickname, and both
                // acceptance flags travel in Properties under fixed keys.
                var user = new User
                               {
                                   Username = this.RegisterLoginName,
                                   Nickname = this.RegisterLoginName,
                                   Password = this.RegisterPassword,
                                   ConfirmPassword = this.RegisterConfirmPassword,
                                   Firstname = this.FirstName,
                                   Lastname = this.LastName,
                                   Email = this.EmailAddress,
                                   Mobile = this.MobilePrefix + " " + this.MobileNumber,
                                   Birthdate = this.Birthdate,
                                   Zip = this.Zip,
                                   Gender = (this.Gender == "Kvinne") ? 1 : 2,
                                   Properties = new Dictionary<string, object> { { "conditionsAccepted", this.AcceptEula }, { "agreeNFF", this.AcceptNFF } }
                               };
                this.registrationService.RegisterUser(user);
            }
        }

        /// <summary>
        /// Routes by outcome and setup. A failure shows the message, a voucher setup goes to
        /// Payment, and a paid setup marks the user signed in and goes to Payment. A free setup
        /// hides the view, raises OnPaymentComplete and sets both completion flags. IsVoucher is
        /// checked before IsFree because SubmitVoucher creates setups that are both, and the UI is
        /// re-enabled in every case.
        /// </summary>
        private void registrationService_OnRegisterUser(object sender, RegisterUserEventArgs args)
        {
            if (!args.Success)
            {
                this.ErrorMessage = args.ErrorMessage;
            }
            else if (this.ProductSetup.IsVoucher)
            {
                this.CurrentStep = MenuStep.Payment;
            }
            else if (!this.ProductSetup.IsFree)
            {
                this.IsLoggedIn = true;
                this.CurrentStep = MenuStep.Payment;
                this.UiEnabled = true;
            }
            else
            {
                ViewVisibility = Visibility.Collapsed;
                if (OnPaymentComplete != null)
                    OnPaymentComplete();
                LoginCompleted = true;
                PaymentCompleted = true;
            }
            this.UiEnabled = true;
        }

        /// <summary>
        /// Answer to SendKlarnaPin. On error or failure, only the message is shown. On success, the
        /// returned order id is kept for SubmitKlarnaPayment and the Next button is enabled.
        /// </summary>
        private void purchaseService_OnKlarnaPinStatus(object sender, PaymentCompleteEventArgs args)
        {
            this.UiEnabled = true;
            if (args.Error != null || !args.Success)
            {
                this.ErrorMessage = args.Message;
                return;
            }

            this.NextButtonEnabled = true;
            this.OrderId = args.OrderId;
        }


        /// <summary>
        /// First half of the mobile payment: asks the purchase service to send a pin to
        /// Mobilenumber for the chosen product. SubmitKlarnaPayment later sends that pin together
        /// with the order id this request returns.
        /// </summary>
        public void SendKlarnaPin(ProductGroup productGroup, Product product, ProductProvider productProvider, int progId)
        {
            this.UiEnabled = false;
            this.ErrorMessage = string.Empty;
            var paymentTransaction = new KlarnaMobilTransaction
                                         {
                                             ProductGroup = productGroup,
                                             Product = product,
                                             ProductProvider = productProvider,
                                             ProgId = progId,
                                             Referrer = this.Referrer,
                                             Mobilenumber = this.Mobilenumber
                                         };
            this.purchaseService.SendPin(paymentTransaction);
        }

        /// <summary>
        /// Disables the UI and clears the error, then dispatches on the provider type. Each
        /// sub-method builds a transaction from the form fields and the chosen product, and results
        /// come back through the purchase service's events.
        /// </summary>
        public void SubmitPayment(ProductGroup productGroup, Product product, ProductProvider productProvider, int progId)
        {
            this.UiEnabled = false;
            this.ErrorMessage = string.Empty;
            switch (productProvider.Type)
            {
                case ProductProviderType.CREDITCARD:
                    this.SubmitCreditCardPayment(productGroup, product, productProvider, progId);
                    return;
                case ProductProviderType.PARTNER:
                    this.SubmitPartnerPayment(productGroup, product, productProvider, progId);
                    return;
                case ProductProviderType.VOUCHER:
                    this.SubmitVoucherPayment(progId);
                    return;
                case ProductProviderType.KLARNA:
                    this.SubmitKlarnaPayment(productGroup, product, productProvider, progId);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Builds the card transaction from the entered card number, expiry and CVC plus the chosen
        /// product.
        /// </summary>
        private void SubmitCreditCardPayment(ProductGroup productGroup, Product product, ProductProvider productProvider, int progId)
        {
            this.UiEnabled = false;
            var creditCardTransaction = new CreditCardTransaction
                                            {
                                                CreditCardNo = this.CardNumber,
                                                ExpiryMonth = this.CardExpiryMonth,
                                                ExpiryYear = this.CardExpiryYear,
                                                CVC = this.Cvc,
                                                ProductGroup = productGroup,
                                                Product = product,
                                                ProductProvider = productProvider,
                                                ProgId = progId,
                                                Referrer = this.Referrer
                                            };
            this.purchaseService.MakeCreditCardTransaction(creditCardTransaction);
        }

        /// <summary>
        /// Uses the partner credentials typed into the form.
        /// </summary>
        private void SubmitPartnerPayment(ProductGroup productGroup, Product product, ProductProvider productProvider, int progId)
        {
            var partnerTransaction = new PartnerTransaction
                                         {
                                             Username = this.PartnerUsername,
                                             Password = this.PartnerPassword,
                                             ProductGroup = productGroup,
                                             Product = product,
                                             ProductProvider = productProvider,
                                             ProgId = progId,
                                             Referrer = this.Referrer
                                         };
            this.purchaseService.MakePartnerTransaction(partnerTransaction);
        }

        /// <summary>
        /// Only the voucher code, program id and referrer are sent; group, product and provider are
        /// not part of this transaction.
        /// </summary>
        private void SubmitVoucherPayment(int progId)
        {
            var voucherTransaction = new VoucherTransaction
                                         {
                                             VoucherCode = this.VoucherCode,
                                             ProgId = progId,
                                             Referrer = this.Referrer
                                         };
            this.purchaseService.MakeVoucherTransaction(voucherTransaction);
        }

        /// <summary>
        /// OrderId comes from purchaseService_OnKlarnaPinStatus, so SendKlarnaPin must have
        /// succeeded first.
        /// </summary>
        private void SubmitKlarnaPayment(ProductGroup productGroup, Product product, ProductProvider productProvider, int progId)
        {
            var klarnaTransaction = new KlarnaMobilTransaction
                                        {
                                            ProductGroup = productGroup,
                                            Product = product,
                                            ProductProvider = productProvider,
                                            ProgId = progId,
                                            Referrer = this.Referrer,
                                            Mobilenumber = this.Mobilenumber,
                                            Pincode = this.Pincode,
                                            OrderId = this.OrderId
                                        };
            this.purchaseService.MakeKlarnaTransaction(klarnaTransaction);
        }

        /// <summary>
        /// Formats errors the same way loginService_OnLoginCompleted does and shows the service's
        /// message on refusal. On success it moves to Completed; the flow itself ends later in
        /// EndPurchaseAndPlay.
        /// </summary>
        private void purchaseService_OnPaymentComplete(object sender, PaymentCompleteEventArgs e)
        {
            this.UiEnabled = true;
            if (e.Error != null)
            {
                var error = "Detaljert feil:\r\n" + e.Error.Message;
                var exception = e.Error.InnerException;
                while (exception != null && exception.Message != string.Empty)
                {
                    error += "\r\n\r\n" + exception.Message;
                    exception = exception.InnerException;
                }
                error = error.Replace(". ", ".\r\n");
                this.ErrorMessage = "Transaksjonen kunne ikke gjennomføres.\r\nVennligst prøv igjen senere.";
                this.ErrorMessageExtended = error;
                return;
            }

            if (!e.Success)
            {
                this.ErrorMessage = e.Message;
                return;
            }

            this.CurrentStep = MenuStep.Completed;
        }

        /// <summary>
        /// Ends the flow after the receipt. It raises OnPaymentComplete and collapses the view only
        /// when the event has a subscriber, but it sets both completion flags regardless.
        /// </summary>
        public void EndPurchaseAndPlay()
        {
            if (OnPaymentComplete != null)
            {
                OnPaymentComplete();
                this.ViewVisibility = System.Windows.Visibility.Collapsed;
            }
            LoginCompleted = true;
            PaymentCompleted = true;
        }

        private bool _loginCompleted;
        /// <summary>
        /// These completion flags are set to true on the paths that end the flow, and no code in
        /// this class sets them back to false.
        /// </summary>
        public bool LoginCompleted
        {
            get
            {
                return _loginCompleted;
            }
            set
            {
                _loginCompleted = value;
                OnPropertyChanged("LoginCompleted");
            }
        }

        private bool _paymentCompleted;
        public bool PaymentCompleted
        {
            get
            {
                return _paymentCompleted;
            }
            set
            {
                _paymentCompleted = value;
                OnPropertyChanged("PaymentCompleted");
            }
        }

        /// <summary>
        /// Boolean view of ViewVisibility that reads true only for Visible. The setter raises
        /// change notifications for both properties.
        /// </summary>
        public bool ViewVisible
        {
            get
            {
                return ViewVisibility == System.Windows.Visibility.Visible;
            }
            set
            {
                ViewVisibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                OnPropertyChanged("ViewVisible");
            }
        }

        public void Initialize(ILoginService loginService, IProductService productService, IRegistrationService registrationService, IPurchaseService purchaseService, bool enablePayment)
        {
        }
    }
}
