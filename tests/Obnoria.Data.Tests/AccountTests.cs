using System;
using System.Linq;
using Microsoft.SilverlightMediaFramework;
using Obnoria.Data.oldAndBad;
using Obnoria.Utilities;
using Xunit;
using Settings = Obnoria.Model.Settings;

namespace Obnoria.Data.Tests
{
    /// <summary>A14–A17: automatic sign-in, login and logout, registration, password reminder.</summary>
    public class AccountTests : PluginTest
    {
        object AutoAuthenticate()
        {
            return Await<object>(done =>
            {
                var authenticator = new AutoAuthenticator(Settings.Global);
                authenticator.OnAuthenticationCompleted += (s, e) => done(e.Result);
                authenticator.OnAuthenticationNotPossible += (s, e) => done("none");
                authenticator.TryAutoAuthenticate();
            }, "authentication");
        }

        [Fact]
        public void A14_AutoAuthenticator_finds_the_signed_in_user_or_reports_there_is_none()
        {
            host.Ui(() => User.Global = null);
            Assert.Equal("none", AutoAuthenticate());
            SignIn("kari", "nordmann2");
            var user = Assert.IsType<User>(AutoAuthenticate());
            Assert.Equal(102, user.Id);
            Assert.Equal("karin", user.Nickname);
            Assert.Same(user, host.Ui(() => User.Global));
        }

        [Fact]
        public void A15_login_succeeds_with_the_right_password_only_and_logout_ends_the_session()
        {
            var wrong = SignIn("ola", "wrong");
            Assert.False(wrong.Success);
            Assert.Equal("Wrong username or password.", wrong.ErrorMessage);
            Assert.Equal("login", wrong.ErrorType);
            Assert.Contains("username=ola&password=wrong&autoLogin=False&utf8=true", server.RecordsFor("/webtv/obnoria/sl/login.do").Select(r => r.Body));

            var right = SignIn("ola", "nordmann1");
            Assert.True(right.Success);
            Assert.Equal("Nordmann", right.User.Lastname);
            Assert.Equal("ola", server.State.SignedIn.Username);

            var loggedOut = Await<object>(done =>
            {
                var login = new WebtvLoginService();
                login.OnLogoutCompleted += (s, success) => done(success);
                login.Logout();
            }, "logout");
            Assert.Equal(true, loggedOut);
            Assert.Null(server.State.SignedIn);
        }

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
        public void A16_a_registered_user_can_log_in()
        {
            var name = "nina" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var user = new User { Username = name, Nickname = "nina", Password = "hemmelig", ConfirmPassword = "hemmelig", Email = name + "@example.com", Firstname = "Nina", Lastname = "Hansen", Mobile = "90000003", Zip = "0150", Birthdate = "010190", Gender = 1, Country = "NO" };
            user.Properties["newsletter"] = true;
            Assert.True(Register(user).Success);
            var form = server.RecordsFor("/webtv/obnoria/sl/register.do").Last().Body;
            Assert.StartsWith("username=" + name + "&nick=nina&password=hemmelig&confirmPassword=hemmelig&email=" + name + "@example.com", form);
            Assert.EndsWith("&gender=1&country=NO&utf8=true&properties(newsletter)=on", form);
            Assert.Equal(name, server.State.SignedIn.Username);

            server.State.Logout();
            Assert.True(SignIn(name, "hemmelig").Success);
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
        public void A17_the_password_reminder_posts_the_address()
        {
            int before = server.RecordsFor("/obnoria/resendPassword.do").Count;
            host.Ui(() => new ResendPasswordService().ResendPassword("ola+tv@example.com"));
            Assert.True(host.WaitFor(() => server.RecordsFor("/obnoria/resendPassword.do").Count > before), "no reminder");
            var post = server.RecordsFor("/obnoria/resendPassword.do").Last();
            Assert.Equal("webtv.example", post.Host);
            Assert.Equal("email=ola%2Btv%40example.com", post.Body);
        }
    }
}
