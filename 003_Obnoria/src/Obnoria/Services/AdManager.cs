using System.Timers;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Data;
using Microsoft.SilverlightMediaFramework.Data.Analytics;
using Microsoft.SilverlightMediaFramework.Data.Analytics.Logging;
using Microsoft.SilverlightMediaFramework.Data.Playlists.MediaElement;
using Microsoft.SilverlightMediaFramework.Data.Playlists.MediaElement.Logging;
using Microsoft.SilverlightMediaFramework.Data.Playlists.MediaElement.Playlists;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Microsoft.SilverlightMediaFramework.Utilities;
using Obnoria.Controls.Toolbox;
using Microsoft.SilverlightMediaFramework.Utilities.Extensions;
using Microsoft.SilverlightMediaFramework.Utilities.Linq;
using System.Windows;
using Microsoft.SilverlightMediaFramework.Data.Ads;
using Microsoft.SilverlightMediaFramework.Data.Advertising.Vast;
using Obnoria.Model;
using Obnoria.Model.Helpers;
using Obnoria.Model.Logging;
using Obnoria.Converters;
using Microsoft.SilverlightMediaFramework;

namespace Obnoria.Services
{
}
