/*
 * A dialog that presents a newer release. Assigning NewVersionInfo copies its title, its version
 * with release date, and its change log into the controls. The Download button opens the stored
 * DownloadLink through the shell.
 */
using System.Diagnostics;
using Calredex.Common.Models;

namespace Calredex.UI;

/// <summary>
/// Shows a new version's title, version, date and change log, and opens its download link.
/// </summary>
public class UpdateForm : Form
{
    /// <summary>
    /// Starts as an empty info object, so the labels stay blank until NewVersionInfo is set.
    /// </summary>
    private ProductLatestVersionInfo _newVersionInfo = new();

    public Label TitleLabel = new() { Location = new Point(12, 12), Size = new Size(420, 20) };
    public Label VersionLabel = new() { Location = new Point(12, 36), Size = new Size(420, 20) };
    public TextBox ChangeLogTextBox = new() { Location = new Point(12, 60), Size = new Size(420, 160), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
    public Button DownloadBtn = new() { Text = "Download", Location = new Point(357, 228), Size = new Size(75, 25) };

    public ProductLatestVersionInfo NewVersionInfo
    {
        get => _newVersionInfo;
        set
        {
            _newVersionInfo = value;
            TitleLabel.Text = value.Title;
            // The custom yyyy-MM-dd format gives the same year-month-day layout in every culture.
            VersionLabel.Text = $"Version {value.VersionStr} of {value.ReleaseDateTime:yyyy-MM-dd}";
            ChangeLogTextBox.Text = value.ChangeLog;
        }
    }

    public UpdateForm()
    {
        Text = "New version";
        ClientSize = new Size(444, 264);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        Controls.AddRange([TitleLabel, VersionLabel, ChangeLogTextBox, DownloadBtn]);
        // On .NET Core, a link can only be opened through Process.Start with UseShellExecute set
        // to true.
        DownloadBtn.Click += (_, _) => Process.Start(new ProcessStartInfo(NewVersionInfo.DownloadLink) { UseShellExecute = true });
    }
}
