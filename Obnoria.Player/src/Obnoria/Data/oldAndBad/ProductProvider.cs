/*
 * Plain data holders for purchasable products. ProductProvider carries prices, an initial period,
 * names, a type, a discount, an enabled flag and validity and lock-in dates.
 * ProductGroupContentItem is one ordered, visibility-flagged piece of content within a product
 * group, with a flag saying whether it can be bought.
 */
using System;

namespace Obnoria.Data.oldAndBad
{
    public class ProductProvider
    {
        #region properties
        public long Id { get; set; }
        public double Price { get; set; }
        public double InitPrice { get; set; }
        public long InitPeriod { get; set; }
        public double TotalPrice { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public ProductProviderType Type { get; set; }
        public TimeSpan TimeAddedToEnddate { get; set; }
        public double Discount { get; set; }
        public bool Enabled { get; set; }
        public DateTime ValidTo { get; set; }
        public DateTime LockinEnds { get; set; }
        #endregion
    }

    public class ProductGroupContentItem
    {
        #region properties
        /// <summary>
        /// Ordering key for the content items within a group.
        /// </summary>
        public int SortIndex { get; set; }
        public string Content { get; set; }
        public bool Visible { get; set; }
        public bool ValidForPurchase { get; set; }
        #endregion
    }
}
