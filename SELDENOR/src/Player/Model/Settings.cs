/*
 * Extends the shared settings with two parameters read by name and with app name and version
 * fields that the player fills in. Both GetDefault forms reuse Settings.Global when it already
 * holds this type; otherwise they build a new instance from the default settings source. Only the
 * referrer form updates the referrer of an existing instance.
 */
using Obnoria.Model;

namespace SELDENOR.Player.Model
{
    public class Settings : Obnoria.Model.Settings
    {
        public static new Settings GetDefault(string referrer)
        {
            Settings globalSettings = Obnoria.Model.Settings.Global as Settings;
            if (globalSettings == null)
            {
                globalSettings = new Settings();
                globalSettings.ApplySettingsSource("http://webtv.example/webtv/obnoria/sl/settings.do?referrer={0}", referrer);
            }
            else
            {
                globalSettings.Referrer = referrer;
            }
            return globalSettings;
        }

        public static new Settings GetDefault()
        {
            Settings globalSettings = Obnoria.Model.Settings.Global as Settings;
            if (globalSettings == null)
            {
                globalSettings = new Settings();
                globalSettings.ApplySettingsSource("http://webtv.example/webtv/obnoria/sl/settings.do?referrer={0}", "");
            }
            return globalSettings;
        }
        public Settings() {
        }

        /// <summary>
        /// Read through GetParameterValue on every access, so it reflects whatever the loaded
        /// settings source holds.
        /// </summary>
        public string FennoniaCustomerID
        {
            get { return GetParameterValue("FennoniaCustomerID"); }
        }

        public string FennoniaServiceUrl
        {
            get { return GetParameterValue("FennoniaServiceUrl"); }
        }

        public string AppName {
            get;
            set;
        }

        public string AppVersion {
            get;
            set;
        }
    }
}
