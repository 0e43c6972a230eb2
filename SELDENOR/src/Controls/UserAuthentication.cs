/*
 * Binds the shared login control to this app's access service; the parameterless form also takes
 * the SELDENOR default settings, while the other form is given both.
 */
using Obnoria.Controls;
using Obnoria.Model;
using Obnoria.Services.Access;
using Settings = SELDENOR.Player.Model.Settings;
using SELDENOR.Services.Access;

namespace SELDENOR.Controls
{
    public class UserAuthentication : Obnoria.Controls.UserAuthentication
    {
        public UserAuthentication()
            : base(Settings.GetDefault(), new SELDENOR.Services.Access.AccessService())
        { }

        public UserAuthentication(Obnoria.Model.Settings settings, IAccessService accessService)
            : base(settings, accessService)
        { }
    }
}
