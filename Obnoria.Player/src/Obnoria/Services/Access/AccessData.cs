/*
 * Observable holder of the access state, meaning the current user and whether login and payment
 * finished. AccessService writes it, and views can bind to it.
 */
using System;
using MVVM;
using Obnoria.Data;

namespace Obnoria.Services.Access
{
    public class AccessData : MVVM.ObservableObject
    {
        private User _user;
        private Boolean _loginCompleted;
        private Boolean _paymentCompleted;

        public User CurrentUser
        {
            get { return _user; }
            set
            {
                // Each setter raises PropertyChanged even when the new value equals the old one.
                _user = value;
                OnPropertyChanged("CurrentUser");
            }
        }

        public Boolean LoginCompleted
        {
            get { return _loginCompleted; }
            set
            {
                _loginCompleted = value;
                OnPropertyChanged("LoginCompleted");
            }
        }

        public Boolean PaymentCompleted
        {
            get { return _paymentCompleted; }
            set
            {
                _paymentCompleted = value;
                OnPropertyChanged("PaymentCompleted");
            }
        }
    }
}
