/*
 * Service contract driving the access view. Initialize binds the view, and login, purchase and
 * receipt flows start from a playback or an order id.
 */
using Obnoria.Model;

namespace Obnoria.Services.Access
{
    public interface IAccessService
    {
        IAccessView AccessView { get; }
        AccessData Data { get; }

        void Initialize(IAccessView accessView);
        void InitLogin(PlaybackDetails playback);
        void InitPurchase(PlaybackDetails playback, int productGroupId, int productId);
        void ShowReceipt(string orderId);
        void RetrieveCurrentUser();
        void Reset();
    }
}
