/*
 * Implements IAdManager without ever fetching or playing an ad, while still raising the
 * interface's events so the player carries on as if an ad session had run. PrepareAds,
 * ChangePlaybackEntry and StartAdBreak store the playback details and call GetAd or GetBreakingAd,
 * which do nothing here but are virtual, so a subclass can override them. The media element
 * handlers turn clip start and end into ad events, turn a clip error into GoOn, and report the end
 * of the main media as PlaybackEnded. GoOn reads the current ad type to either resume the main
 * video or close the session. The current* fields are the state shared between these steps, and
 * every Raise method sends them as its event payload.
 */
namespace Obnoria.Services
{
    using System;
    using System.Windows;
    using Microsoft.SilverlightMediaFramework;
    using Microsoft.Web.Media.SmoothStreaming;
    using Obnoria.Controls.Toolbox;
    using Obnoria.Model;
    using Obnoria.Model.Helpers;

    /// <summary>
    /// A null implementation of IAdManager that causes no ads to be played.
    /// </summary>
    public class NullAdManager : IAdManager
    {
        // Events specified in the IAdManager interface:
        #region event PlaybackEnded
        public event EventHandler<DataAndMessageEventArgs<PlaybackDetails, AdType>> PlaybackEnded;
        #endregion
        #region event AdPlaybackAsMainVideoRequested
        public event EventHandler<SimpleEventArgs<Video>> AdPlaybackAsMainVideoRequested;
        #endregion
        #region event ResumeMainVideo
        public event EventHandler ResumeMainVideo;
        #endregion
        #region event AdEntryStarted
        public event EventHandler<SimpleEventArgs<VideoAd>> AdEntryStarted;
        #endregion
        #region event AdEntryEnded
        public event EventHandler<SimpleEventArgs<VideoAd>> AdEntryEnded;
        #endregion
        #region event AdSessionEnded
        public event EventHandler AdSessionEnded;
        #endregion

        // Variables:
        protected CoreSmoothStreamingMediaElement mediaElement;
        /// <summary>
        /// Overwritten by every IAdManager entry point and sent as the data of PlaybackEnded.
        /// </summary>
        protected PlaybackDetails currentPlaybackDetails;
        /// <summary>
        /// Sent as the payload of both AdEntryStarted and AdEntryEnded.
        /// </summary>
        protected VideoAd currentVideoAd;
        /// <summary>
        /// Chooses the branch in GoOn and is sent as the message part of PlaybackEnded.
        /// </summary>
        protected AdType currentAdType;
        protected AdOptions currentAdOptions;

        public virtual void Init(CoreSmoothStreamingMediaElement mediaElement)
        {
            this.mediaElement = mediaElement;
        }

        /// <summary>
        /// Only the Start and MediaEnded stages raise events; every other clip progress value is
        /// ignored.
        /// </summary>
        protected virtual void mediaElement_ClipProgressUpdate(object sender, Microsoft.Web.Media.SmoothStreaming.ClipPlaybackEventArgs e)
        {
            if (e.Progress == ClipProgress.Start)
            {
                RaiseAdStartedEvent();
            }
            else if (e.Progress == ClipProgress.MediaEnded)
            {
                RaiseAdEndedEvent();
            }
        }

        /// <summary>
        /// A failed clip is handled like a finished one, so playback moves on instead of stalling
        /// on the error.
        /// </summary>
        protected virtual void mediaElement_ClipError(object sender, Microsoft.Web.Media.SmoothStreaming.ClipEventArgs e)
        {
            GoOn();
        }

        /// <summary>
        /// The end of the main media is reported together with the current ad type, which tells
        /// listeners which stage ended.
        /// </summary>
        protected virtual void mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            RaisePlaybackEndedEvent();
        }

        protected virtual void mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {

        }

        protected virtual void GetAd(PlaybackDetails playbackDetails, AdType adType)
        {
            // Since we are not really a ad manager, just exit.
        }

        // IAdManager Methods:
        public virtual void PrepareAds(PlaybackDetails playbackDetails, AdOptions adOptions, int bandwidth)
        {
            // The details are stored before GetAd runs, so an override of GetAd and any events it
            // raises see the new entry; adOptions and bandwidth are not kept.
            currentPlaybackDetails = playbackDetails;
            // Immediately ask our ad source to provide preroll ads:
            GetAd(playbackDetails, AdType.preroll);
        }

        public virtual void ChangePlaybackEntry(PlaybackDetails playbackDetails)
        {
            currentPlaybackDetails = playbackDetails;
            GetAd(playbackDetails, AdType.midroll);
        }

        protected virtual void GetBreakingAd(PlaybackDetails playbackDetails, TimeSpan position)
        {
            // Since we are not really a ad manager, just exit.
        }

        public virtual void StartAdBreak(PlaybackDetails playbackDetails, AdOptions adOptions, TimeSpan position)
        {
            currentPlaybackDetails = playbackDetails;
            GetBreakingAd(playbackDetails, position);
        }

        public virtual void StopPlayback(TimeSpan position)
        {

        }

        protected virtual void GoOn()
        {
            // An ad type with no case here leaves playback untouched.
            switch (currentAdType)
            {
                case AdType.preroll:
                    // Play is called only when both sources are set; otherwise AutoPlay makes the
                    // element start by itself once its media opens.
                    if (mediaElement.Source != null && mediaElement.SmoothStreamingSource != null)
                    {
                        mediaElement.Play();
                    }
                    else
                    {
                        mediaElement.AutoPlay = true;
                    }
                    break;
                case AdType.midroll:
                    if (mediaElement.Source != null && mediaElement.SmoothStreamingSource != null)
                    {
                        mediaElement.Play();
                    }
                    else
                    {
                        mediaElement.AutoPlay = true;
                    }
                    break;
                case AdType.postroll:
                    // PlaybackEnded is raised before AdSessionEnded, so listeners see the postroll
                    // stage finish before the whole session closes.
                    RaisePlaybackEndedEvent();
                    RaiseAdSessionEndedEvent();
                    break;
            }
        }

        protected virtual void RaiseAdStartedEvent()
        {
            // Each Raise method checks for subscribers first, because invoking a null event would
            // throw.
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
                PlaybackEnded(this, new DataAndMessageEventArgs<PlaybackDetails, AdType>(currentPlaybackDetails, currentAdType));
            }
        }

        /// <summary>
        /// The video to play comes from the caller, not from the stored state.
        /// </summary>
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
