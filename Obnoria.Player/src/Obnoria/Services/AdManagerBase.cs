/*
 * Gives ad managers a shared base that keeps the media element and the current playback details,
 * ad options, ad type and video ad. The virtual entry points here only store their arguments, and
 * StopPlayback does nothing. The protected raisers read those fields at the moment they are
 * called. A subclass must therefore set currentVideoAd and currentAdType before raising, or
 * listeners get whatever value was stored last. Init should run first, because nothing else here
 * sets mediaElement.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.Media.SmoothStreaming;
using Obnoria.Controls.Toolbox;
using Obnoria.Model;
using Obnoria.Model.Helpers;
using Microsoft.SilverlightMediaFramework;


namespace Obnoria.Services
{
    public abstract class AdManagerBase : IAdManager
    {
        public event EventHandler<SimpleEventArgs<Video>> AdPlaybackAsMainVideoRequested;
		public event EventHandler ResumeMainVideo;

        public event EventHandler<DataAndMessageEventArgs<PlaybackDetails, AdType>> PlaybackEnded;

        public event EventHandler<SimpleEventArgs<VideoAd>> AdEntryStarted;

        public event EventHandler<SimpleEventArgs<VideoAd>> AdEntryEnded;

        public event EventHandler AdSessionEnded;

        /// <summary>
        /// Only Init assigns this field, so it stays null until Init is called.
        /// </summary>
        protected SmoothStreamingMediaElement mediaElement;
        protected PlaybackDetails currentPlaybackDetails;
        /// <summary>
        /// This base never assigns the ad type or the current ad, so they stay at their defaults
        /// unless a subclass sets them.
        /// </summary>
        protected AdType currentAdType;
        protected VideoAd currentVideoAd;
        protected AdOptions currentAdOptions;

        public virtual void Init(CoreSmoothStreamingMediaElement mediaElement)
        {
            this.mediaElement = mediaElement;
        }

        /// <summary>
        /// The bandwidth argument is ignored at this level and is left for overrides to use.
        /// </summary>
        public virtual void PrepareAds(PlaybackDetails playbackDetails, AdOptions adOptions, int bandwidth)
        {
            this.currentPlaybackDetails = playbackDetails;
            this.currentAdOptions = adOptions;
        }

        public virtual void ChangePlaybackEntry(PlaybackDetails playbackDetails)
        {
            this.currentPlaybackDetails = playbackDetails;
        }

        /// <summary>
        /// The position is not used here. Only the details and options are recorded.
        /// </summary>
        public virtual void StartAdBreak(PlaybackDetails playbackDetails, AdOptions adOptions, TimeSpan position)
        {
            this.currentPlaybackDetails = playbackDetails;
            this.currentAdOptions = adOptions;
        }

        public virtual void StopPlayback(TimeSpan position)
        {

        }

        /// <summary>
        /// Each raiser does nothing when the event has no subscribers.
        /// </summary>
        protected virtual void RaiseAdStartedEvent()
        {
            if (AdEntryStarted != null)
            {
                AdEntryStarted(this, new SimpleEventArgs<VideoAd>(currentVideoAd));
            }
        }

        protected virtual void RaiseAdEndedEvent()
        {
            if (AdEntryEnded != null)
            {
                AdEntryEnded(this, new SimpleEventArgs<VideoAd>(currentVideoAd));
            }
        }

        protected virtual void RaiseAdSessionEndedEvent()
        {
            if (AdSessionEnded != null)
            {
                AdSessionEnded(this, new EventArgs());
            }
        }

        protected virtual void RaisePlaybackEndedEvent()
        {
            if (PlaybackEnded != null)
            {
                // The ad type travels as the message part beside the playback details that ended.
                PlaybackEnded(this, new DataAndMessageEventArgs<PlaybackDetails, AdType>(currentPlaybackDetails, currentAdType));
            }
        }

        protected virtual void RaiseAdPlaybackAsMainVideoEvent(Video video)
        {
            if (AdPlaybackAsMainVideoRequested != null)
            {
                AdPlaybackAsMainVideoRequested(this, new SimpleEventArgs<Video>(video));
            }
        }

        protected virtual void RaiseResumeMainVideoEvent()
        {
            if (ResumeMainVideo != null)
            {
                ResumeMainVideo(this, new EventArgs());
            }
        }
    }
}
