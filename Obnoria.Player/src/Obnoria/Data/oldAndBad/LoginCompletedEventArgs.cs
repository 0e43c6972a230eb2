/*
 * Carries a login outcome to handlers: either an exception or a LoginResult, with each constructor
 * setting one and leaving the other null.
 */
using System;

namespace Obnoria.Data.oldAndBad
{
    public class LoginCompletedEventArgs : EventArgs
    {
        public LoginCompletedEventArgs(Exception error)
        {
            Error = error;
            Result = null;
        }

        public LoginCompletedEventArgs(LoginResult result)
        {
            Error = null;
            Result = result;
        }

        public Exception Error { get; set; }
        public LoginResult Result { get; set; }
    }
}
