using System.Xml.XPath;
using Microsoft.SilverlightMediaFramework.Core;
using Obnoria.Resources;

namespace Obnoria.Model
{
}
