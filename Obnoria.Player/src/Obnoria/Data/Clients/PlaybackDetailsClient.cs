/*
 * Fetches playback technical details for a Playback. Fetch fills the source template with the
 * asset id, the item id, a bandwidth cap and the referrer, in that order as {0} to {3}. The XML
 * reply is parsed by PlaybackDetailsMapper, and listeners get either the details or a failure,
 * never a null result.
 */
using System;
using System.Xml.Linq;
using Obnoria.Data;
using Microsoft.SilverlightMediaFramework;
using Obnoria.Data.Mappers;
using Obnoria.Model;
using Microsoft.SilverlightMediaFramework.Data;

namespace Obnoria.Data.Clients
{
    public class PlaybackDetailsClient : ParameteredDataClient<PlaybackTechnicalDetails>
    {
        /// <summary>
        /// Malformed XML throws from XDocument.Parse and is reported through the catch. Well-formed
        /// XML without a playback element maps to null and is reported as a failure.
        /// </summary>
        protected override void OnRequestCompleted(object sender, SimpleEventArgs<string> e)
        {
            PlaybackTechnicalDetails playback = null;

            try
            {
                playback = PlaybackDetailsMapper.ParseDocument(XDocument.Parse(e.Result));
                if (playback == null)
                {
                    this.OnFetchFailed(new Exception("Well formed XML was returned, but no playback element could be found."));
                    return;
                }

                this.OnFetchCompleted(playback);
            }
            catch (Exception ex)
            {
                this.OnFetchFailed(ex);
            }
        }

        public PlaybackDetailsClient(Source source) : base(source) { }

        public void Fetch(Playback playback)
        {
            // An ItemId of 0 or less becomes an empty {1}, and a MaximumBandwidth of 0 or less is
            // replaced by 20000; a playback with ItemId 0 and MaximumBandwidth 0 therefore sends
            // an empty item and 20000.
            base.Fetch(playback.AssetId, playback.ItemId > 0 ? playback.ItemId.ToString() : string.Empty, playback.MaximumBandwidth > 0 ? playback.MaximumBandwidth : 20000, playback.Referrer);
        }

    }
}
