/*
 * Drives CalredexMainForm from xUnit through one owner form that runs on its own STA thread under
 * Application.Run, so every control is read or changed by marshalling a delegate onto that thread.
 * The lazy Owner is built on first use and shared by all tests in the class, so tests that disable
 * it set Enabled back before they end. The tests cover the progress dialog, the update dialog, the
 * log window and licence loading, and they read state back through the same OnUi helper.
 */
using System.Reflection;
using Calredex.Common.Helpers;
using Calredex.Common.Models;
using Calredex.Common.Threads;
using Calredex.Forms;
using Calredex.LicenceValidator;
using Calredex.UI;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Calredex.Tests;

/// <summary>
/// CalredexMainForm on an owner window whose thread runs the message loop, as in a program.
/// </summary>
public class FormTests
{
    /// <summary>
    /// A background STA thread creates the owner form and runs its message loop. The
    /// TaskCompletionSource completes from Load, so the form already has a handle when it is
    /// returned, and Invoke needs that handle.
    /// </summary>
    private static readonly Lazy<Form> Owner = new(() =>
    {
        var created = new TaskCompletionSource<Form>();
        // IsBackground lets the test host exit while this message loop is still running.
        var thread = new Thread(() =>
        {
            var owner = new Form { Text = "Owner" };
            owner.Load += (_, _) => created.TrySetResult(owner);
            Application.Run(owner);
        }) { IsBackground = true };
        // WinForms needs a single-threaded apartment, and the apartment state has to be set before
        // Start.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        // Blocks the first caller of Owner.Value until the form has loaded.
        return Wait.For(created);
    });

    /// <summary>
    /// Runs func synchronously on the owner's thread and returns its result. Controls may only be
    /// touched from the thread that created them, so each read or write of a control goes through
    /// here. Actions are wrapped as a Func that returns 0 so they can use this helper too.
    /// </summary>
    private static T OnUi<T>(Func<T> func) => (T)Owner.Value.Invoke(func);

    /// <summary>
    /// Building the main form on the owner's thread puts its forms and handles on that message
    /// loop.
    /// </summary>
    private static CalredexMainForm NewMainForm() =>
        OnUi(() => new CalredexMainForm(new UpdateCheckThread(NullLogger<UpdateCheckThread>.Instance), Owner.Value));

    /// <summary>
    /// Reads each row of the static log window as (type, message) from sub-items 1 and 2. Rows from
    /// earlier tests stay in the window, so callers filter them.
    /// </summary>
    private static List<(string type, string message)> LogRows() => OnUi(() => LogForm.GetForm.LogListView.Items
        .Cast<ListViewItem>().Select(i => (i.SubItems[1].Text, i.SubItems[2].Text)).ToList());

    [Fact]
    public void ShowProgressForm_shows_the_dialog_and_disables_the_owner()
    {
        var mainForm = NewMainForm();
        int cancelCount = 0;
        OnUi(() =>
        {
            // The true argument enables Cancel, and the callback counts each press.
            mainForm.ShowProgressForm("Getting info", ProgressBarStyle.Marquee, true, ProgressFormAction.VideoInfo, _ => cancelCount++);
            return 0;
        });

        Assert.True(OnUi(() => mainForm.ProgressForm.Visible));
        Assert.Equal("Getting info", OnUi(() => mainForm.ProgressForm.ProgressLabel.Text));
        Assert.Equal(ProgressBarStyle.Marquee, OnUi(() => mainForm.ProgressForm.ProgressBar.Style));
        Assert.True(OnUi(() => mainForm.ProgressForm.CancelBtn.Enabled));
        // Showing the progress dialog disables the owner, which makes the dialog act as modal.
        Assert.False(OnUi(() => Owner.Value.Enabled));
        Assert.Equal(ProgressFormAction.VideoInfo, mainForm.ProgressFormAction);
        OnUi(() =>
        {
            // PerformClick raises Click as a user press would, and it should reach the callback
            // exactly once.
            mainForm.ProgressForm.CancelBtn.PerformClick();
            return 0;
        });
        Assert.Equal(1, cancelCount);

        OnUi(() =>
        {
            // When false is passed for cancel, the button ends up disabled.
            mainForm.ShowProgressForm("Exporting", ProgressBarStyle.Blocks, false, ProgressFormAction.ExportItems, _ => cancelCount++);
            return 0;
        });
        Assert.False(OnUi(() => mainForm.ProgressForm.CancelBtn.Enabled));
        OnUi(() =>
        {
            // Closes the dialog and re-enables the shared owner by hand, so later tests start with
            // a usable owner.
            mainForm.ProgressForm.Close();
            Owner.Value.Enabled = true;
            return 0;
        });
    }

    [Fact]
    public void HandleNewVersion_opens_the_update_dialog_only_for_another_version()
    {
        var mainForm = NewMainForm();
        var newVersion = new ProductLatestVersionInfo
        {
            VersionStr = "99.0.0.0", Title = "Calredex 99", ChangeLog = "Faster", ReleaseDateTime = new DateTime(2026, 12, 1)
        };
        OnUi(() =>
        {
            // Opens the progress dialog as an update check would, so the test can see
            // HandleNewVersion hide it and give the owner back.
            mainForm.ShowProgressForm("Checking", ProgressBarStyle.Marquee, false, ProgressFormAction.UpdateCheck, _ => { });
            return 0;
        });

        // A version string that differs from the exe's own version makes the call return true and
        // show an UpdateForm owned by the owner.
        Assert.True(OnUi(() => mainForm.HandleNewVersion(newVersion)));
        // Single fails if more than one visible UpdateForm is owned.
        var updateForm = OnUi(() => Owner.Value.OwnedForms.OfType<UpdateForm>().Single(f => f.Visible));
        Assert.Same(newVersion, updateForm.NewVersionInfo);
        Assert.Equal("Calredex 99", OnUi(() => updateForm.TitleLabel.Text));
        Assert.Contains("99.0.0.0", OnUi(() => updateForm.VersionLabel.Text));
        Assert.Equal("Faster", OnUi(() => updateForm.ChangeLogTextBox.Text));
        Assert.False(OnUi(() => mainForm.ProgressForm.Visible));
        Assert.True(OnUi(() => Owner.Value.Enabled));
        OnUi(() =>
        {
            updateForm.Close();
            mainForm.ShowProgressForm("Checking", ProgressBarStyle.Marquee, false, ProgressFormAction.UpdateCheck, _ => { });
            return 0;
        });

        // With the exe's own version, the second call returns false and opens no dialog, and the
        // progress dialog still ends up hidden.
        newVersion.VersionStr = VersionHelper.GetExeVersion();
        Assert.False(OnUi(() => mainForm.HandleNewVersion(newVersion)));
        Assert.False(OnUi(() => mainForm.ProgressForm.Visible));
        Assert.DoesNotContain(OnUi(() => Owner.Value.OwnedForms), f => f is UpdateForm && f.Visible);
        // Re-enables the shared owner for the tests that follow.
        OnUi(() => Owner.Value.Enabled = true);
    }

    [Fact]
    public void A_failed_update_check_is_logged_and_gives_the_owner_back()
    {
        var mainForm = NewMainForm();
        OnUi(() =>
        {
            mainForm.ShowProgressForm("Checking", ProgressBarStyle.Marquee, false, ProgressFormAction.UpdateCheck, _ => { });
            return 0;
        });

        // Starts the update check thread against a URL on which the check is expected to fail, as
        // the assertions below require.
        mainForm.UpdateCheckThread.Start(StandIn.BaseUrl + "/nothing-here.json");

        // Polls up to 100 times at 100 ms intervals, about ten seconds, because the failure is
        // handled on another thread before the owner is re-enabled.
        for (int i = 0; i < 100 && !OnUi(() => Owner.Value.Enabled); i++)
        {
            Thread.Sleep(100);
        }

        Assert.True(OnUi(() => Owner.Value.Enabled));
        Assert.False(OnUi(() => mainForm.ProgressForm.Visible));
        // The failure is logged as an error row that begins with "Update check failed: ", and the
        // log window is shown.
        Assert.Contains(LogRows(), row => row.type == "error" && row.message.StartsWith("Update check failed: "));
        Assert.True(OnUi(() => LogForm.GetForm.Visible));
    }

    [Fact]
    public void Log_rows_are_added_from_any_thread_and_the_log_window_shows_again()
    {
        // as in a program just started, the first row comes from a worker thread
        typeof(LogForm).GetField("_form", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        // Because _form was cleared above, this main form's first log call comes from the worker
        // thread below.
        var mainForm = NewMainForm();
        // A fresh GUID marks this test's rows, so rows left by other tests can be filtered out.
        string marker = Guid.NewGuid().ToString();
        var other = new Thread(() => mainForm.AddErrorLog("error " + marker));
        other.Start();
        other.Join();
        // BeginInvoke with a ten second wait, rather than Invoke, lets the test fail with a
        // message instead of hanging if AddInfoLog blocks on the owner's thread.
        var added = Owner.Value.BeginInvoke(() => mainForm.AddInfoLog("info " + marker));
        Assert.True(added.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)), "AddInfoLog on the owner's thread did not return");

        OnUi(() =>
        {
            mainForm.ShowLogForm();
            return 0;
        });
        Assert.True(OnUi(() => LogForm.GetForm.Visible));
        var afterShow = new Thread(() => mainForm.AddInfoLog("shown " + marker));
        afterShow.Start();
        afterShow.Join();
        // Rows keep their call order, and each row's type follows the method used: error from
        // AddErrorLog and info from AddInfoLog.
        Assert.Equal(new[] { ("error", "error " + marker), ("info", "info " + marker), ("info", "shown " + marker) },
            LogRows().Where(r => r.message.EndsWith(marker)));
        OnUi(() =>
        {
            LogForm.GetForm.Close();
            return 0;
        });
        Assert.False(OnUi(() => LogForm.GetForm.Visible));
        // After Close, ShowLogForm makes the same static GetForm visible again, so the window can
        // be reopened.
        OnUi(() =>
        {
            mainForm.ShowLogForm();
            return 0;
        });
        Assert.True(OnUi(() => LogForm.GetForm.Visible));
    }

    [Fact]
    public void DoLoadLicence_without_a_key_gives_NoKey_and_reports_no_device()
    {
        // Sends device reports to StandIn.BaseUrl so the posted reports can be counted.
        ConstantHelper.DeviceIdReportUrl = StandIn.BaseUrl + "/report";
        var mainForm = NewMainForm();
        // Takes the count before acting, because earlier tests may already have posted to /report.
        int reportCount = StandIn.Posted("/report").Count;

        // A fresh app name gives this load no stored key.
        mainForm.DoLoadLicence("3", Wait.NewAppName());
        mainForm.ReportDeviceId("user@example.com", "videodownloader");

        Assert.Equal(LicenceResult.NoKey, mainForm.LicenceData.LicenceResult);
        // Waits one second so that a report sent from another thread would have time to arrive
        // before the counts are compared.
        Thread.Sleep(1000);
        Assert.Equal(reportCount, StandIn.Posted("/report").Count);
    }
}
