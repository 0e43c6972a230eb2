/*
 * Defines the concrete playback logs: a plain one, and ones that also carry the content Video, a
 * VideoAd or a stream's Video. Each only adds its object to what PlaybackBaseLog stores, and the
 * setters are private, so a log is fixed once built. PlaylistEntryChangeLogger tells them apart by
 * type, so a content entry must be logged as PlaybackEntryLog and an ad as VideoAdLog for
 * listeners to hear of it. PlaybackLog and StreamLog raise no entry change there.
 */
using Microsoft.SilverlightMediaFramework.Logging;

namespace Obnoria.Model.Logging
{
    /// <summary>
    /// A generic log for Obnoria Player log messages.
    /// </summary>
    public class PlaybackLog : PlaybackBaseLog
    {
        /// <summary>
        /// Instantiates a new instance of the <see cref="PlaybackLog"/> class.
        /// </summary>
        /// <param name="logType">The type of playback log.</param>
        /// <param name="playbackDetails">The playback details.</param>
        /// <param name="args">Any number of additional objects that are passed into the log.</param>
        public PlaybackLog(PlaybackLogType logType, PlaybackDetails playbackDetails, params object[] args) : base(logType, playbackDetails, args)
        {
        }
    }

    /// <summary>
    /// A log for Obnoria Player log messages that also contains a Video object.
    /// </summary>
    public class PlaybackEntryLog : PlaybackBaseLog
    {
        /// <summary>
        /// Gets or sets the video to be played.
        /// </summary>
        public Video Video { get; private set; }

        /// <summary>
        /// Instantiates a new instance of the <see cref="PlaybackEntryLog"/> class.
        /// </summary>
        /// <param name="logType">The type of playback log.</param>
        /// <param name="playbackDetails">The playback details.</param>
        /// <param name="video">The video to be played.</param>
        /// <param name="args">Any number of additional objects that are passed into the log.</param>
        public PlaybackEntryLog(PlaybackLogType logType, PlaybackDetails playbackDetails, Video video, params object[] args) : base(logType, playbackDetails, args)
        {
            // The entry-change listener needs both this Video and PlaybackDetails; if either is
            // null, the entry is skipped.
            Video = video;
        }
    }

    /// <summary>
    /// A log for Obnoria Player log messages that also contains a VideoAd object.
    /// </summary>
    public class VideoAdLog : PlaybackBaseLog
    {
        /// <summary>
        /// Gets or sets the video ad to be played.
        /// </summary>
        public VideoAd VideoAd { get; private set; }

        /// <summary>
        /// Instantiates a new instance of the <see cref="VideoAdLog"/> class.
        /// </summary>
        /// <param name="logType">The type of playback log.</param>
        /// <param name="playbackDetails">The playback details.</param>
        /// <param name="args">Any number of additional objects that are passed into the log.</param>
        /// <param name="videoAd">The video ad to be played.</param>
        public VideoAdLog(PlaybackLogType logType, PlaybackDetails playbackDetails, VideoAd videoAd, params object[] args) : base(logType, playbackDetails, args)
        {
            // A VideoAdLog raises an entry change only when VideoAd is set and its AdType is not
            // none.
            VideoAd = videoAd;
        }
    }

    /// <summary>
    /// A log for Obnoria Player log messages that also contains the Video object of a stream.
    /// </summary>
    public class StreamLog : PlaybackBaseLog
    {
        /// <summary>
        /// Gets or sets the video to be played.
        /// </summary>
        public Video Video { get; private set; }

        /// <summary>
        /// Instantiates a new instance of the <see cref="StreamLog"/> class.
        /// </summary>
        /// <param name="logType">The type of playback log.</param>
        /// <param name="playbackDetails">The playback details.</param>
        /// <param name="video">The stream to be played.</param>
        /// <param name="args">Any number of additional objects that are passed into the log.</param>
        public StreamLog(PlaybackLogType logType, PlaybackDetails playbackDetails, Video video, params object[] args) : base(logType, playbackDetails, args)
        {
            // StreamLog holds the same kind of Video as PlaybackEntryLog, but as a different type
            // it is not treated as a content entry starting or ending.
            Video = video;
        }
    }
}
