/*
 * A plain data record for one purchasable subscription offer, made only of settable properties
 * with no logic. Whoever builds it fills in prices, period, validity, payment type and payment
 * providers, and screens read them for display.
 */
namespace Obnoria.Data.oldAndBad
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// Nothing here ties Price to TotalPrice or PeriodLength to MinimumPeriods; callers must keep
    /// them consistent. Read together, the property comments mean a 30-day period with
    /// MinimumPeriods 3 commits the buyer to 90 days. If they are not set, ProductProviders stays
    /// null and ValidTo stays DateTime.MinValue.
    /// </summary>
    public class Product
    {
        /// <summary>
        /// A unique Identifier for the product, relative to the owning distributor.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The actual price to be paid, which may differ from from the TotalPrice due to offer discounts.
        /// </summary>
        public double Price { get; set; }

        /// <summary>
        /// The total price, displayed when the price is discounted to show the user the total cost with discounts are applied.
        /// </summary>
        public double TotalPrice { get; set; }

        /// <summary>
        /// A general description of the product.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// A description of the payment period, i.e. "Monthly", displayed on the product info screen.
        /// </summary>
        public string PaymentDescription { get; set; }

        /// <summary>
        /// The name of the product, for display purpose.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Flag indicating whether the product should be displayed or not.
        /// </summary>
        public bool Visible { get; set; }


        /// <summary>
        /// Specifies the mimimum number of consequtive periods (i.e. months) required, when purchasing the product.
        /// Set to 0 or 1 for no minimum contract term.
        /// </summary>
        public int MinimumPeriods { get; set; }


        // Product time period:
        /// <summary>
        /// The length name of the product's period length, for display purpose.
        /// </summary>
        public string PeriodName { get; set; }

        /// <summary>
        /// The number of days constituting a period of the product, i.e. '30' if the product is a month product.
        /// </summary>
        public long PeriodLength { get; set; }


        /// <summary>
        /// Specifies the PackageType, indicating what type of product this is.
        /// </summary>
        public string Package { get; set; }

        /// <summary>
        /// A date limiting the no further purchases of this product.
        /// </summary>
        public DateTime ValidTo { get; set; }

        /// <summary>
        /// Flag defining how the product is payed for (i.e Paid or Free).
        /// </summary>
        public PaymentType PaymentType { get; set; }

        /// <summary>
        /// A collection of <see cref="ProductProvider"/> objects specifying where payments will be made and 
        /// what format should be used.
        /// </summary>
        public ObservableCollection<ProductProvider> ProductProviders { get; set; }

    }
}
