using System.Data;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using AlnoVio.Crypto.Shared;
using BackEnd;
using Xunit;

namespace Tests;

public class BillingTests
{
    /// <summary>
    /// Opens the subscription window as a user without an active record (the stand-in keeps the demo
    /// user's orders for the whole run) and switches back to the demo user once the plans are listed.
    /// </summary>
    private static async Task<RecordsWindow> PlansAsync(Window owner)
    {
        ServerGateway.UserName = "nobody";
        try
        {
            _ = RecordsWindow.ShowAsync(owner);
            var window = await Ui.WaitFor<RecordsWindow>();
            await Ui.Until(() => window.RecordComboBox.ItemCount > 0);
            return window;
        }
        finally
        {
            // Set back even when waiting for the plans times out, so later gateway calls act for
            // the demo user.
            ServerGateway.UserName = StandIn.User;
        }
    }

    private static async Task<CaptchaWindow> EmailPromptAsync(RecordsWindow window)
    {
        Ui.Click(window.SubmitButton);
        // The email prompt reuses CaptchaWindow with its captcha text hidden, and the address goes
        // in CodeBox.
        var prompt = await Ui.WaitFor<CaptchaWindow>();
        Assert.Equal("Email", prompt.Title);
        Assert.False(prompt.CaptchaText.IsVisible);
        return prompt;
    }

    [AvaloniaFact]
    public async Task Subscription_lists_plans_warns_without_one_asks_the_email_and_orders()
    {
        await StandIn.MarketAsync();
        var owner = Ui.Owner();
        var window = await PlansAsync(owner);
        Assert.Equal(2, window.RecordComboBox.ItemCount);
        var first = window.RecordComboBox.Items[0]!;
        // The item's Name is read by reflection, so the test does not depend on the item's type.
        Assert.Equal("1127890394", first.GetType().GetProperty("Name")!.GetValue(first));
        window.RecordComboBox.SelectedIndex = -1;
        Ui.Click(window.SubmitButton);
        Assert.Equal("1127928290", await Ui.Answer(0));

        window.RecordComboBox.SelectedIndex = 1;
        window.AmountTextBox.Text = "1";
        var prompt = await EmailPromptAsync(window);
        prompt.CodeBox.Text = "demo01@example.com";
        Ui.Click(prompt.OkButton);
        await Ui.Until(() => !Ui.IsOpen(window));
        var code = await ServerGateway.GetActiveRecordAsync();
        var record = (await ServerGateway.GetRecordAsync(code))!.Rows[0];
        // These column ids match ServerData.Record: the plan code, and the paid status, which
        // stays "Unpaid" until payment.
        Assert.Equal("1127890408", record["1127889646"]);
        Assert.Equal("Unpaid", record["1127890226"]);
        // RecordWindow opens over NotificationWindow2.Current, the started program's main window.
        var opened = await Ui.WaitFor<RecordWindow>();
        Assert.Equal(code, opened.CodeValue.Text);
        opened.Close();
        // With an active record on file, reopening the subscription window goes straight to that
        // record's RecordWindow.
        _ = RecordsWindow.ShowAsync(owner);
        opened = await Ui.WaitFor<RecordWindow>();
        Assert.Equal(code, opened.CodeValue.Text);
        opened.Close();
    }

    [AvaloniaFact]
    public async Task Subscription_email_cancel_ends_quietly_and_a_refused_order_shows_the_reason()
    {
        _ = StandIn.Url;
        var window = await PlansAsync(Ui.Owner());
        window.AmountTextBox.Text = "0";
        // Cancelling the prompt sends no order, so no result dialog appears.
        Ui.Click((await EmailPromptAsync(window)).CancelButton);
        await Assert.ThrowsAsync<TimeoutException>(() => Ui.WaitFor<ResultDialog>(timeoutMs: 500));
        Assert.True(Ui.IsOpen(window));
        (await EmailPromptAsync(window)).CodeBox.Text = "a@b.c";
        Ui.Click((await Ui.WaitFor<CaptchaWindow>()).OkButton);
        var message = await Ui.Answer(0);
        Assert.StartsWith("1127927891Quantity must be", message);
        Assert.True(Ui.IsOpen(window));
        window.Close();

        // The server down while the window opens: the reason is shown, the window opens without plans.
        await StandIn.ServerDownAsync(async () =>
        {
            _ = RecordsWindow.ShowAsync(Ui.Owner());
            Assert.StartsWith("1127882595Connection refused", await Ui.Answer(0));
        });
        window = await Ui.WaitFor<RecordsWindow>();
        Assert.Equal(0, window.RecordComboBox.ItemCount);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Record_unknown_is_not_found_known_shows_fields_refuses_approval_and_opens_its_notification()
    {
        _ = StandIn.Url;
        var owner = Ui.Owner();
        var missing = RecordWindow.OpenRecordAsync("NO-SUCH-CODE", owner);
        Assert.Equal("1127889625", await Ui.Answer(0));
        await Ui.Until(() => missing.IsCompleted);

        var code = (await ServerGateway.CreateCryptoSubAsync("1127890394", "note 1", "3", "demo01@example.com")).D;
        var show = RecordWindow.OpenRecordAsync(code, owner);
        var window = await Ui.WaitFor<RecordWindow>();
        Assert.Equal(code, window.CodeValue.Text);
        Assert.Equal("1127890394", window.CodeDisplay.Text);
        Assert.Equal("Monthly plan", window.NameValue.Text);
        Assert.Equal("Unpaid", window.StatusValue.Text);
        Assert.Equal("note 1", window.NoteValue.Text);
        // An unpaid record has no expiry, since ServerData.Record leaves that column empty unless
        // the record is paid.
        Assert.Equal(string.Empty, window.ExpiryValue.Text);
        Assert.False(string.IsNullOrEmpty(window.CreatedValue.Text));
        Assert.True(window.ApproveButton.IsVisible);

        Ui.Click(window.ApproveButton);
        Assert.Equal("1127889758", await Ui.Answer(0));
        Assert.StartsWith("1127889863Record " + code + " is unpaid", await Ui.Answer(0));
        Assert.True(Ui.IsOpen(window));

        Ui.Click(window.NotificationButton);
        var note = await Ui.WaitFor<NotificationWindow>();
        Assert.Equal("Order " + code + " awaits payment", note.TitleLabel.Text);
        Assert.Equal("Billing", note.TypeLabel.Text);
        Assert.DoesNotContain("layui", note.ContentPanel.Text);
        note.Close();
        window.Close();
        await show;

        // A window without a record (notification id 0) says there is none.
        var empty = new RecordWindow();
        empty.Show(owner);
        Ui.Click(empty.NotificationButton);
        Assert.Equal("1127889539", await Ui.Answer(0));
        empty.Close();
    }

    [AvaloniaFact]
    public async Task Notifications_list_and_unread_then_recent_table_and_items_open_cleaned()
    {
        _ = StandIn.Url;
        var view = new MainView();
        var sources = new List<object?>();
        // The test expects two ItemsSource assignments from MainView, first the notification list
        // and then the recent table as a DataView, and records each one.
        view.ItemsList.PropertyChanged += (_, e) => { if (e.Property == ItemsControl.ItemsSourceProperty) sources.Add(e.NewValue); };
        var window = new Window { Content = view, Width = 400, Height = 800 };
        window.Show();
        await Ui.Until(() => sources.Count == 2);
        var list = Assert.IsType<List<Notification>>(sources[0]);
        Assert.Contains(list, n => n.NtfId == 1002);
        Assert.DoesNotContain(list, n => n.NtfId == 1003);
        Assert.Equal("Unread: " + list.Count(n => n.IsRead == 0), view.UnreadCountText.Text);
        var table = Assert.IsType<DataView>(sources[1]);
        Assert.Equal(1001L, table[0]["NtfId"]);

        var note = await ClickAsync(window, view, table[0]);
        Assert.Equal("System", note.TypeLabel.Text);
        Assert.True(note.PinnedBadge.IsVisible);
        Assert.Equal("Scheduled maintenance this weekend", note.TitleLabel.Text);
        Assert.Equal(PackageUpdater.FormatDate((DateTime)table[0]["CreatedDate"]), note.DateLabel.Text);
        // The content text keeps its tags but no class attribute inside them.
        Assert.Equal("<div ><div >Maintenance</div><div ><p>The data service restarts on Sunday 02:00-02:30 UTC. Live updates pause during that window.</p></div></div>", note.ContentPanel.Text);
        note.Close();

        // ItemsSource is set back to the list, so that the 1002 row has a container to click.
        view.ItemsList.ItemsSource = list;
        note = await ClickAsync(window, view, list.First(n => n.NtfId == 1002));
        Assert.Equal("Market", note.TypeLabel.Text);
        Assert.False(note.PinnedBadge.IsVisible);
        Assert.DoesNotContain("class=", note.ContentPanel.Text);
        note.Close();

        // The server down when an item is clicked: the reason instead of the notification.
        await StandIn.ServerDownAsync(async () =>
        {
            // Click is used rather than ClickAsync, as no notification window opens while the
            // server is down.
            Click(window, view, list[0]);
            Assert.StartsWith("Opening the notification failed: Connection refused", await Ui.Answer(0));
        });
        window.Close();
    }

    /// <summary>
    /// Clicks the item's row with the mouse and returns the notification window it opens.
    /// </summary>
    private static async Task<NotificationWindow> ClickAsync(Window window, MainView view, object item)
    {
        Click(window, view, item);
        return await Ui.WaitFor<NotificationWindow>();
    }

    private static void Click(Window window, MainView view, object item)
    {
        // Layout runs first so that the row container exists and has bounds.
        window.UpdateLayout();
        var row = view.ItemsList.ContainerFromItem(item)!;
        // The centre of the row, translated into window coordinates, is where the mouse is pressed
        // and released.
        var point = row.TranslatePoint(new Point(row.Bounds.Width / 2, row.Bounds.Height / 2), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
    }
}
