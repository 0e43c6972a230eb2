/*
 * Typed access to the player's settings parameters: each getter reads a named parameter from the
 * base settings and falls back to a fixed default when it is missing. ApplySettingsSource
 * registers the remote source, keyed by referrer, that these values come from, and Global holds a
 * shared instance.
 */
using Microsoft.SilverlightMediaFramework.Data;
using Microsoft.SilverlightMediaFramework.Data.Settings;
using System;

namespace Obnoria.Model
{
    public class Settings : SettingsBase
    {
        public static Settings Global;

        public Source SettingsSource
        {
            get
            {
                return GetDataSource("SettingsSource");
            }
        }

        public double DefaultVolume
        {
			get
			{
				double? result = GetParameterDouble("DefaultVolumeLevel");
				// When the parameter is absent the getter returns 0.8; the same pattern gives 650,
				// 50000 and 3500 for the integer settings below.
				return (result == null) ? 0.8 : (double)result;
			}
        }
        public int DefaultBandwidth
        {
            get
            {
                int? result = GetParameterInt32("DefaultBandwidth");
                return (result == null) ? 650 : (int)result;
            }
        }
        public string StoragePropertyPrefix
        {
            get
            {
                // An empty or missing prefix falls back to "Obnoria.Player."; the parameter is
                // read twice, once to test and once to return.
                return (!String.IsNullOrEmpty(GetParameterValue("StoragePropertyPrefix"))) ? GetParameterValue("StoragePropertyPrefix") : "Obnoria.Player.";
            }
        }
        public string ResendPassword
        {
            get
            {
                return GetParameterValue("ResendPassword");
            }
        }

        public string IspName
        {
            get
            {
                return GetParameterValue("IspName");
            }
        }
        public int IspMaxBandwidth
        {
            get
            {
                int? result = GetParameterInt32("IspMaxBandwidth");
                return (result == null) ? 50000 : (int)result;
            }
        }
        public int HighDefinitionBitrate
        {
            get
            {
                int? result = GetParameterInt32("HighDefinitionBitrate");
                return (result == null) ? 3500 : (int)result;
            }
        }

        public TimeSpan LivePositionRange
        {
            get
            {
                int? result = GetParameterInt32("LivePositionRange");

                // The parameter counts whole seconds, so a value of 30 gives a 30-second range and
                // a missing one gives 10 seconds.
                return TimeSpan.FromSeconds((result == null) ? 10 : (int)result);
            }
        }

        public string BandwidthTestFileUrl
        {
            get
            {
                return GetParameterValue("BandwidthTestFileUrl");
            }
        }

        public int BandwidthTestFileSize
        {
            get
            {
                int? result = GetParameterInt32("BandwidthTestFileSize");
                return (result == null) ? 0 : (int)result;
            }
        }
        public string ItemImageUrlFormat
        {
            get
            {
                return GetParameterValue("ItemImageUrlFormat");
            }
        }
        public string AssetImageUrlFormat
        {
            get
            {
                return GetParameterValue("AssetImageUrlFormat");
            }
        }
        

        /// <summary>
        /// Does nothing once a SettingsSource is registered, so the first successful call's URL and
        /// referrer are the ones that take effect.
        /// </summary>
        public virtual void ApplySettingsSource(string settingsUrl, string referrer)
        {
            // Apply SettingsSource
            if (GetDataSource("SettingsSource") == null)
            {
                // A {0} placeholder is filled with the referrer, or with an empty string when it
                // is null, so "settings_{0}.xml" with referrer "abc" becomes "settings_abc.xml".
                if (settingsUrl.Contains("{0}"))
                {
                    settingsUrl = string.Format(settingsUrl, referrer ?? "");
                }

                Referrer = referrer;
				
				// The Uri constructor throws if the formatted URL is not a valid absolute URI.
				DataSources.Add(new Source() { Interval = TimeSpan.MaxValue, Name = "SettingsSource", Url = new Uri(settingsUrl)});
            }
        }
        

        public string Referrer
        {
            get
            {
                return GetParameterValue("Referrer");
            }
            protected set
            {
                // Each assignment adds a new Referrer parameter rather than replacing one; in this
                // class it is set only from ApplySettingsSource.
                Parameters.Add(new Parameter() { Name = "Referrer", Value = value });
            }
        }        
    }
}
