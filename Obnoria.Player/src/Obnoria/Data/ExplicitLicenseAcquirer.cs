/*
 * Obtains a DRM licence for one asset in three asynchronous steps. OnAcquireLicense reads the
 * challenge into a field, picks the server address and starts a POST. RequestStreamCallback writes
 * that stored challenge as the body and asks for the response. ResponseCallback hands the response
 * stream to SetLicenseResponse to complete the acquisition.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Windows.Media;
using Obnoria.Data;

namespace Obnoria.Data
{
    class ExplicitLicenseAcquirer : LicenseAcquirer
    {
        string challengeString;
        int assetId;

        public ExplicitLicenseAcquirer(int assetId)
        {
            this.assetId = assetId;
        }

        protected override void OnAcquireLicense(Stream licenseChallenge, Uri licenseServerUri)
        {
            StreamReader sr = new StreamReader(licenseChallenge);

            challengeString = sr.ReadToEnd();

            // A set LicenseServerUriOverride wins over the address the media pipeline supplied.
            Uri uri = (LicenseServerUriOverride == null) ? licenseServerUri : LicenseServerUriOverride;

            HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/xml";

            //IMPORTANT WHEN RUNNING AGAINST WEST EUROPE SERVERS - MAKE SURE THESE ARE SET AS EXPECTED BY THE SERVER.
            request.Headers["msprdrm_server_redirect_compat"] = "false";
            request.Headers["msprdrm_server_exception_compat"] = "false";

            // The asset id from the constructor travels as the progId header on every licence
            // request this instance makes.
            request.Headers["progId"] = this.assetId.ToString();

            request.BeginGetRequestStream(new AsyncCallback(RequestStreamCallback), request);
        }

        private void RequestStreamCallback(IAsyncResult ar)
        {
            HttpWebRequest request = ar.AsyncState as HttpWebRequest;

            // Replaces the application/xml type set earlier, so text/xml is the type in place when
            // the body is written.
            request.ContentType = "text/xml";
            Stream stream = request.EndGetRequestStream(ar);

            StreamWriter sw = new StreamWriter(stream, Encoding.UTF8);
            sw.Write(challengeString);
            sw.Close();

            request.BeginGetResponse(new AsyncCallback(ResponseCallback), request);
        }

        private void ResponseCallback(IAsyncResult ar)
        {
            HttpWebRequest request = ar.AsyncState as HttpWebRequest;
            WebResponse response;
            try
            {
                response = request.EndGetResponse(ar);
            }
            catch (WebException)
            {
                // No answer from the licence server: the acquisition ends as cancelled.
                CancelAsync();
                return;
            }
            Stream stream = response.GetResponseStream();

            SetLicenseResponse(stream);
        }
    }
}
