/*
 * What an asset, an asset suggestion and asset metadata share: the programme id, title, text,
 * transmission time and category id.
 */
using System;

namespace Obnoria.Model
{
    public class AssetBase
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        public DateTime TxTime { get; set; }

        public int CategoryId { get; set; }
    }
}
