/*
 * Ad settings: whether ads may play, an optional category override, and the page element that
 * hosts companion ads.
 */
using System.Windows.Browser;

namespace Obnoria.Model
{
    public class AdOptions
    {
        public bool IsAdsAllowed { get; set; }
        public string OverrideAdCategory { get; set; }
        public HtmlElement CompanionAdElement { get; set; }
    }
}
