/*
 * Equality comparers that let set and grouping operations treat two product-group content items as
 * the same when their Content values are equal, and two product groups as the same when their Ids
 * are equal, plus a plain holder pairing a product with its group. Both comparers count two nulls
 * as equal and a null against a non-null as unequal.
 */
using System.Collections.Generic;

namespace Obnoria.Data.oldAndBad
{
    public class ContentItemComparator : IEqualityComparer<ProductGroupContentItem>
    {
        public bool Equals(ProductGroupContentItem item1, ProductGroupContentItem item2)
        {
            if (item1 == null && item2 == null)
            {
                return true;
            }

            if ((item1 == null && item2 != null) ||
                (item1 != null && item2 == null))
            {
                return false;
            }

            if (object.Equals(item1.Content, item2.Content))
            {
                return true;
            }

            return false;
        }

        public int GetHashCode(ProductGroupContentItem obj)
        {
            if (obj.Content == null)
            {
                // Every item without Content gets one shared hash value instead of failing on the
                // null.
                return "".GetHashCode(); //just return empty hash
            }

            return obj.Content.GetHashCode();
        }
    }

    public class ProductGroupComparator : IEqualityComparer<ProductGroup>
    {
        public bool Equals(ProductGroup item1, ProductGroup item2)
        {
            if (item1 == null && item2 == null)
            {
                return true;
            }

            if ((item1 == null && item2 != null) ||
                (item1 != null && item2 == null))
            {
                return false;
            }

            // Only the Id is compared, so two groups with equal Ids but different other fields
            // count as duplicates.
            if (item1.Id.Equals(item2.Id))
            {
                return true;
            }

            return false;
        }

        public int GetHashCode(ProductGroup obj)
        {
            return obj.Id.GetHashCode();
        }
    }

    public class ProductAndProductGroup
    {
        public ProductGroup ProductGroup { get; set; }
        public Product Product { get; set; }
    }
}
