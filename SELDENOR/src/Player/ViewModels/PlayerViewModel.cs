/*
 * A view model with no members of its own; it derives from ObservableObject and its constructor
 * does nothing.
 */
using Microsoft.SilverlightMediaFramework.Player;
using Microsoft.SilverlightMediaFramework;
using System.Windows.Browser;
using Obnoria.Data.oldAndBad;
using Obnoria.Utilities.App;


namespace SELDENOR.Player.ViewModels
{
    public class PlayerViewModel : ObservableObject
    {

        public PlayerViewModel()
        {
        }
    }


}
