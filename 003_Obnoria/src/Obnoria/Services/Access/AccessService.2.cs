using Obnoria.Data;
using Obnoria.Model;
using Obnoria.Data.oldAndBad;

namespace Obnoria.Services.Access
{
}
