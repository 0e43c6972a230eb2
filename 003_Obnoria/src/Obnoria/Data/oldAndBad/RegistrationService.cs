using System;
using System.Globalization;
using System.Net;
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
            string parameters = "username=" + user.Username +
                                "&nick=" + user.Nickname +
                                "&password=" + user.Password +
                                "&confirmPassword=" + user.ConfirmPassword +
                                "&email=" + user.Email +
                                "&firstname=" + user.Firstname +
                                "&lastname=" + user.Lastname +
                                "&mobilenumber=" + user.Mobile +
                                "&postalCode=" + user.Zip +
                                "&dateOfBirthStr=" + user.Birthdate +
                                "&dateOfBirthFmt=ddMMyy" +
                                "&ssn=" + user.SocialSecurityNumber +
                                "&gender=" + user.Gender +
                                "&country=" + user.Country +
                                "&utf8=true";

            foreach (string key in user.Properties.Keys)
            {
                object v = user.Properties[key];

                if (v is bool)
                    v = ((bool) v) ? "on" : "";

                parameters += String.Format(CultureInfo.InvariantCulture, "&properties({0})={1}", key, v);
            }

            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            client.UploadStringCompleted += UploadStringCompleted;
            client.UploadStringAsync(Global.GetDataSource("RegistrationService").Url, parameters);
        }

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
                XDocument doc = XDocument.Parse(e.Result);
                StandardResult result = StandardResultService.HydrateResponse(doc);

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

    public class RegisterUserEventArgs
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
