/*
 * Preferred output choices that PreferedFormatHelper maps to a stream display name.
 */
namespace Calredex.VideoDownloader.Library.Settings;

public enum PreferedFormat
{
    BestMp4,
    BestWebm,
    Best,
    Mp4,
    Webm
}
