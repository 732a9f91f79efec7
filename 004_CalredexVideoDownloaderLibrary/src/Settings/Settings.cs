/*
 * User preferences and main-window placement, stored as JSON by SettingsManager. Property
 * initializers act as defaults when a value is absent from the stored file, because
 * Newtonsoft.Json sets only the properties present in the file.
 */
using System.Drawing;

namespace Calredex.VideoDownloader.Library.Settings;

public class Settings
{
    public string OutputFolder { get; set; } = string.Empty;
    public bool CreateSubfolders { get; set; } = true;
    public int DownloadThreadCount { get; set; } = 2;
    public bool CheckUpdateOnStart { get; set; } = true;
    public bool SendStats { get; set; } = true;
    /// <summary>
    /// An index, not a name.
    /// </summary>
    public int Browser { get; set; }
    public int SubtitleLanguageCode { get; set; }
    public bool EmbedCoverArt { get; set; } = true;
    public bool DeleteParenthesesContent { get; set; } = true;
    public bool SponsorBlock { get; set; } = true;
    public string Proxy { get; set; } = string.Empty;

    public PreferedQuality PreferedQuality { get; set; } = PreferedQuality._1080p;
    /// <summary>
    /// With no initializer this defaults to BestMp4, the enum's first value.
    /// </summary>
    public PreferedFormat PreferedFormat { get; set; }
    public bool SmartDownloadMode { get; set; } = true;

    public Point FormLocation { get; set; }
    public bool FormMinimized { get; set; }
    public bool FormMaximized { get; set; }
    /// <summary>
    /// The same 1110x615 size SettingsManager uses when it resets window placement.
    /// </summary>
    public Size FormSize { get; set; } = new Size(1110, 615);
    /// <summary>
    /// Compared at load time; a different screen name resets location, size and window state.
    /// </summary>
    public string ScreenName { get; set; } = string.Empty;
}
