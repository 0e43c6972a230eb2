namespace Obnoria.Data.oldAndBad
{
}
