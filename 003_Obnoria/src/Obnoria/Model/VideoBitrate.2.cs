namespace Obnoria.Model
{
}
