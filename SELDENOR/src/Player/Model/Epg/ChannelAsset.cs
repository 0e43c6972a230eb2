/*
 * Describes one channel menu entry and links it to a Channel holding its live schedule.
 */
using Microsoft.SilverlightMediaFramework;

namespace SELDENOR.Player.Model.Epg
{
    public class ChannelAsset : ObservableObject
    {
        public int AssetId { get; set; }

        public int ChannelId { get; set; }

        public string Title { get; set; }

        public string ImageUrl { get; set; }

        private Channel channelEpg;

        /// <summary>
        /// Only this property raises a change notification, so a Channel attached after binding
        /// still reaches the view.
        /// </summary>
        public Channel ChannelEpg
        {
            get
            {
                return channelEpg;
            }
            set
            {
                channelEpg = value;
                OnPropertyChanged("ChannelEpg");
            }
        }

    }
}
