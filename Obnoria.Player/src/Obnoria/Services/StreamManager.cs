/*
 * Chooses which of a programme's stream URLs to play and exposes that choice for binding. Load
 * prefers a Smooth Streaming URL, otherwise picks a bitrate from the initial bandwidth, then
 * rebuilds the bitrate list and raises StreamReady. Setting SelectedBitrateIndex switches to
 * another progressive URL. A media failure drops the failing URL and reloads as a fallback.
 * Bitrate names and colours come from a resource string read in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Media;
using Microsoft.SilverlightMediaFramework;
using Obnoria.CommonResources.Resources;
using Obnoria.Data;
using System;
using Obnoria.Model;

namespace Obnoria.Services
{
    public class StreamManager : ObservableObject, IStreamProperties
    {
        private List<VideoBitrate> availableBitrates = new List<VideoBitrate>();
        /// <summary>
        /// -1 means no progressive bitrate is selected, either because nothing is loaded or because
        /// a Smooth Streaming URL is playing.
        /// </summary>
        private int selectedBitrateIndex = -1;
        public event AsxPlayEvent StreamReady;
        public event EventHandler<SimpleEventArgs<bool>> BandwidthSettingMissing;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        

        public List<VideoBitrate> AvailableBitrates
        {
            get { return availableBitrates; }
            private set
            {
                availableBitrates = value;
                OnPropertyChanged("AvailableBitrates");
            }
        }

        private bool selectedStreamIsSmooth;
        public bool SelectedStreamIsSmooth
        {
            get { return selectedStreamIsSmooth; }
            private set
            {
                if (value != selectedStreamIsSmooth)
                {
                    selectedStreamIsSmooth = value;
                    OnPropertyChanged("SelectedStreamIsSmooth");
                }
            }
        }

        public int SelectedBitrateIndex
        {
            get { return selectedBitrateIndex; }
            // An index at or beyond AvailableBitrates.Count throws, while a negative one is stored
            // but selects no stream.
            set
            {
                if (selectedBitrateIndex != value)
                {
                    selectedBitrateIndex = value;
                    changeStreamToBitrateIndex(selectedBitrateIndex);
                    OnPropertyChanged("SelectedBitrateIndex");
                }
            }
        }

        Dictionary<int, string> namedBitrates;
        /// <summary>
        /// Static and replaced by every constructor, so all instances read the most recently built
        /// dictionary.
        /// </summary>
        static Dictionary<int, Brush> namedColors;

        public StreamManager()
        {
            //typically instantiated without streamUrls, so it can't initialize itself yet
            namedBitrates = new Dictionary<int, string>();
            namedColors = new Dictionary<int, Brush>();

            ResourceManager resources = new ResourceManager(typeof(PlayerStrings));
            var qualityOptions = resources.GetString("StreamManager_QualityOptions");
            if (!string.IsNullOrEmpty(qualityOptions))
            {
                try
                {
                    // Entries are split on ';' and fields on ',' as bitrate,name,colour. An entry
                    // with fewer than three fields, such as the empty one a trailing ';' leaves,
                    // or a repeated bitrate throws, and the error is rethrown naming the resource.
                    var options = qualityOptions.Split(';');
                    foreach (string option in options)
                    {
                        var optionItems = option.Split(',');
                        var bitrate = ParseUtility.ParseInt(optionItems[0], 0);
                        namedBitrates.Add(bitrate, optionItems[1]);
                        namedColors.Add(bitrate, new SolidColorBrush(ParseUtility.ParseHexColor(optionItems[2])));
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("StreamManager_QualityOptions in PlayerStrings.resx improperly formatted.", e);
                }
            }
            // updateBitrateInfo colours every unnamed bitrate with namedColors[600], so configured
            // options must include 600 or that lookup throws KeyNotFoundException.
            if (namedColors.Count == 0)
            {
                //there's no defaults in the resx. So fake default values
                namedBitrates.Clear();
                namedBitrates.Add(600, "MEDIUM");
                namedColors.Add(600, new SolidColorBrush(Colors.White));
            }

        }

        List<AsxRef> streamUrls; //currently in use

        /// <summary>
        /// Smooth URLs are left out, the first URL per bitrate is kept and the list runs highest
        /// first. For example, URLs at 1800, 600, 600 and 300 give three entries, with index 0
        /// being 1800.
        /// </summary>
        void updateBitrateInfo()
        {
            //create available bitrates from available stream urls
            AvailableBitrates = streamUrls
                .Where(s => !s.IsSmooth)
                .GroupBy(s => s.Bitrate)
                .Select(g => g.First())
                .Select(e => new VideoBitrate() { Bitrate = e.Bitrate, 
                    Url = e.HRef, 
                    Name = namedBitrates.ContainsKey(e.Bitrate) ? namedBitrates[e.Bitrate] : e.Bitrate.ToString(),
                    Color = namedColors.ContainsKey(e.Bitrate) ? namedColors[e.Bitrate] : namedColors[600]//default color
                })
                .OrderByDescending(b => b.Bitrate).ToList();

            updateSelectedBitrateIndex();
        }

        void updateSelectedBitrateIndex()
        {
            int newIndex = -1;
            // Null before any Load, or after Load returned early for BandwidthSettingMissing, and
            // the index then keeps its old value.
            if (currentAsxRef == null) return; //no media to play
                //calculate index of old bitrate in new list, recycling selectedbitrateindex would be bad
            SelectedStreamIsSmooth = currentAsxRef.IsSmooth;
            
            if (!SelectedStreamIsSmooth)
            {
                //switch to same bitrate if available
                newIndex = AvailableBitrates.Select(e => e.Bitrate).ToList().IndexOf(currentAsxRef.Bitrate);
            }
            if (newIndex != SelectedBitrateIndex)
            {
                // Sets the field rather than the property, so StreamReady is not raised a second
                // time. With bitrates 1800, 600 and 300 and the current URL at 600, the index
                // becomes 1.
                selectedBitrateIndex = newIndex;
                OnPropertyChanged("SelectedBitrateIndex");
            }
        }



        AsxRef currentAsxRef; //streamurl in use

        bool changeStreamToBitrateIndex(int index)
        {
            if (index >= 0)
            {
                AsxRef currentStreamItem = streamUrls.FirstOrDefault(s => !s.IsSmooth && s.Bitrate == AvailableBitrates[index].Bitrate);

                if (currentStreamItem == null) //compatibility, shouldn't happen
                    throw new System.ArgumentException("No streamUrl found for the bitrate specified. " +
                        "Stream urls are out of sync with the available bitrates list. Blame the control library developer.");

                // The StreamReady call below passes true as its third argument, which is true only
                // here and false from Load.
                this.currentAsxRef = currentStreamItem;
                SelectedStreamIsSmooth = false;

                //trigger ready event if available
                if (StreamReady != null) StreamReady( this.currentAsxRef, false, true);
                
                return true;
            }
            return false;
        }

        public void MediaControl_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            if(streamUrls != null && streamUrls.Count > 1)
            {
                // The list is the same instance given to Load, so the caller sees the removal.
                // Each failure shrinks it until one URL is left, and then MediaFailed is
                // forwarded.
                streamUrls.Remove(currentAsxRef);
                Load(streamUrls, initialBandwidth, true);
            }
            else
            {
                if (MediaFailed != null)
                {
                    MediaFailed(sender, e);
                }
            }
        }


        public void Load(List<AsxRef> streamUrls, int initialBandwidth)
        {
            Load(streamUrls, initialBandwidth, false);
        }

        private int initialBandwidth;
        public void Load(List<AsxRef> streamUrls, int initialBandwidth, bool isFallback)
        {
            this.streamUrls = streamUrls;
            this.initialBandwidth = initialBandwidth;
            //prefer a smooth stream
            currentAsxRef = this.streamUrls.FirstOrDefault(r => r.IsSmooth);
            // Without a smooth URL, the pick below expects the list highest bitrate first. With
            // 1800, 600 and 300 and a bandwidth of 1000 it picks 600. With 200 nothing fits and
            // Last gives 300. An empty list throws InvalidOperationException.
            if (currentAsxRef == null)
            {
                if (this.initialBandwidth <= 0 && BandwidthSettingMissing != null)
                {
                    // With no positive bandwidth and a subscriber, returns with no stream chosen,
                    // though the list and bandwidth are already stored for a later reload. Without
                    // a subscriber it continues with the bandwidth as given.
                    BandwidthSettingMissing(this, new SimpleEventArgs<bool>(isFallback));
                    return;
                }

                //broken MBR not implemented
                currentAsxRef = this
                    .streamUrls.FirstOrDefault(r => r.Bitrate <= initialBandwidth) // initial connection speed
                    ?? this.streamUrls.Last(); //lowest bitrate
            }
            updateBitrateInfo();
            
            if (StreamReady != null)
            {
                StreamReady(currentAsxRef, isFallback, false);
            }
        }
        public void Unload()
        {
            // A new list leaves the caller's list untouched. AvailableBitrates empties and the
            // index falls to -1, while currentAsxRef keeps the old URL.
            streamUrls = new List<AsxRef>();
            updateBitrateInfo();
        }
    }
}
