/*
 * Extends the framework's Log with a playback log type, the playback details and any extra
 * arguments, all fixed at construction; PlaylistEntryChangeLogger listens for logs of this type.
 */
using Microsoft.SilverlightMediaFramework.Logging;

namespace Obnoria.Model.Logging
{
    /// <summary>
    /// A base log for Obnoria Player log messages.
    /// </summary>
    public class PlaybackBaseLog : Log
    {
        /// <summary>
        /// Gets the current playback details objects.
        /// </summary>
        public PlaybackDetails PlaybackDetails { get; private set; }

        /// <summary>
        /// Gets the playback log type.
        /// </summary>
        public PlaybackLogType LogType { get; private set; }

        /// <summary>
        /// Gets the additional objects that were passed into the log.
        /// </summary>
        public object[] Args { get; private set; }

        /// <summary>
        /// Instantiates a new instance of the <see cref="PlaybackBaseLog"/> class.
        /// </summary>
        /// <param name="logType">The type of playback log.</param>
        /// <param name="playbackDetails">The playback details.</param>
        /// <param name="args">Any number of additional objects that are passed into the log.</param>
        public PlaybackBaseLog(PlaybackLogType logType, PlaybackDetails playbackDetails, params object[] args)
        {
            LogType = logType;
            PlaybackDetails = playbackDetails;
            // Args keeps the params array as passed, which is an empty array rather than null when
            // no extra arguments are given.
            Args = args;
        }
    }
}
