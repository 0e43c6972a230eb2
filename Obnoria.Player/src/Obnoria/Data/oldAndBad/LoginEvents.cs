/*
 * Login results arrive in event args, while logout reports only a success flag.
 */
namespace Obnoria.Data.oldAndBad
{ 
    public delegate void LoginCompletedEvent(object sender, LoginCompletedEventArgs e);

    public delegate void LogoutCompletedEvent (object sender, bool pSuccess);
}
