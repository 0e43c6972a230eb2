/*
 * Service contract driving the access view. Initialize binds the view, and login, purchase and
 * receipt flows start from a playback or an order id.
 */
using Obnoria.Data.oldAndBad;
using Obnoria.Model;
using System;

namespace Obnoria.Services.Access
{
    /// <summary>
    /// Responsible for access control and checkout
    /// </summary>
    public interface IAccessService
    {
        void Initialize(IAccessView accessView);

        /// <summary>
        /// Init the login, will display the login view and fill the acccessData when complete
        /// </summary>
        /// <param name="playback"></param>
        void InitLogin(PlaybackDetails playback);
        /// <summary>
        /// Init the checkout, will display the checkout view and fill the accessData when complete
        /// </summary>
        /// <param name="playback"></param>
        /// <param name="productGroupId"></param>
        /// <param name="productId"></param>
        void InitPurchase(PlaybackDetails playback, Int32 productGroupId, Int32 productId);

        /// <summary>
        /// Load a completed Order
        /// </summary>
        /// <param name="orderId"></param>
        void ShowReceipt(string orderId);

        /// <summary>
        /// Hides the checkout and access views.
        /// </summary>
        void Reset();

        void RetrieveCurrentUser();

        /// <summary>
        /// The view containing login and payment forms
        /// </summary>
        IAccessView AccessView { get; }

        /// <summary>
        /// Data describing the current status of the service
        /// </summary>
        AccessData Data { get; }
    }
}
