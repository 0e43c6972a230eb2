/*
 * Plain result of a login attempt: success flag, error details and user.
 */
namespace Obnoria.Data.oldAndBad
{
    public class LoginResult
    {
        public string ErrorMessage { get; set; }
        public string ErrorType { get; set; }
        public bool Success { get; set; }
        public User User { get; set; }
    }
}
