/*
 * Handler for a registration result, carried in RegisterUserEventArgs.
 */
namespace Obnoria.Data.oldAndBad
{
    public delegate void RegisterUserEvent(object sender, RegisterUserEventArgs args);
}
