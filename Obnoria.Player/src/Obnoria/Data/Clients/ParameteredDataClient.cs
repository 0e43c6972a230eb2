/*
 * Turns the media framework's DataClient into one whose configured address is a composite format
 * template filled in on each call. Fetch cancels any running request and builds a new Request from
 * either Uri or Source with the arguments substituted. It wires the completion, failure and
 * progress callbacks and starts the request. Derived classes turn the returned text into T in
 * OnRequestCompleted.
 */
using Microsoft.SilverlightMediaFramework;
using Microsoft.SilverlightMediaFramework.Data;
using System;

namespace Obnoria.Data.Clients
{
    public abstract class ParameteredDataClient<T> : DataClient<T>
    {
        public void Fetch(params object[] requestParameters)
        {
            if (this.Request != null)
            {
                this.StopFetch();
            }

            if (this.Uri != null)
            {
                this.Request = new Request(new Uri(string.Format(this.Uri.OriginalString, requestParameters)));
            }
            else if (this.Source != null)
            {
                // A new Source is built, with only the Url formatted; the configured Source keeps
                // its {n} placeholders and can be reused by the next fetch. OriginalString is used
                // so the placeholders are read exactly as configured.
                Source source = new Source
                {
                    Name = this.Source.Name,
                    Interval = this.Source.Interval,
                    Url = new Uri(string.Format(this.Source.Url.OriginalString, requestParameters))
                };

                this.Request = new Request(source);
            }
            else
            {
                // With neither Uri nor Source set, there is no template to format, so fetching
                // fails at once.
                throw new Exception("Context/property name not supported when fetching with parameters.");
            }

            // Handlers are attached to the new Request before Start, so a fast completion cannot
            // be missed.
            this.Request.RequestCompleted += this.OnRequestCompleted;
            this.Request.RequestFailed += this.OnRequestFailed;
            this.Request.RequestProgressChanged += this.OnRequestProgressChanged;

            this.Request.Start();
        }

        /// <summary>
        /// Delegates to the base only when a request exists.
        /// </summary>
        public override void StopFetch()
        {
            if (this.Request != null)
            {
                base.StopFetch();
            }
        }

        internal ParameteredDataClient(Uri uri)
            : base(uri)
        {
        }

        internal ParameteredDataClient(Source source)
            : base(source)
        {
        }

        internal ParameteredDataClient(object context, string propertyName)
            : base(context, propertyName)
        {
        }
    }
}
