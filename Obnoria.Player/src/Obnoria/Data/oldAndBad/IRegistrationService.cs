/*
 * Registration contract in which RegisterUser starts registration and OnRegisterUser reports the
 * outcome.
 */
namespace Obnoria.Data.oldAndBad
{
    public interface IRegistrationService
    {
        event RegisterUserEvent OnRegisterUser;
        void RegisterUser(User user);
    }
}
