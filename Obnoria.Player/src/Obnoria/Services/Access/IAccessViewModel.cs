/*
 * View-model contract for access screens. Initialize takes the login, product, registration and
 * purchase services plus a flag enabling payment, then InitLogin, InitPurchase and ShowReceipt
 * open each flow. The boolean properties track visibility and completed login and payment.
 */
using Obnoria.Data;
using Obnoria.Data.oldAndBad;
using Obnoria.Model;

namespace Obnoria.Services.Access
{
    public interface IAccessViewModel
    {
        User User { get; }

        bool ViewVisible { get; set; }
        bool LoginCompleted { get; set; }
        bool PaymentCompleted { get; set; }

        void Initialize(ILoginService loginService,
                        IProductService productService,
                        IRegistrationService registrationService,
                        IPurchaseService purchaseService,
                        bool enablePayment);

        void InitLogin(PlaybackDetails playback);
        void InitPurchase(PlaybackDetails playback, int productGroupId, int productId);
        void ShowReceipt(string orderId);
    }
}
