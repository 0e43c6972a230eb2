/*
 * Keeps Channel objects in an observable collection that starts empty, grows through AddChannel
 * and can be searched by channel id.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using Obnoria.Converters;


namespace SELDENOR.Player.Model.Epg
{
    public class Epg
    {
        public Epg()
        {
            ChannelList = new ObservableCollection<Channel>();
        }

        public void AddChannel(Channel channel)
        {
            ChannelList.Add(channel);
        }

        public ObservableCollection<Channel> ChannelList { get; set; }

        /// <summary>
        /// Scans the list in order, so the first channel with a matching ChannelId wins; null comes
        /// back when nothing matches or the list is empty.
        /// </summary>
        public Channel GetChannel(int channelId)
        {
            foreach (Channel channel in ChannelList)
            {
                if (channel.ChannelId == channelId)
                {
                    return channel;
                }
            }

            return null;
        }
    }
}
