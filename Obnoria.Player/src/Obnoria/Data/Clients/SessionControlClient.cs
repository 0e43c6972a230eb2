/*
 * Turns the session check response into a bool: false when the body contains the logged-out
 * marker, true otherwise.
 */
using Microsoft.SilverlightMediaFramework;
using Microsoft.SilverlightMediaFramework.Data;
using Obnoria.Data.oldAndBad;
using Obnoria.Model;
using static Obnoria.Model.Settings;

namespace Obnoria.Data.Clients
{
   public  class SessionControlClient : DataClient<bool>
    {


        protected override void OnRequestCompleted(object sender, SimpleEventArgs<string> e)
        {
            // A plain case-sensitive substring test anywhere in the response text.
            var isLoggedOut = e.Result.Contains("sessionLoggedOut");

            OnFetchCompleted(!isLoggedOut);
        }

        internal SessionControlClient(Source source)
            : base(source)
		{
		}
    }
}
