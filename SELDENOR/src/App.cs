using System.Windows;
using Obnoria.Utilities.App;
using SELDENOR.Controls;

namespace SELDENOR
{
    /// <summary>
    /// The program's start: the player with its channel menu, set going by StandaloneInitializer
    /// from the init params.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            this.Startup += (sender, e) => this.RootVisual = new StandaloneInitializer().Apply(new CompletePlayer { EnableChannelMenu = true }, e);
        }
    }
}
