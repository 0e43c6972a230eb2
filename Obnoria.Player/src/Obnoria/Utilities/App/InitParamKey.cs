/*
 * Startup parameter keys, ranging from asset and item ids to the video and licensing URLs.
 */
namespace Obnoria.Utilities.App
{
    public enum InitParamKey
    {
        assetId,
        itemId,
        autoPlay,
        startPosition,
        maximumBandwidth,
        videoUrl,
        licensingUrl
    }       
}
