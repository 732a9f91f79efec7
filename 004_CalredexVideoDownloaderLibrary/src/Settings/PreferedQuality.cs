/*
 * Resolution choices, each mapped to a width-by-height string in PreferedFormatHelper.
 */
namespace Calredex.VideoDownloader.Library.Settings;

public enum PreferedQuality
{
    _8K,
    _4K,
    _2K,
    _1080p,
    _720p,
    _520p,
    _480p,
    _360p
}
