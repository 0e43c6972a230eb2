/*
 * Holds the details of a completed order: its id, its value with currency, a product provider id
 * and extra string properties.
 */
using System.Collections.Generic;

namespace Obnoria.Data.oldAndBad
{
    public class CompletedOrderDetails
    {
        public int OrderId { get; set; }

        public double OrderValue { get; set; }

        public string Currency { get; set; }

        public int ProductProviderId { get; set; }

        public Dictionary<string, string> Properties { get; set; }
    }
}
