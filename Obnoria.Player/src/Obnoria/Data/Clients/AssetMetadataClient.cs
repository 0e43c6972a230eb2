/*
 * Fetches asset metadata through the inherited parameterised Fetch and maps the XML reply with
 * AssetMetadataMapper. It reports either the AssetMetadata or a failure; the internal constructor
 * limits creation to this assembly.
 */
using Obnoria.Model;
using System;
using System.Xml.Linq;
using Microsoft.SilverlightMediaFramework;
using Obnoria.Data.Mappers;
using Microsoft.SilverlightMediaFramework.Data;

namespace Obnoria.Data.Clients
{
    public class AssetMetadataClient : ParameteredDataClient<AssetMetadata>
    {
        protected override void OnRequestCompleted(object sender, SimpleEventArgs<string> e)
        {
            AssetMetadata program = null;

            try
            {
                // Parse errors throw into the catch, while a document without the program element
                // maps to null and is reported as a failure, so completion always carries a
                // non-null result.
                program = AssetMetadataMapper.ParseDocument(XDocument.Parse(e.Result));
                if (program == null)
                {
                    this.OnFetchFailed(new Exception("Well formed XML was returned, but the program element was not found."));
                }
                else
                {
                    this.OnFetchCompleted(program);
                }
            }
            catch (Exception ex)
            {
                this.OnFetchFailed(ex);
            }
        }

        internal AssetMetadataClient(Source source) : base(source) { }
    }
}
