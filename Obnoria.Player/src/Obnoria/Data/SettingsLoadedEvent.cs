/*
 * Handler receiving the settings object once settings have loaded.
 */
using Microsoft.SilverlightMediaFramework.Data.Settings;

namespace Obnoria.Data
{
    public delegate void SettingsLoadedEvent(object sender, SettingsBase result);
}
