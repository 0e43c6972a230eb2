/*
 * Logs in and out against service URLs that Global.GetDataSource looks up by name. Each call uses
 * a new WebClient and reports back only through events. Login posts the credentials as a form,
 * then turns the XML reply into a LoginResult, or into an exception-carrying
 * LoginCompletedEventArgs, raised through OnLoginCompleted. Logout sends a GET and counts the
 * absence of a transport error as success.
 */
using System.Net;
using System.Windows.Browser;
using System.Xml.Linq;
using static Obnoria.Model.Settings;
using System;

namespace Obnoria.Data.oldAndBad
{
    public class WebtvLoginService : ILoginService
    {
        public string EndPoint { get; private set; }

        public event LoginCompletedEvent OnLoginCompleted;

        public event LogoutCompletedEvent OnLogoutCompleted;

        /// <summary>
        /// The null checks throw before any request is made, so no event is raised for them.
        /// </summary>
        public void Login(string username, string password, bool autoLogin)
        {
            if (username == null)
            {
                throw new ArgumentNullException("username");
            }
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            // Values are URL-encoded so characters such as & or = can't break the form fields;
            // autoLogin is written as True or False.
            string requestString = "username=" + HttpUtility.UrlEncode(username) + "&" +
                "password=" + HttpUtility.UrlEncode(password) + "&" +
                "autoLogin=" + autoLogin + "&" +
                "utf8=true";


            WebClient wc = new WebClient();
            // The content type tells the server to read the body as form fields.
            wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            wc.UploadStringCompleted += (this.UploadStringCompleted);
            wc.UploadStringAsync(Global.GetDataSource("LoginService").Url, requestString);
        }

        public void Logout()
        {
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += ((object sender, DownloadStringCompletedEventArgs e) =>
            {
                // The reply body is not examined; any download that completes without error counts
                // as a successful logout.
                if (OnLogoutCompleted != null)
                    OnLogoutCompleted(this, e.Error == null);
            }
            );
            wc.DownloadStringAsync(Global.GetDataSource("LogoutService").Url);
        }

        public void AutoLogin()
        {
            throw new NotImplementedException();
        }

        private void UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Transport failures are reported with their exception, and no parsing is attempted.
            if (e.Error != null)
            {
                if (OnLoginCompleted != null)
                    OnLoginCompleted(this, new LoginCompletedEventArgs(e.Error));

                return;
            }

            XDocument xml;
            StandardResult result;
            // An unparsable body, or a reply without a result element, ends here as an
            // exception-based completion.
            try
            {
                xml = XDocument.Parse(e.Result);
                result = StandardResultService.HydrateResponse(xml);
            }
            catch (Exception ex)
            {
                if (OnLoginCompleted != null)
                    OnLoginCompleted(this, new LoginCompletedEventArgs(ex));

                return;
            }
            LoginResult r;
            if (result.Success)
            {
                // Get user information              
                var user = StandardResultService.HydrateUser(xml);

                r = new LoginResult { Success = true, User = user };
            }
            else
            {
                // The first server error supplies the message and the type. With no errors, a
                // fixed fallback message and an empty type are used instead.
                r = new LoginResult
                {
                    Success = false,
                    ErrorMessage = result.Errors != null && result.Errors.Count > 0 ? result.Errors[0].Message : "Det er ikke mulig å logge på akkurat nå.\r\nVennligst prøv igjen senere.",
                    ErrorType = result.Errors != null && result.Errors.Count > 0 ? result.Errors[0].Type : string.Empty
                };
            }

            if (OnLoginCompleted != null)
                OnLoginCompleted(this, new LoginCompletedEventArgs(r));
        }
    }
}
