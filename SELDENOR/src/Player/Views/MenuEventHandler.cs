/*
 * Declares the callback shape for menu events that carry MenuEventArgs.
 */
namespace SELDENOR.Player.Views {
    public delegate void MenuEventHandler(object sender,MenuEventArgs e );
}
