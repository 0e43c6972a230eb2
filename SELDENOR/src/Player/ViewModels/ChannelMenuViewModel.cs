/*
 * Holds the channel list fetched through a ChannelMenuClient, plus an EPG whose per-channel
 * entries are attached to each channel. The constructor subscribes to the client's FetchCompleted
 * event. Populate starts a fetch, and its completion replaces Assets and raises change
 * notification. Setting Epg copies each channel's guide entry onto the assets present at that
 * moment, so assets that arrive later get no ChannelEpg until Epg is assigned again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using SELDENOR.Player.Data;
using SELDENOR.Player.Model.Epg;
using Microsoft.SilverlightMediaFramework;

namespace SELDENOR.Player.ViewModels
{
    public class ChannelMenuViewModel : ObservableObject
    {
        private List<ChannelAsset> assets;
        private Epg epg;

        public List<ChannelAsset> Assets
        {
            get
            {
                return assets;
            }
            set
            {
                this.assets = value;
                OnPropertyChanged("Assets");
            }
        }

        public Epg Epg
        {
            get
            {
                return epg;
            }
            set
            {
                this.epg = value;
                OnPropertyChanged("Epg");
				// A null Assets list is replaced by an empty one, so setting Epg before any fetch
				// has completed updates nothing.
				foreach(ChannelAsset asset in this.Assets ?? new List<ChannelAsset>())
				{
					asset.ChannelEpg = this.Epg.GetChannel(asset.ChannelId);
				}
            }
        }

        ChannelMenuClient channelMenuClient;

        public ChannelMenuViewModel(ChannelMenuClient channelMenuClient)
        {
            this.channelMenuClient = channelMenuClient;
            channelMenuClient.FetchCompleted += new EventHandler<SimpleEventArgs<List<ChannelAsset>>>(channelMenuClient_FetchCompleted);
        }

        public void Populate()
        {
            this.channelMenuClient.Fetch();
        }

        /// <summary>
        /// Runs when the client's fetch finishes and swaps in the whole list, with no merge with
        /// earlier results.
        /// </summary>
        void channelMenuClient_FetchCompleted(object sender, SimpleEventArgs<List<ChannelAsset>> e)
        {
            this.Assets = e.Result;
        }

    }
}
