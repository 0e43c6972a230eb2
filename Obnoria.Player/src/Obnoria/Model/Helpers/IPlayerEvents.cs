/*
 * Events a player raises over a playback's lifecycle, each carrying the PlaybackDetails involved.
 * They cover readiness, start, end, completion and stop, failures and geo-blocking with a message
 * string, position updates with a TimeSpan, login and purchase requests, bandwidth tests ending
 * with an int, purchase completion with a string, and access cancellation. PlaylistEntryChanged
 * carries no data, and UserAuthenticated carries the user instead of playback details.
 */
using System;
using Microsoft.SilverlightMediaFramework;

namespace Obnoria.Model.Helpers
{
    public interface IPlayerEvents
    {
        event EventHandler<SimpleEventArgs<PlaybackDetails>> PlaybackReadyToStart;
        event EventHandler<SimpleEventArgs<PlaybackDetails>> PlaybackStarted;
        event EventHandler<SimpleEventArgs<PlaybackDetails>> TransmissionNotStarted;
        event EventHandler<SimpleEventArgs<PlaybackDetails>> PlaybackEnded;
        event EventHandler<SimpleEventArgs<PlaybackDetails>> PlaybackCompleted;
        event EventHandler<SimpleEventArgs<PlaybackDetails>> PlaybackStopped;
        event EventHandler<DataAndMessageEventArgs<PlaybackDetails, System.String>> PlaybackGeoBlocked;
        event EventHandler<DataAndMessageEventArgs<PlaybackDetails, System.String>> PlaybackFailed;
        event EventHandler<DataAndMessageEventArgs<PlaybackDetails, TimeSpan>> PositionUpdated;
        event EventHandler<SimpleEventArgs<PlaybackDetails>> LoginRequested;
        event EventHandler<SimpleEventArgs<PlaybackDetails>> PurchaseRequested;
        event EventHandler<SimpleEventArgs<PlaybackDetails>> BandwidthTestStarting;
        event EventHandler<DataAndMessageEventArgs<PlaybackDetails, int>> BandwidthTestEnded;
        event EventHandler PlaylistEntryChanged;
        event EventHandler<DataAndMessageEventArgs<PlaybackDetails, string>> PurchaseCompleted;
        event EventHandler<SimpleEventArgs<Data.User>> UserAuthenticated;
        event EventHandler<SimpleEventArgs<PlaybackDetails>> AccessUserCancelled;
    }
}
