/*
 * A fixed-size dialog, centred on its parent and kept off the taskbar, with a label, a progress
 * bar and a cancel button. Callers set the public controls themselves. Cancel only raises OnCancel
 * with the form as sender, and closing is left to subscribers.
 */
namespace Calredex.UI;

/// <summary>
/// The dialog shown while a job runs; the cancel button raises OnCancel.
/// </summary>
public class ProgressForm : Form
{
    public delegate void OnCancelDelegate(object sender);

    public event OnCancelDelegate? OnCancel;

    public Label ProgressLabel = new() { Location = new Point(12, 12), Size = new Size(360, 20) };
    public ProgressBar ProgressBar = new() { Location = new Point(12, 40), Size = new Size(360, 23) };
    public Button CancelBtn = new() { Text = "Cancel", Location = new Point(297, 72), Size = new Size(75, 25) };

    public ProgressForm()
    {
        Text = "Please wait";
        ClientSize = new Size(384, 108);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        Controls.AddRange([ProgressLabel, ProgressBar, CancelBtn]);
        // With no subscriber, the click does nothing.
        CancelBtn.Click += (_, _) => OnCancel?.Invoke(this);
    }
}
