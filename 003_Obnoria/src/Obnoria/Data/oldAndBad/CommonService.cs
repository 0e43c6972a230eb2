using System.Resources;

namespace Obnoria.Data.oldAndBad
{
}
