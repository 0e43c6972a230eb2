/*
 * Kinds of playback log record: entries starting and ending, ads starting and completing, overall
 * playback starting, ending, stopping or failing, and whether the primary or fallback stream
 * began.
 */

namespace Obnoria.Model.Logging
{
    public enum PlaybackLogType
    {
        PlaybackEntryStarted, 
        PlaybackEntryEnded, 
        AdEntryStarted, 
        AdEntryCompleted,
        PlaybackStopped, 
        PlaybackFailed, 
        PlaybackStarted,
        PlaybackEnded, 
        PrimaryStreamStarted,
        FallbackStreamStarted
    }
}
