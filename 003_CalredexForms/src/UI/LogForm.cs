/*
 * A single log window shared by the whole program. GetForm creates it on first use and then always
 * returns the same instance. AddLogItem switches to the UI thread once the window handle exists. A
 * user's close only hides the window, so the instance and its rows stay alive.
 */
namespace Calredex.UI;

/// <summary>
/// The one log window of the program. Rows can be added from any thread; closing the window only
/// hides it.
/// </summary>
public class LogForm : Form
{
    private static LogForm? _form;

    public static LogForm GetForm => _form ??= new LogForm();

    public ListView LogListView = new() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

    private LogForm()
    {
        Text = "Log";
        ClientSize = new Size(700, 350);
        LogListView.Columns.Add("Time", 140);
        LogListView.Columns.Add("Type", 60);
        LogListView.Columns.Add("Message", 480);
        Controls.Add(LogListView);
    }

    public void AddLogItem(DateTime time, string type, string message)
    {
        // Before the handle exists there is no UI thread to invoke on, so the row is added
        // directly.
        if (IsHandleCreated && InvokeRequired)
        {
            Invoke(new Action(() => AddLogItem(time, type, message)));
            return;
        }

        lock (LogListView)
        {
            LogListView.Items.Add(new ListViewItem([time.ToString("yyyy-MM-dd HH:mm:ss"), type, message]));
        }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Only the user's own closes are turned into hiding. Closes from Application.Exit or
        // Windows shutdown go through normally.
        if (e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
            Hide();
            return;
        }

        base.OnFormClosing(e);
    }
}
