using System;
using Microsoft.SilverlightMediaFramework.Data;
using Obnoria.Common.Data;
using Obnoria.Common.Extensions;
using Microsoft.SilverlightMediaFramework;
using System.Windows;
using Microsoft.SilverlightMediaFramework.Logging;
using Obnoria.Common.Utility.Helpers.Converters;
using Obnoria.Model.Settings;


namespace Obnoria.Data.oldAndBad
{
    public class ProductEndpointAttribute : Attribute
    {
        public ProductEndpointAttribute()
        {
        }
    }
}
