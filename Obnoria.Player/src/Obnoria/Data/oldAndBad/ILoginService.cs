/*
 * Login contract with explicit login, automatic login and logout, whose results come through the
 * completion events, not through return values.
 */
namespace Obnoria.Data.oldAndBad
{
    public interface ILoginService
    {
        event LoginCompletedEvent OnLoginCompleted;
        event LogoutCompletedEvent OnLogoutCompleted;
        void Login(string username, string password, bool autologin);
        void Logout();       
        void AutoLogin();
    }
}
