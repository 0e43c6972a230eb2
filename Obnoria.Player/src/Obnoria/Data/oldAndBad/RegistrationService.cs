/*
 * Registers a user by posting the user's fields and extra properties as a form to the
 * RegistrationService data source, then reports the outcome through OnRegisterUser. RegisterUser
 * builds the body and starts the request; UploadStringCompleted reads the XML reply with
 * StandardResultService.HydrateResponse and raises the event once with a RegisterUserEventArgs.
 */
using System;
using System.Globalization;
using System.Net;
using System.Windows.Browser;
using System.Xml.Linq;
using Obnoria.Model;
using static Obnoria.Model.Settings;

namespace Obnoria.Data.oldAndBad
{
    public class RegistrationService : IRegistrationService
    {
        private string EndPoint { get; set; }
        public event RegisterUserEvent OnRegisterUser;

        public RegistrationService()
        {
        }

        public void RegisterUser(User user)
        {
            // Free-text fields are URL-encoded, so characters such as '&' or '=' cannot split the
            // form; Gender is appended in its string form without encoding. dateOfBirthFmt=ddMMyy
            // tells the server how to read Birthdate, so Birthdate must use that layout, e.g.
            // 310199.
            string parameters = "username=" + HttpUtility.UrlEncode(user.Username) +
                                "&nick=" + HttpUtility.UrlEncode(user.Nickname) +
                                "&password=" + HttpUtility.UrlEncode(user.Password) +
                                "&confirmPassword=" + HttpUtility.UrlEncode(user.ConfirmPassword) +
                                "&email=" + HttpUtility.UrlEncode(user.Email) +
                                "&firstname=" + HttpUtility.UrlEncode(user.Firstname) +
                                "&lastname=" + HttpUtility.UrlEncode(user.Lastname) +
                                "&mobilenumber=" + HttpUtility.UrlEncode(user.Mobile) +
                                "&postalCode=" + HttpUtility.UrlEncode(user.Zip) +
                                "&dateOfBirthStr=" + HttpUtility.UrlEncode(user.Birthdate) +
                                "&dateOfBirthFmt=ddMMyy" +
                                "&ssn=" + HttpUtility.UrlEncode(user.SocialSecurityNumber) +
                                "&gender=" + user.Gender +
                                "&country=" + HttpUtility.UrlEncode(user.Country) +
                                "&utf8=true";

            // Each extra property is appended as properties(key)=value. Bools become 'on' or an
            // empty value, like an HTML checkbox, and other values are formatted with the
            // invariant culture; e.g. newsletter=true and height=1.8 add
            // &properties(newsletter)=on&properties(height)=1.8.
            foreach (string key in user.Properties.Keys)
            {
                object v = user.Properties[key];

                if (v is bool)
                    v = ((bool) v) ? "on" : "";

                parameters += String.Format(CultureInfo.InvariantCulture, "&properties({0})={1}", key, HttpUtility.UrlEncode(Convert.ToString(v, CultureInfo.InvariantCulture)));
            }

            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            client.UploadStringCompleted += UploadStringCompleted;
            client.UploadStringAsync(Global.GetDataSource("RegistrationService").Url, parameters);
        }

        /// <summary>
        /// Each path raises OnRegisterUser at most once. Transport and parse failures report the
        /// exception message, a failure reported by the server gives its first error or a fixed
        /// fallback text, and success sets only Success.
        /// </summary>
        private void UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (OnRegisterUser != null)
                {
                    OnRegisterUser(this, new RegisterUserEventArgs
                                         {
                                             Success = false,
                                             ErrorMessage = e.Error.Message
                                         });
                }
            }
            else
            {
                XDocument doc;
                StandardResult result;

                try
                {
                    doc = XDocument.Parse(e.Result);
                    result = StandardResultService.HydrateResponse(doc);
                }
                catch (Exception ex)
                {
                    if (OnRegisterUser != null)
                    {
                        OnRegisterUser(this, new RegisterUserEventArgs
                                             {
                                                 Success = false,
                                                 ErrorMessage = ex.Message
                                             });
                    }
                    return;
                }

                if (result.Success)
                {
                    if (OnRegisterUser != null)
                    {
                        OnRegisterUser(this, new RegisterUserEventArgs
                                             {
                                                 Success = true
                                             });
                    }
                }
                else
                {
                    if (OnRegisterUser != null)
                    {
                        OnRegisterUser(this, new RegisterUserEventArgs
                                             {
                                                 Success = false,
                                                 ErrorMessage =
                                                     (result.Errors != null && result.Errors.Count > 0 ? 
                                                        result.Errors[0].Message :
                                                        "Det er ikke mulig å registrere seg akkurat nå.\r\nVennligst prøv igjen senere.")
                                             });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Outcome of one registration attempt; ErrorMessage is left unset when Success is true.
    /// </summary>
    public class RegisterUserEventArgs
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
