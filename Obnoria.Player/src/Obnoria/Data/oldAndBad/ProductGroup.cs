/*
 * Plain data class describing a purchasable group of products, with display, pricing, upgrade and
 * content fields. Logic sits only in the two derived flags, which combine Visible and
 * ValidForPurchase.
 */
using System.Collections.ObjectModel;
using Obnoria.Model;

namespace Obnoria.Data.oldAndBad
{
    public class ProductGroup
    {
        public int Id { get; set; }
        public int UpgradeFrom { get; set; }
        public string UpgradeFromName { get; set; }
        public string Name { get; set; }
        public string ProgramName { get; set; }
        public string Description { get; set; }
        public string Currency { get; set; }
        public double MinPrice { get; set; }
        public ObservableCollection<Product> Products { get; set; }
        public bool Visible { get; set; }
        public bool UserAlreadyHas { get; set; }
        public int SortIndex { get; set; }
        public bool ValidForPurchase { get; set; }
        /// <summary>
        /// True only when the group is both visible and valid for purchase.
        /// </summary>
        public bool PurchaseAllowed { get { return Visible && ValidForPurchase; } }
        /// <summary>
        /// True for a hidden group that is still valid for purchase; false whenever
        /// ValidForPurchase is false.
        /// </summary>
        public bool NotValidForUpgrade { get { return !Visible && ValidForPurchase; } }
        public bool Campaign { get; set; }
        public ObservableCollection<ProductGroupContentItem> Content { get; set; }
        public string ImageUrl { get; set; }
    }
    
}
