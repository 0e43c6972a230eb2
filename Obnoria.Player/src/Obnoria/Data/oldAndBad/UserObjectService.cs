/*
 * Downloads the user object from the data source named UserObjectService and reports it through
 * OnUserObjectReady as LoginCompletedEventArgs. A transport error is passed on as the exception.
 * Otherwise the body is parsed as XML and checked as a standard result, and the user is read from
 * the same document only when that check succeeds. Parse or hydration exceptions are swallowed and
 * end as an unsuccessful login.
 */
using System;
using System.Net;
using System.Xml.Linq;
using Obnoria.Model;
using System.Windows;
using static Obnoria.Model.Settings;

namespace Obnoria.Data.oldAndBad
{
    public class UserObjectService 
    {
        public delegate void UserObjectReadyEvent(object sender, LoginCompletedEventArgs e);

        event UserObjectReadyEvent userObjectReady;
        public event UserObjectReadyEvent OnUserObjectReady
        { add { userObjectReady += value; } remove { userObjectReady -= value; } }

        public UserObjectService()
        { }

        public void GetUserObject()
        {
            // Each call creates a new WebClient, so overlapping calls each raise their own event.
            var client = new WebClient();
            client.DownloadStringCompleted += client_DownloadStringCompleted;
            client.DownloadStringAsync(Global.GetDataSource("UserObjectService").Url);
        }

        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // With no subscriber, the outcome is dropped.
                if (userObjectReady != null)
                {
                    userObjectReady(this, new LoginCompletedEventArgs(e.Error));
                }
            }
            else
            {
                
                // Starts as a failure, so an exception while parsing or hydrating below leaves an
                // unsuccessful result.
                var result = new StandardResult { Success = false };

                XDocument doc = null;
                //errors end up here
                try
                {
                    doc = XDocument.Parse(e.Result);
                    result = StandardResultService.HydrateResponse(doc);
                }
                catch (Exception)
                { }    

                LoginResult loginResult;
                User user;

                if (result.Success && doc != null)
                {
                    user = StandardResultService.HydrateUser(doc);
                    loginResult = new LoginResult { Success = true, User = user };
                }
                else
                {
                    // Uses the first reported error's message, or a fixed fallback message when
                    // the result has no errors.
                    loginResult = new LoginResult { Success = false,
                        ErrorMessage = result.Errors != null && result.Errors.Count>0 ? result.Errors[0].Message : "Vi kunne ikke bekrefte tilgang til deg for chat."
                    };
                }

                if (userObjectReady != null)
                {
                    userObjectReady(this, new LoginCompletedEventArgs(loginResult));
                }
            }
        }
    }
}
