/*
 * Shares a progress dialog, licence data and an update-check thread with an owner window.
 * ShowProgressForm swaps in a fresh dialog, records which action it serves and disables the owner.
 * HandleNewVersion and the update-error handler close that dialog and re-enable the owner.
 * ReportDeviceId reads the LicenceData that DoLoadLicence replaces, and starts a report thread
 * only for a valid licence. Log entries go to the single LogForm instance.
 */
using Calredex.Common.Helpers;
using Calredex.Common.Licence;
using Calredex.Common.Models;
using Calredex.Common.Threads;
using Calredex.LicenceValidator;
using Calredex.UI;

namespace Calredex.Forms;

public enum ProgressFormAction
{
    /// <summary>
    /// None (-1) stands for no pending action; the real actions count up from 0.
    /// </summary>
    None = -1,
    ExportItems = 0,
    ImportItems = 1,
    BatchVideoInfo = 2,
    PlaylistInfo = 3,
    VideoInfo = 4,
    YtdlpUpdateCheck = 5,
    UpdateCheck = 6,
    ProcessDragDrop = 7,
    AddFolder = 8,
    AddFolderTree = 9,
    AddingFiles = 10
}

public class CalredexMainForm : Form
{
    public ProgressForm ProgressForm = new();
    public ProgressFormAction ProgressFormAction;
    public readonly UpdateCheckThread UpdateCheckThread;
    public LicenceData LicenceData = new();
    private readonly Form _owner;

    public CalredexMainForm(UpdateCheckThread updateCheckThread, Form owner)
    {
        UpdateCheckThread = updateCheckThread;

        // DoInitThreads subscribes through UpdateCheckThread, so it must run after that field is
        // assigned.
        DoInitThreads();

        _owner = owner;
    }

    private void DoInitThreads()
    {
        UpdateCheckThread.OnError += UpdateCheckThread_OnError;
    }

    public void DoLoadLicence(string appNo, string appName)
    {
        var licenceManager = new LicenceManager();
        LicenceData = licenceManager.GetLicenceData(appNo, DirectoryHelper.AppDataFolder(appName));
    }

    public void ReportDeviceId(string userName, string productSlug)
    {
        if (LicenceData.LicenceResult != LicenceResult.Valid)
        {
            return;
        }

        new ProductDeviceIdReportThread().Start(userName, productSlug);
    }

    public void AddInfoLog(string message)
    {
        LogForm.GetForm.AddLogItem(DateTime.Now, "info", message);
    }

    public void AddErrorLog(string message)
    {
        LogForm.GetForm.AddLogItem(DateTime.Now, "error", message);
    }

    public bool HandleNewVersion(ProductLatestVersionInfo args)
    {
        ProgressForm.Close();

        // Any string difference counts as a new version, not only a higher one; "1.2" against
        // "1.2.0" would open the update window.
        if (VersionHelper.GetExeVersion() != args.VersionStr)
        {
            new UpdateForm
                {
                    NewVersionInfo = args
                }
                .Show(_owner);
            // Undoes the owner disable made in ShowProgressForm.
            _owner.Enabled = true;
            _owner.BringToFront();
            return true;
        }

        return false;
    }

    public void ShowProgressForm(string title, ProgressBarStyle progressBarStyle, bool enableCancel,
        ProgressFormAction progressFormAction, ProgressForm.OnCancelDelegate onCancelDelegate)
    {
        ProgressFormAction = progressFormAction;
        // Each call builds a new dialog, and this method does not close the previous one.
        ProgressForm = new ProgressForm();
        ProgressForm.ProgressLabel.Text = title;
        ProgressForm.ProgressBar.Value = 0;
        ProgressForm.ProgressBar.Style = progressBarStyle;
        ProgressForm.CancelBtn.Enabled = enableCancel;
        ProgressForm.OnCancel += onCancelDelegate;
        // The owner stays disabled until HandleNewVersion finds a different version or the error
        // handler runs.
        _owner.Enabled = false;
        ProgressForm.Show(_owner);
        ProgressForm.BringToFront();
    }

    public void ShowLogForm()
    {
        LogForm.GetForm.Show();
    }

    /// <summary>
    /// Acts only when called off the UI thread; a call on the owner's thread does nothing, so the
    /// owner stays disabled.
    /// </summary>
    private void UpdateCheckThread_OnError(object sender, string args)
    {
        if (_owner.InvokeRequired)
        {
            _owner.Invoke(() =>
            {
                AddErrorLog($"Update check failed: {args}");
                // This pause runs on the owner's UI thread inside Invoke, so the window blocks for
                // 250 ms before it is re-enabled.
                Thread.Sleep(250);
                _owner.Enabled = true;
                ProgressForm.Close();
                _owner.BringToFront();
                LogForm.GetForm.Show();
            });
        }
    }
}
