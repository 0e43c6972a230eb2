/*
 * Fetches the item list for one asset, parses the XML response into items shifted by a time
 * offset, and hands them on as in-stream envelopes through the base client's completion events.
 * Fetch(assetId, offset) records the offset and starts a fresh envelope dictionary before the
 * request, the response handler reads both, and StopFetch empties the dictionary.
 */
using System;
using System.Collections.Generic;
using Microsoft.SilverlightMediaFramework.Data;
using Obnoria.Model;
using Obnoria.Data.Mappers;
using System.Xml.Linq;

namespace Obnoria.Data.Clients
{
    public class ItemsClient : ParameteredDataClient<List<XElement>>
    {
        private string imageUrlFormat = ""; 

        private TimeSpan offset;

        private Dictionary<int, XElement> inStreamEnvelopeCollection;

        internal ItemsClient(Source source) : base(source) {}
        internal ItemsClient(Source source, string imageUrlFormat) : base(source) 
        {
            this.imageUrlFormat = imageUrlFormat;
        }

        protected override void OnRequestCompleted(object sender, Microsoft.SilverlightMediaFramework.SimpleEventArgs<string> e)
        {
            try
            {
                var items = ItemsMapper.ParseDocument(XDocument.Parse(e.Result), offset, imageUrlFormat);

                // The same dictionary instance is passed for every response until the next Fetch
                // replaces it.
                var inStreamEnvelopes = ItemsMapper.ConvertToInstreamEnvelopes(items, inStreamEnvelopeCollection);
                base.OnFetchCompleted(inStreamEnvelopes);
            }
            catch (Exception ex)
            {
                // Parse and mapping errors, including malformed XML, are reported as a failed
                // fetch rather than thrown.
                base.OnFetchFailed(ex);
            }
        }

        public void Fetch(int assetId, TimeSpan itemTimeOffset)
        {
            offset = itemTimeOffset;

            this.inStreamEnvelopeCollection = new Dictionary<int,XElement>();

            Fetch(new object[] { assetId });
        }

        public override void StopFetch()
        {
            base.StopFetch();

            if (this.inStreamEnvelopeCollection != null)
            {
                this.inStreamEnvelopeCollection.Clear();
            }
        }       
    }
}
