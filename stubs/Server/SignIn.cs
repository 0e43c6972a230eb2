// Stand-in server part: sign-in (login, logout, user object, registration, resend password).
// The users are those of data/signin/users.xml plus those registered while the server runs. The
// code sends no cookie and no auth header, so the server keeps one session: the signed-in user.
// Every answer is the site's standard result, <result><success/><errors><error type=""><message/>
// </error></errors>[<user/>]</result>:
//   POST /webtv/obnoria/sl/login.do       username, password: signs that user in
//   GET  /webtv/obnoria/sl/logout.do      signs the user out
//   GET  /webtv/obnoria/sl/userObject.do  the signed-in user (an error when there is none)
//   POST /webtv/obnoria/sl/register.do    the registration form: adds the user and signs them in
//   POST /obnoria/resendPassword.do       email: "sends" that user's password (recorded)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    /// <summary>
    /// Maps the sign-in routes onto ServerState, whose accounts load lazily from users.xml under
    /// signInLock and are handed out as a copy of the list; SignIn, Logout and EndSessionElsewhere
    /// keep signedIn and endedElsewhere in step.
    /// </summary>
    public static class SignIn
    {
        public static void Map(WebApplication app, ServerState state)
        {
            app.MapPost("/webtv/obnoria/sl/login.do", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                string username = form["username"], password = form["password"];
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                    return Answer.Failure("login", "Enter your username and password.");
                var account = state.Login(username, password);
                if (account == null) return Answer.Failure("login", "Wrong username or password.");
                return Answer.Success(UserElement(account));
            });

            app.MapGet("/webtv/obnoria/sl/logout.do", () =>
            {
                state.Logout();
                return Answer.Success();
            });

            app.MapGet("/webtv/obnoria/sl/userObject.do", () =>
            {
                var account = state.SignedIn;
                return account == null ? Answer.Failure("notLoggedIn", "Nobody is logged in.") : Answer.Success(UserElement(account));
            });

            app.MapPost("/webtv/obnoria/sl/register.do", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                var account = new Account
                {
                    Username = form["username"],
                    Password = form["password"],
                    Firstname = form["firstname"],
                    Lastname = form["lastname"],
                    Mobile = form["mobilenumber"],
                    Email = form["email"],
                    Nick = form["nick"]
                };
                var errors = new List<string[]>();
                if (string.IsNullOrEmpty(account.Username)) errors.Add(new[] { "username", "Choose a username." });
                else if (state.Find(account.Username) != null) errors.Add(new[] { "username", "The username " + account.Username + " is taken." });
                if (string.IsNullOrEmpty(account.Password)) errors.Add(new[] { "password", "Choose a password." });
                else if (account.Password != form["confirmPassword"]) errors.Add(new[] { "confirmPassword", "The passwords differ." });
                if (string.IsNullOrEmpty(account.Email) || !account.Email.Contains("@")) errors.Add(new[] { "email", "Enter a valid e-mail address." });
                if (errors.Count > 0) return Answer.Failure(errors.ToArray());
                state.Register(account);
                return Answer.Success();
            });

            app.MapPost("/obnoria/resendPassword.do", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                string email = form["email"];
                // Nothing is sent: the answer only says whether any account has that e-mail,
                // matched ignoring case.
                return state.Accounts.Any(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase))
                    ? Answer.Success()
                    : Answer.Failure("email", "No user has the e-mail address " + email + ".");
            });
        }

        static XElement UserElement(Account account)
        {
            // Token is the 32-hex-digit GUID set by SignIn, so lowsecuritytoken is its first 8
            // digits; every caller passes a signed-in account.
            return new XElement("user",
                new XElement("memberid", account.Id),
                new XElement("username", account.Username),
                new XElement("firstname", account.Firstname),
                new XElement("lastname", account.Lastname),
                new XElement("mobile", account.Mobile),
                new XElement("email", account.Email),
                new XElement("nick", account.Nick),
                new XElement("token", account.Token),
                new XElement("lowsecuritytoken", account.Token.Substring(0, 8)));
        }
    }

    /// <summary>The site's standard result.</summary>
    static class Answer
    {
        public static IResult Success(params object[] content)
        {
            return Xml(new XElement("result", new XElement("success", "true"), content));
        }

        public static IResult Failure(string type, string message)
        {
            return Failure(new[] { new[] { type, message } });
        }

        /// <summary>Each error is { type, message }.</summary>
        public static IResult Failure(string[][] errors, params object[] content)
        {
            return Xml(new XElement("result", new XElement("success", "false"),
                new XElement("errors", errors.Select(e => new XElement("error", new XAttribute("type", e[0]), new XElement("message", e[1])))),
                content));
        }

        public static IResult Xml(XElement root)
        {
            return Results.Text(new XDocument(root).ToString(), "text/xml; charset=utf-8");
        }
    }

    public sealed class Account
    {
        public int Id;
        public string Username, Password, Firstname, Lastname, Mobile, Email, Nick, Token;
    }

    /// <summary>The sign-in service's users and its one session.</summary>
    public sealed partial class ServerState
    {
        readonly object signInLock = new object();
        List<Account> accounts;
        Account signedIn;
        bool endedElsewhere;

        /// <summary>The users, those of data/signin/users.xml first.</summary>
        public List<Account> Accounts
        {
            get
            {
                lock (signInLock)
                {
                    if (accounts == null)
                        accounts = XDocument.Load(Data("signin/users.xml")).Descendants("User").Select(u => new Account
                        {
                            Id = (int)u.Attribute("memberid"),
                            Username = (string)u.Attribute("username"),
                            Password = (string)u.Attribute("password"),
                            Firstname = (string)u.Attribute("firstname"),
                            Lastname = (string)u.Attribute("lastname"),
                            Mobile = (string)u.Attribute("mobile"),
                            Email = (string)u.Attribute("email"),
                            Nick = (string)u.Attribute("nick")
                        }).ToList();
                    return accounts.ToList();
                }
            }
        }

        /// <summary>The signed-in user, if any.</summary>
        public Account SignedIn
        {
            get { lock (signInLock) return signedIn; }
        }

        /// <summary>True once the session was ended from elsewhere, until the next login.</summary>
        public bool SessionEndedElsewhere
        {
            get { lock (signInLock) return endedElsewhere; }
        }

        public Account Find(string username)
        {
            return Accounts.FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));
        }

        internal Account Login(string username, string password)
        {
            var account = Find(username);
            if (account == null || account.Password != password) return null;
            SignIn(account);
            return account;
        }

        /// <summary>Signs the user out (logout.do; tests start signed out with it).</summary>
        public void Logout()
        {
            lock (signInLock)
            {
                signedIn = null;
                endedElsewhere = false;
            }
        }

        internal void Register(Account account)
        {
            var known = Accounts;
            lock (signInLock)
            {
                // A new id follows the highest known one, e.g. 1007 after 1006; accounts is
                // non-null here because reading Accounts loaded it.
                account.Id = known.Max(a => a.Id) + 1;
                accounts.Add(account);
            }
            SignIn(account);
        }

        void SignIn(Account account)
        {
            lock (signInLock)
            {
                account.Token = Guid.NewGuid().ToString("N");
                signedIn = account;
                endedElsewhere = false;
            }
        }

        /// <summary>Ends the signed-in user's session as a login somewhere else would (the console's "end session", tests).</summary>
        public void EndSessionElsewhere()
        {
            lock (signInLock)
            {
                // Only a live session is marked as ended elsewhere; with nobody signed in, the
                // flag keeps its value.
                if (signedIn == null) return;
                signedIn = null;
                endedElsewhere = true;
            }
        }
    }
}
