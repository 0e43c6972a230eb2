/*
 * Abstract coordinator between the player and a login or payment view. It takes the view model
 * from an IAccessView, shows the view, starts a login, purchase or receipt flow, and watches the
 * matching completed flag. When the flag is reported, it copies the result into the shared
 * AccessData and hides the view. A subclass supplies the view through SetupAccessView, called on
 * first AccessView access when no view was passed to the constructor. Initialize must succeed
 * before any flow method runs, since those methods use the view model directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Obnoria.Data;
using Obnoria.Data.oldAndBad;
using MVVM;
using MVVM.Observer;
using System.Linq.Expressions;
using Obnoria.Model;

namespace Obnoria.Services.Access
{
    public abstract class AccessService : IAccessService
    {
        private IAccessView _accessView;
        private IAccessViewModel accessViewModel;
        private AccessData _data;

        /// <summary>
        /// Called only from the AccessView getter when no view is set. The returned view must pass
        /// Initialize's checks.
        /// </summary>
        protected abstract IAccessView SetupAccessView();

        public AccessService(IAccessView accessView)
            : this()
        {
            Initialize(accessView);
        }

        public AccessService()
        {
            _data = new AccessData();
        }

        /// <summary>
        /// Callback registered in InitLogin: it hides the view and copies the user and the login
        /// flag into Data.
        /// </summary>
        private void OnLoginCompleted()
        {
            accessViewModel.ViewVisible = false;
            Data.CurrentUser = accessViewModel.User;
            Data.LoginCompleted = accessViewModel.LoginCompleted;
        }

        private void OnPaymentCompleted()
        {
            accessViewModel.ViewVisible = false;
            Data.CurrentUser = accessViewModel.User;
            Data.PaymentCompleted = accessViewModel.PaymentCompleted;
        }

        #region IAccessService Members

        public IAccessView AccessView
        {
            get
            {
                if (_accessView == null)
                {
                    Initialize(SetupAccessView());
                }
                return _accessView;
            }
        }

        public AccessData Data
        {
            get { return _data; }
        }

        public void Initialize(IAccessView accessView)
        {
             _accessView = accessView;
            accessViewModel = null;

            // The view model is taken from the view's DataContext. A null view, a view that is not
            // a FrameworkElement, or a wrong DataContext all reach the exception below.
            if (_accessView != null && _accessView is FrameworkElement)
            {
                accessViewModel = ((FrameworkElement)_accessView).DataContext as IAccessViewModel;
            }
            // ViewModelBase is required because the flow methods cast the view model to it for
            // ObservablePropertyChanged.
            if (accessViewModel == null || !(accessViewModel is ViewModelBase))
            {
                throw new Exception("The DataContext of IAccessView must implement IAccessViewModel and extend ViewModelBase.");
            }
        }

        public void InitLogin(PlaybackDetails playback)
        {
            // Both flags are cleared on Data and on the view model before the watcher is
            // registered, so the reset itself is not observed.
            Data.LoginCompleted = accessViewModel.LoginCompleted = false;
            Data.PaymentCompleted = accessViewModel.PaymentCompleted = false;
            accessViewModel.ViewVisible = true;

            accessViewModel.InitLogin(playback);
            ObservablePropertyChanged.OnChanged<ViewModelBase, bool>((ViewModelBase)accessViewModel, vm => ((IAccessViewModel)vm).LoginCompleted)
                .DoOnce(vm => OnLoginCompleted());
        }

        public void InitPurchase(PlaybackDetails playback, int productGroupId, int productId)
        {
            Data.LoginCompleted = accessViewModel.LoginCompleted = false;
            Data.PaymentCompleted = accessViewModel.PaymentCompleted = false;
            accessViewModel.ViewVisible = true;

            accessViewModel.InitPurchase(playback, productGroupId, productId);
            ObservablePropertyChanged.OnChanged<ViewModelBase, bool>((ViewModelBase)accessViewModel, vm => ((IAccessViewModel)vm).PaymentCompleted)
                .DoOnce(vm => OnPaymentCompleted());
        }

        public void RetrieveCurrentUser()
        {
        }

        /// <summary>
        /// Only hides the view; Data keeps the last user and flags.
        /// </summary>
        public void Reset()
        {
            accessViewModel.ViewVisible = false;
        }

        public void ShowReceipt(string orderId)
        {
            // Only the payment flag is reset here; LoginCompleted keeps its value.
            Data.PaymentCompleted = accessViewModel.PaymentCompleted = false;
            accessViewModel.ViewVisible = true;
            accessViewModel.ShowReceipt(orderId);
            ObservablePropertyChanged.OnChanged<ViewModelBase, bool>((ViewModelBase)accessViewModel, vm => ((IAccessViewModel)vm).PaymentCompleted)
                .DoOnce(vm => OnPaymentCompleted());
        }

        #endregion
    }
}
