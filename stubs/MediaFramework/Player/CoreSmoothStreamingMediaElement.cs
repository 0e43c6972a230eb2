// Stand-in for the Silverlight Media Framework's player pieces (Microsoft.SilverlightMediaFramework.Player):
// its media element over the Smooth Streaming stand-in, with the framework's playback states;
// timeline markers and the controls that show them; the collection of in-stream data.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.Web.Media.SmoothStreaming;

namespace Microsoft.SilverlightMediaFramework.Player
{
    public enum PlaybackState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped,
        Individualizing,
        AcquiringLicense,
        ClipPlaying
    }

    public class CoreSmoothStreamingMediaElement : SmoothStreamingMediaElement
    {
        public PlaybackState CurrentPlaybackState
        {
            get { return (PlaybackState)(int)CurrentState; }
        }
    }

    /// <summary>A point on the timeline.</summary>
    public class Marker : DependencyObject
    {
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof(TimeSpan), typeof(Marker), null);
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(Marker), null);

        public TimeSpan Time
        {
            get { return (TimeSpan)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>Run when the marker's control is clicked.</summary>
        public virtual void OnMarkerClicked(object sender)
        {
        }
    }

    public class MarkerData
    {
        public MarkerData()
        {
            Markers = new ObservableCollection<Marker>();
        }

        public ObservableCollection<Marker> Markers { get; private set; }
    }

    /// <summary>Shows one marker (its DataContext); a click on it is the marker's click, sent by this control.</summary>
    public class MarkerControl : Control
    {
        internal override void OnMouseLeftButtonUpCore(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUpCore(e);
            var marker = DataContext as Marker;
            if (marker != null) marker.OnMarkerClicked(this);
        }
    }

    /// <summary>
    /// In-stream data: the elements that in-stream envelopes carry. An envelope (InStreamEnvelope,
    /// with Action ADD, REPLACE or REMOVE, its Id and the TargetID of an earlier envelope) adds its
    /// content, replaces the content of its target, or removes it; any other element is added as it is.
    /// </summary>
    public class InStreamDataCollection : ObservableCollection<XElement>
    {
        readonly Dictionary<XElement, string> envelopeIds = new Dictionary<XElement, string>();

        public void AddElement(string element)
        {
            var envelope = XElement.Parse(element);
            if (envelope.Name.LocalName != "InStreamEnvelope")
            {
                Add(envelope);
                return;
            }
            var id = (string)envelope.Attribute("Id");
            var targetId = (string)envelope.Attribute("TargetID");
            var content = envelope.Elements().FirstOrDefault();
            var target = this.FirstOrDefault(e => envelopeIds.ContainsKey(e) && envelopeIds[e] == targetId);
            switch (((string)envelope.Attribute("Action") ?? "ADD").ToUpperInvariant())
            {
                case "REMOVE":
                    if (target != null)
                    {
                        envelopeIds.Remove(target);
                        Remove(target);
                    }
                    break;
                case "REPLACE":
                    if (target == null || content == null) break;
                    envelopeIds.Remove(target);
                    envelopeIds[content] = id;
                    this[IndexOf(target)] = content;
                    break;
                default:
                    if (content == null) break;
                    envelopeIds[content] = id;
                    Add(content);
                    break;
            }
        }
    }

    /// <summary>Text that fits its space (all of it is shown here).</summary>
    public class DynamicTextBlock : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DynamicTextBlock), new PropertyMetadata("", (d, e) => ((DynamicTextBlock)d).text.Text = (string)e.NewValue ?? ""));

        readonly TextBlock text = new TextBlock();

        public DynamicTextBlock()
        {
            AddChild(text);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        internal override System.Collections.Generic.IEnumerable<UIElement> VisualChildren
        {
            get { yield return text; }
        }
    }

    public static class ControlHelper
    {
        public static void RaiseEvent(RoutedEventHandler handler, object sender)
        {
            if (handler != null) handler(sender, new RoutedEventArgs());
        }
    }
}
