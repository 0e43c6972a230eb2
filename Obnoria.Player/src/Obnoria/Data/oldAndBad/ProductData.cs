/*
 * Holds the data for a product offer: a setup with a program's flags, groups, content items,
 * campaign and upgrade source, plus a campaign record with its ids, texts, period and price.
 * Duplicate builds a new setup that copies the scalar values and shares the collections, campaign
 * and upgrade group by reference with its source.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Obnoria.Data;
using Obnoria.Model;
using Obnoria.Model.Helpers;
using Microsoft.SilverlightMediaFramework;

namespace Obnoria.Data.oldAndBad
{
    public class ProductSetup
    {
        public string ProgramName { get; set; }
        public string Remarks { get; set; }
        public bool IsFree { get; set; }
        public bool IsVoucher { get; set; }

        public ObservableCollection<ProductGroup> ProductGroups { get; set; }
        public ObservableCollection<ProductGroupContentItem> ProductGroupContentItems { get; set; }

        public ProductCampaign Campaign { get; set; }
        public ProductGroup UpgradeFrom { get; set; }
        /// <summary>
        /// Kept apart from UpgradeFrom, and nothing here fills it from that group.
        /// </summary>
        public string UpgradeFromName { get; set; }

        /// <summary>
        /// The copy is shallow: adding to either setup's ProductGroups or ProductGroupContentItems
        /// changes both. UpgradeFromName is not carried over, so it stays null on the result.
        /// </summary>
        public ProductSetup Duplicate()
        {
            return
                new ProductSetup
                    {
                        IsFree = this.IsFree,
                        IsVoucher = this.IsVoucher,
                        Campaign = this.Campaign,
                        ProductGroupContentItems = this.ProductGroupContentItems,
                        ProductGroups = this.ProductGroups,
                        ProgramName = this.ProgramName,
                        Remarks = this.Remarks,
                        UpgradeFrom = this.UpgradeFrom
                    };
        }
    }

    public class ProductCampaign
    {
        public int ProductGroupId { get; set; }
        public int ProductId { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Period { get; set; }
        public double Price { get; set; }
    }
}
