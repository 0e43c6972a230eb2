// Stand-in for the Silverlight Media Framework's settings (Microsoft.SilverlightMediaFramework.Data.Settings):
// named parameters and data sources, and a client that reads them from a plain settings XML:
//   <Parameter Name="..." Value="..."/>
//   <DataSource Name="..." Url="..." Interval="00:00:30"/>   (no Interval: read once)
// at any depth. A relative Url is taken from the settings file's own address.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SilverlightMediaFramework.Data.Settings
{
    public class Parameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>Parameters and data sources by name; a later entry of a name wins.</summary>
    public class SettingsBase
    {
        public SettingsBase()
        {
            Parameters = new List<Parameter>();
            DataSources = new List<Source>();
        }

        public List<Parameter> Parameters { get; private set; }
        public List<Source> DataSources { get; private set; }

        public string GetParameterValue(string name)
        {
            var parameter = Parameters.LastOrDefault(p => p.Name == name);
            return parameter == null ? null : parameter.Value;
        }

        public int? GetParameterInt32(string name)
        {
            int value;
            return int.TryParse(GetParameterValue(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : (int?)null;
        }

        public double? GetParameterDouble(string name)
        {
            double value;
            return double.TryParse(GetParameterValue(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
        }

        public Source GetDataSource(string name)
        {
            return DataSources.LastOrDefault(s => s.Name == name);
        }

        /// <summary>Takes the other settings' parameters and data sources, replacing those of the same name.</summary>
        public void Merge(SettingsBase settings)
        {
            foreach (var parameter in settings.Parameters)
            {
                Parameters.RemoveAll(p => p.Name == parameter.Name);
                Parameters.Add(parameter);
            }
            foreach (var source in settings.DataSources)
            {
                DataSources.RemoveAll(s => s.Name == source.Name);
                DataSources.Add(source);
            }
        }
    }

    /// <summary>Reads settings from the source's URL.</summary>
    public class SettingsClient
    {
        readonly Source source;

        public SettingsClient(Source source)
        {
            this.source = source;
        }

        public event EventHandler<SimpleEventArgs<SettingsBase>> RequestCompleted;
        public event EventHandler<SimpleEventArgs<Exception>> RequestFailed;

        public void Fetch()
        {
            var request = new Request(source);
            request.RequestCompleted += (s, e) =>
            {
                SettingsBase settings;
                try
                {
                    settings = Parse(XDocument.Parse(e.Result));
                }
                catch (Exception error)
                {
                    Failed(error);
                    return;
                }
                var handler = RequestCompleted;
                if (handler != null) handler(this, new SimpleEventArgs<SettingsBase>(settings));
            };
            request.RequestFailed += (s, e) => Failed(e.Result);
            request.Start();
        }

        void Failed(Exception error)
        {
            var handler = RequestFailed;
            if (handler != null) handler(this, new SimpleEventArgs<Exception>(error));
        }

        SettingsBase Parse(XDocument document)
        {
            var settings = new SettingsBase();
            foreach (var element in document.Descendants("Parameter"))
                settings.Parameters.Add(new Parameter { Name = (string)element.Attribute("Name"), Value = (string)element.Attribute("Value") });
            foreach (var element in document.Descendants("DataSource"))
            {
                var url = new Uri((string)element.Attribute("Url"), UriKind.RelativeOrAbsolute);
                var interval = (string)element.Attribute("Interval");
                settings.DataSources.Add(new Source
                {
                    Name = (string)element.Attribute("Name"),
                    Url = url.IsAbsoluteUri ? url : new Uri(source.Url, url),
                    Interval = interval == null ? TimeSpan.Zero : TimeSpan.Parse(interval, CultureInfo.InvariantCulture)
                });
            }
            return settings;
        }
    }
}
