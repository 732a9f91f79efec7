/*
 * Checks plain helpers: parsing yt-dlp and ffmpeg progress lines into a percentage, a speed and
 * display text, and building file names that are valid and not yet taken.
 */
using Calredex.Common.Helpers;
using Xunit;

namespace Calredex.Tests;

public class HelperTests
{
    [Fact]
    public void ProgressParser_reads_ytdlp_progress_lines()
    {
        // 45.3% gives 45, and 1.50MiB/s becomes bytes per second: 1.5 × 1024 × 1024 = 1572864.
        var progress = ProgressParser.ParseYtDlpProgress("[download]  45.3% of 10.00MiB at 1.50MiB/s ETA 00:05");
        Assert.Equal(45, progress.Percentage);
        Assert.Equal(1.5 * 1024 * 1024, progress.Speed);
        Assert.Equal("45.3% of 10.00MiB at 1.50MiB/s ETA 00:05", progress.ProgressInfo);
        Assert.False(progress.ForceUpdate);

        Assert.Contains("Unknown", ProgressParser.ParseYtDlpProgress("[download]   0.0% of 10.00MiB at Unknown B/s ETA Unknown").ProgressInfo);
        // A 100% line sets ForceUpdate so the final state is shown. A line without progress gives
        // empty ProgressInfo.
        Assert.True(ProgressParser.ParseYtDlpProgress("[download] 100% of 10.00MiB in 00:00:02 at 4.00MiB/s").ForceUpdate);
        Assert.Equal(string.Empty, ProgressParser.ParseYtDlpProgress("[download] Destination: a.mp4").ProgressInfo);
    }

    [Fact]
    public void ProgressParser_reads_ffmpeg_progress_against_the_duration()
    {
        const string line = "frame=  100 fps= 50 q=28.0 size=     256kB time=00:00:04.00 bitrate= 524.3kbits/s speed=2.0x";
        // time=00:00:04 against an 8 second duration gives 4 / 8 = 50%, and speed=2.0x gives 2.0.
        // A duration of 0 leaves the percentage Unknown.
        var progress = ProgressParser.ParseFFmpegOutput(line, 8);
        Assert.Equal(50, progress.Percentage);
        Assert.Equal(2.0, progress.Speed);
        Assert.DoesNotContain("Unknown", progress.ProgressInfo);

        Assert.Contains("Unknown", ProgressParser.ParseFFmpegOutput(line, 0).ProgressInfo);
        Assert.Equal(string.Empty, ProgressParser.ParseFFmpegOutput("Input #0, mov,mp4", 8).ProgressInfo);
    }

    [Fact]
    public void File_names_are_made_valid_and_free()
    {
        // Each of "/", ":" and "?" becomes "_", and the trailing ". " is dropped.
        Assert.Equal("a_b_c_", StringHelper.SanitizeForFileName("a/b:c?. "));
        string folderPath = Directory.CreateTempSubdirectory().FullName;
        string filePath = Path.Combine(folderPath, "v.mp4");
        File.WriteAllText(filePath, "");
        // Because v.mp4 and v (1).mp4 already exist, the next free index is 2.
        File.WriteAllText(Path.Combine(folderPath, "v (1).mp4"), "");
        Assert.Equal(Path.Combine(folderPath, "v (2).mp4"), OutputFilePathHelper.AddIndexToFileName(filePath));
    }
}
