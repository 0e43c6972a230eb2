/*
 * Defines the playback parameter classes as a chain of ScriptableType classes, which Silverlight
 * exposes to browser script. PlaybackBase holds the start position. Playback adds which asset to
 * play, a bandwidth cap and a referrer. PlaybackDetails adds asset metadata, status and display
 * settings. PlaybackTechnicalDetails, which PlaybackDetailsMapper builds from server XML, adds
 * DRM, stream URLs, a time window, encoder and server clocks and geo data. SimplePlayback and its
 * licensed subclass branch off PlaybackBase to play one direct URI. All members are plain
 * auto-properties with no checks, so nothing enforces rules such as ItemId only mattering when
 * AssetId is 0.
 */
using System;
using System.Collections.Generic;
using System.Windows.Browser;

namespace Obnoria.Model
{
    /// <summary>
    /// Base class of playback parmameters that contains information that is common accross all playback types.
    /// </summary>
    [ScriptableType]
    public class PlaybackBase
    {
        /// <summary>
        /// Set to a start position in the video to use when playback is initiated.
        /// </summary>
        public TimeSpan StartPosition { get; set; }

    }


    /// <summary>
    /// A simple playback of an asset.
    /// </summary>
    [ScriptableType]
    public class Playback : PlaybackBase
    {
        /// <summary>
        /// The id of the asset to be played.
        /// </summary>
        public int AssetId { get; set; }

        /// <summary>
        /// The live item id of the asset to be played. Only to be used when AssetId is 0 (and then ItemID must be given a value)..
        /// </summary>
        public int ItemId { get; set; }

        /// <summary>
        /// The maximum bandwidth to be used for playback, in bits per second. If not set and BandwidthService 
        /// has been supplied, BandwidthService will be used to find a value for this property.
        /// </summary>
        public int MaximumBandwidth { get; set; }

        /// <summary>
        /// PlaybackDetailsMapper leaves this null, as it leaves ItemId and MaximumBandwidth at
        /// zero.
        /// </summary>
        public string Referrer { get; set; }
    }

    /// <summary>
    /// Use the simplest possible approach to play back an URI.
    /// This class can be extended later, just like the Playback class above.
    /// </summary>
    [ScriptableType]
    public class SimplePlayback : PlaybackBase
    {
        /// <summary>
        /// Uri to standard video. This could be:
        ///   - Legacy server streaming URI (http://&lt;server&gt;/a/b/c/stream.asx?bw=1800&amp;mtype=WMP-Progressive&amp;fmt=WMV&amp;log=false&amp;os=Mac)
        ///   - Legacy progressive download URI (http://&lt;server&gt;/a/b/c/a.wmv)
        /// </summary>
        public Uri SourceUri { get; set; }
    }

    /// <summary>
    /// Use the simplest possible approach to play back an URI.
    /// This class can be extended later, just like the Playback class above.
    /// </summary>
    [ScriptableType]
    public class SimpleLicensedPlayback : SimplePlayback
    {
        /// <summary>
        /// Uri to void license validation service.
        /// </summary>
        public Uri LicensingUri { get; set; }
        
        /// <summary>
        /// The id of the asset to be played. Used with licensing.
        /// </summary>
        public int AssetId { get; set; }

    }

    /// <summary>
    /// Playback details and asset info.
    /// </summary>
    [ScriptableType]
    public class PlaybackDetails : Playback
    {
        /// <summary>
        /// Asset information
        /// </summary>
        public Asset Asset { get; set; }

        /// <summary>
        /// Playback status
        /// </summary>
        public PlaybackStatus Status { get; set; }

        /// <summary>
        /// The video is (or video aspect should be) widescreen, 16:9, meaning that the player size has to be adjusted.
        /// </summary>
        public bool IsWidescreen { get; set; }

        /// <summary>
        /// Ad system schedule category for this video.
        /// </summary>
        public string AdCategory { get; set; }

        /// <summary>
        /// The home location url for this site/asset.
        /// </summary>
        public string HomeUrl { get; set; }

        /// <summary>
        /// Optional preferred audio stream index eq. "ENG", "NOR"
        /// </summary>
        public string PreferredAudioLanguage { get; set; }
    }

    ///<summary>
    /// Playback details, asset info and technical details needed by the player.
    /// </summary>    
    [ScriptableType]
    public class PlaybackTechnicalDetails : PlaybackDetails
    {
        /// <summary>
        /// The metadata is DRM protected.
        /// </summary>
        public bool IsDrmProtected { get; set; }

        /// <summary>
        /// ASX urls.
        /// </summary>
        public List<AsxRef> Urls { get; set; }

        /// <summary>
        /// The time at which asset playback should begin and end if not the entire asset should be played.
        /// </summary>
        public TimeSpan TimeBegin { get; set; }
        /// <summary>
        /// Shares the comment above. The mapper reads it as seconds and leaves it zero when TimeEnd
        /// is missing, which is the same value as an end at zero seconds.
        /// </summary>
        public TimeSpan TimeEnd { get; set; }

        /// <summary>
        /// Required for processing of time / vertical offset parameters, providing the asxEncoderStartTime value.
        /// </summary>
        public DateTime EncoderStartTime { get; set; }

        /// <summary>
        /// Server time when asset data was last requested, required due to DVR issues (wraps after 2h, but not synchronized with encoder time).
        /// </summary>
        public DateTime ServerTime { get; set; }

        /// <summary>
        /// Geo information for IP address.
        /// </summary>
        public string GeoCountry { get; set; }
        /// <summary>
        /// Like GeoCountry, the mapper fills this from the element of the same name and leaves it
        /// empty when that element is missing.
        /// </summary>
        public string GeoCountryCode { get; set; }
        /// <summary>
        /// Filled the same way from GeoIpAddress, and empty when missing.
        /// </summary>
        public string GeoIpAddress { get; set; }

        /// <summary>
        /// PlaybackDetailsMapper does not fill this, so it stays null unless assigned elsewhere.
        /// </summary>
        public string LogData { get; set; }

        /// <summary>
        /// Read from the LicensingServer element and empty when missing. It is filled independently
        /// of the IsDrmProtected flag.
        /// </summary>
        public string LicensingServer { get; set; }
    }
}
