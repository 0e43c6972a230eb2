/*
 * Asks for a password resend by posting the given email address, URL-escaped as a form field, to a
 * fixed endpoint; the upload is started with no completion handler, so its outcome is not
 * observed.
 */
using System;
using System.Net;

namespace Obnoria.Data.oldAndBad
{
    public class ResendPasswordService
    {
        public ResendPasswordService()
        {
        }

        public void ResendPassword(string email)
        {
            string postData = "email=" + (email == null ? "" : Uri.EscapeDataString(email));

            // Send data
            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

            client.UploadStringAsync(new Uri("http://webtv.example/obnoria/resendPassword.do"), postData);
        }
    }
}
