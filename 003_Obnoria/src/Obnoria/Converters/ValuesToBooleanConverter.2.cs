using System.Windows;
using System.Windows.Controls;
using Obnoria.Controls;
using Microsoft.SilverlightMediaFramework.Core;

namespace Obnoria.Converters
{
}
