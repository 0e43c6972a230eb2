using Obnoria.Data.oldAndBad;
using Xunit;

namespace Obnoria.Data.Tests
{
    /// <summary>A16: a registration the server refuses.</summary>
    public class AccountTests : PluginTest
    {
        RegisterUserEventArgs Register(User user)
        {
            return Await<RegisterUserEventArgs>(done =>
            {
                var registration = new RegistrationService();
                registration.OnRegisterUser += (s, e) => done(e);
                registration.RegisterUser(user);
            }, "registration");
        }

        [Fact]
        public void A16_registration_errors_come_back_with_the_servers_first_message()
        {
            var result = Register(new User { Username = "ola", Password = "a", ConfirmPassword = "b", Email = "ola@example.com" });
            Assert.False(result.Success);
            Assert.Equal("The username ola is taken.", result.ErrorMessage);
            Assert.Null(server.State.SignedIn);
        }

        [Fact]
        public void A16_registration_sends_the_fields_as_typed_so_the_chosen_password_logs_in()
        {
            var result = Register(new User { Username = "anne", Password = "salt&pepper+1", ConfirmPassword = "salt&pepper+1", Email = "anne@example.com", Firstname = "Anne Lise" });
            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal("Anne Lise", server.State.SignedIn.Firstname);
            // Signing out first makes the sign-in below test the password, not the session the
            // registration left.
            server.State.Logout();
            Assert.True(SignIn("anne", "salt&pepper+1").Success);
        }
    }
}
