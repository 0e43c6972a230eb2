/*
 * Parses a request's response text as XML and hands it to ChannelMenuMapper to build a list of
 * ChannelAsset. The list, or any exception, is reported through the base client's completed or
 * failed callbacks.
 */
using System;
using System.Xml.Linq;
using Microsoft.SilverlightMediaFramework;
using Microsoft.SilverlightMediaFramework.Data;
using System.Collections.Generic;
using SELDENOR.Player.Model.Epg;

namespace SELDENOR.Player.Data
{
    public class ChannelMenuClient : DataClient<List<ChannelAsset>>
    {
        public ChannelMenuClient(Source source)
            : base(source)
        {
        }

        protected override void OnRequestCompleted(object sender, SimpleEventArgs<string> e)
        {
            List<ChannelAsset> data = null;
            // XML parse errors, mapper errors and anything thrown inside OnFetchCompleted all end
            // in OnFetchFailed.
            try
            {
                data = ChannelMenuMapper.ParseDocument(XDocument.Parse(e.Result));
                OnFetchCompleted(data);
            }
            catch (Exception ex)
            {
                OnFetchFailed(ex);
            }
        }
    }
}
