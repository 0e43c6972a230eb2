/*
 * Marker attribute with no members and no constructor arguments, so only its presence on a target
 * can be checked.
 */
using System;
using Microsoft.SilverlightMediaFramework.Data;
using Microsoft.SilverlightMediaFramework;
using System.Windows;
using Microsoft.SilverlightMediaFramework.Logging;
using static Obnoria.Model.Settings;


namespace Obnoria.Data.oldAndBad
{
    public class ProductEndpointAttribute : Attribute
    {
        public ProductEndpointAttribute()
        {
        }
    }
}
