using Microsoft.SilverlightMediaFramework.Utilities.Helpers;
using Obnoria.Data;
using System.Windows;
using Obnoria.Data.oldAndBad;
using Obnoria.Model;

namespace Obnoria.Services.Access
{
}
