/*
 * View contract for the login, purchase and receipt screens, linked to its service and view model.
 * The product group and product ids are nullable, so a preselection is optional.
 */
using System.Collections.Generic;
using Obnoria.Data;
using Obnoria.Data.oldAndBad;
using Obnoria.Model;

namespace Obnoria.Services.Access
{
    public interface IAccessView
    {
        IAccessService AccessService { get; set; }
        IAccessViewModel AccessViewModel { get; set; }

        void ShowLogin(PlaybackDetails playback);
        void ShowPurchase(PlaybackDetails playback, List<ProductGroup> productGroups, Asset program, int? productGroupId, int? productId);
        void ShowReceipt(string orderId, CompletedOrderDetails orderResult, Asset program, List<ProductGroup> productGroups, int? productGroupId, int? productId);
    }
}
