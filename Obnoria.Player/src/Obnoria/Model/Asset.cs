/*
 * Data models for media assets. Asset adds channel, live state, category, image, free-access
 * details and a free-form property map to AssetBase. AssetSuggestion adds nothing. AssetMetadata
 * bundles an Item with suggestions and category properties. The two ScriptableType classes can be
 * reached from browser script.
 */
using System.Windows.Browser;
using System.Collections.Generic;

namespace Obnoria.Model
{    
    [ScriptableType]
    public class Asset : AssetBase
    {
        public int ChannelId { get; set; }

        public bool Live { get; set; }
        
        public string ImageUrl { get; set; }

        public string Subtitle { get; set; }

        public string CategoryName { get; set; }

        public int MainCategoryId { get; set; }

        public string MainCategoryName { get; set; }

        public string AssetTypeName { get; set; }

        public bool IsFree { get; set; }

        public Dictionary<string, string> Properties { get; set; }
    }

    [ScriptableType]
    public class AssetSuggestion : AssetBase
    {
    }

    public class AssetMetadata  : AssetBase
    {
        public Item Item { get; set; }
        public List<AssetSuggestion> Suggestions { get; set; }
        public Dictionary<string,string> CategoryProperties { get; set; }
    }
}
