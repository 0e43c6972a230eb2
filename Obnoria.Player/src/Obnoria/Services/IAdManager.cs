/*
 * Ad contract around one Smooth Streaming element. Init binds the element, PrepareAds readies ads
 * for a playback from options and bandwidth, StartAdBreak plays a break at a position, and
 * ChangePlaybackEntry and StopPlayback keep ads in step with the main video. Its events ask the
 * player to play an ad as main video or resume the main video, and report ad entries and the
 * session ending.
 */
using System;
using Microsoft.SilverlightMediaFramework;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Data;
using Obnoria.Model;
using Obnoria.Model.Helpers;
using Obnoria.Controls.Toolbox;

namespace Obnoria.Services
{
    public interface IAdManager
    {

        void Init(CoreSmoothStreamingMediaElement mediaElement);

        void PrepareAds(PlaybackDetails playbackDetails, AdOptions adOptions, int bandwidth);

        void ChangePlaybackEntry(PlaybackDetails playbackDetails);

        void StartAdBreak(PlaybackDetails playbackDetails, AdOptions adOptions, TimeSpan position);

        void StopPlayback(TimeSpan position);

        event EventHandler<SimpleEventArgs<Video>> AdPlaybackAsMainVideoRequested;
        event EventHandler ResumeMainVideo;
        event EventHandler<DataAndMessageEventArgs<PlaybackDetails, AdType>> PlaybackEnded;
        event EventHandler<SimpleEventArgs<VideoAd>> AdEntryStarted;
        event EventHandler<SimpleEventArgs<VideoAd>> AdEntryEnded;
        event EventHandler AdSessionEnded;
    }
}
