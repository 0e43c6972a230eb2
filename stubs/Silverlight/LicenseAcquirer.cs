// Stand-in for Silverlight's System.Windows.Media.LicenseAcquirer: the media pipeline hands it a
// DRM licence challenge (AcquireLicense); OnAcquireLicense, unless overridden, posts the challenge
// to the licence server and passes the answer to SetLicenseResponse. An answer counts as a licence
// only when it holds a <License> element; anything else is the server's refusal, reported through
// AcquireLicenseCompleted with the error. CancelAsync ends it as cancelled.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;

namespace System.Windows.Media
{
    public class LicenseAcquirer : DependencyObject
    {
        SynchronizationContext context;

        /// <summary>When set, the licence server asked instead of the one the content names.</summary>
        public Uri LicenseServerUriOverride { get; set; }

        /// <summary>Raised (on the thread that asked) once the licence is in place or refused.</summary>
        public event EventHandler<AsyncCompletedEventArgs> AcquireLicenseCompleted;

        /// <summary>What the media pipeline calls when it opens protected content.</summary>
        public void AcquireLicense(Stream licenseChallenge, Uri licenseServerUri)
        {
            context = SynchronizationContext.Current;
            OnAcquireLicense(licenseChallenge, licenseServerUri);
        }

        protected virtual void OnAcquireLicense(Stream licenseChallenge, Uri licenseServerUri)
        {
            var request = WebRequest.Create(LicenseServerUriOverride ?? licenseServerUri);
            request.Method = "POST";
            request.ContentType = "text/xml";
            request.BeginGetRequestStream(ar =>
            {
                try
                {
                    using (var body = request.EndGetRequestStream(ar)) licenseChallenge.CopyTo(body);
                    request.BeginGetResponse(ar2 =>
                    {
                        try
                        {
                            SetLicenseResponse(request.EndGetResponse(ar2).GetResponseStream());
                        }
                        catch (Exception error)
                        {
                            Completed(error);
                        }
                    }, null);
                }
                catch (Exception error)
                {
                    Completed(error);
                }
            }, null);
        }

        protected void SetLicenseResponse(Stream licenseResponse)
        {
            Exception error = null;
            try
            {
                var answer = XDocument.Load(licenseResponse);
                if (!answer.Descendants().Any(e => e.Name.LocalName == "License"))
                {
                    var text = answer.Root == null ? "" : answer.Root.Value.Trim();
                    error = new InvalidOperationException("The licence server refused the licence" + (text.Length > 0 ? ": " + text : "."));
                }
            }
            catch (Exception e)
            {
                error = new InvalidOperationException("The licence server's answer is no licence.", e);
            }
            Completed(error);
        }

        /// <summary>Gives the acquisition up: it completes as cancelled.</summary>
        public void CancelAsync()
        {
            Completed(null, true);
        }

        void Completed(Exception error, bool cancelled = false)
        {
            SendOrPostCallback raise = _ =>
            {
                var handler = AcquireLicenseCompleted;
                if (handler != null) handler(this, new AsyncCompletedEventArgs(error, cancelled, null));
            };
            if (context != null) context.Post(raise, null);
            else raise(null);
        }
    }
}
