/*
 * Lets the user pick a subscription plan and submit it, or skips straight to an existing record.
 * The constructor localizes the texts, hooks language, key, open and close events, and starts an
 * unawaited check with the server for an active record. A non-empty code hands over to the record
 * window; otherwise the plan table is fetched and bound to the combo box. Submitting reads the
 * chosen row, asks for an email, creates the subscription and, on success, passes the returned
 * code to the record window. Closing unhooks every handler the constructor added.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using AlnoVio.Crypto.Shared;
using RPSoft.Framework.Shared;
using RPSoft.Utils;
using System.Data;

namespace BackEnd;

public partial class RecordsWindow : Window
{
    /// <summary>
    /// Plan table from the server. It stays null until a load succeeds, and OnSubmitClick checks
    /// for that before anything else. Its row positions match the RecordItem.Index values bound to
    /// the combo box.
    /// </summary>
    private DataTable? _subscriptionData;

    public RecordsWindow()
    {
        InitializeComponent();
        UpdateLocalization(true);
        // LanguageChanged is a static event, so this handler keeps the window reachable until
        // OnClosed removes it.
        LocalizeHelper.LanguageChanged += UpdateLocalization;
        Closed += OnClosed;
        KeyDown += OnKeyDown;
        Opened += UpdateLocalization;
        // Not awaited: the constructor returns while the server call runs, and RefreshAsync
        // reports its own failures.
        RefreshAsync();
    }

    /// <summary>
    /// Opens the subscription window over the owner.
    /// </summary>
    /// <param name="owner">The owner.</param>
    public static async Task ShowAsync(Window owner)
    {
        await new RecordsWindow().ShowDialog(owner);
    }

    /// <summary>
    /// Sets the texts of the window in the current language.
    /// </summary>
    /// <param name="init"><c>true</c> from the constructor, <c>false</c> on a language change or on open.</param>
    private void UpdateLocalization(bool init)
    {
        // The init flag does not change what is set. Every call rewrites the same five texts, and
        // GetText picks one of its two strings by the current language.
        Title = LocalizeHelper.GetText("Đăng ký", "Subscription");
        PlanLabel.Text = LocalizeHelper.GetText("Gói", "Plan");
        NoteLabel.Text = LocalizeHelper.GetText("Ghi chú", "Note");
        AmountLabel.Text = LocalizeHelper.GetText("Số lượng", "Amount");
        SubmitButton.Content = LocalizeHelper.GetText("Gửi", "Submit");
    }

    /// <summary>
    /// Adapter with the EventHandler shape, so the same update can serve both LanguageChanged and
    /// Opened.
    /// </summary>
    private void UpdateLocalization(object? sender, EventArgs e)
    {
        UpdateLocalization(false);
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape) Close();
    }

    /// <summary>
    /// Runs from the constructor without being awaited. If the server reports an active record, the
    /// record window replaces this one; otherwise the plan list is loaded. A failed call shows its
    /// reason and leaves the window without plans.
    /// </summary>
    private async void RefreshAsync()
    {
        string activeRecord;
        try
        {
            activeRecord = await ServerGateway.GetActiveRecordAsync();
        }
        catch (Exception ex)
        {
            await ResultDialog.ShowAsync(
                LocalizeHelper.GetText(
                    $"{LabelCache.Get(1127882576)}{ex.Message}",
                    $"{LabelCache.Get(1127882595)}{ex.Message}"),
                null,
                MessageButtons.Ok,
                this);
            return;
        }

        // A null or empty code means there is no active record, so the user may choose a plan.
        if (!string.IsNullOrEmpty(activeRecord))
        {
            await ReopenAsync(activeRecord);
        }
        else
        {
            await LoadSubscriptionInfoAsync();
        }
    }

    private async Task LoadSubscriptionInfoAsync()
    {
        try
        {
            _subscriptionData = await ServerGateway.GetSubscribeInfoAsync();
            
            if (_subscriptionData != null && _subscriptionData.Rows.Count > 0)
            {
                // Each row becomes a RecordItem tagged with its position, so OnSubmitClick can
                // find the row again; for example, the third row gets Index 2. Null cells become
                // empty strings.
                RecordComboBox.ItemsSource = _subscriptionData.AsEnumerable().Select((row, index) => new RecordItem
                {
                    Name = row[LabelCache.Get(1127927819)]?.ToString() ?? string.Empty,
                    Days = row[LabelCache.Get(1127927725)]?.ToString() ?? string.Empty,
                    Amount = row[LabelCache.Get(1127926447)]?.ToString() ?? string.Empty,
                    Index = index
                }).ToList();
                // Preselects the first plan. When the table is null or has no rows, nothing is
                // bound and no plan is selected.
                RecordComboBox.SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            await ResultDialog.ShowAsync(
                LocalizeHelper.GetText($"{LabelCache.Get(1127927919)}{ex.Message}", $"{LabelCache.Get(1127882595)}{ex.Message}"),
                null,
                MessageButtons.Ok,
                this);
        }
    }

    private async void OnSubmitClick(object? sender, RoutedEventArgs e)
    {
        if (_subscriptionData == null)
        {
            await ResultDialog.ShowAsync(
                LocalizeHelper.GetText(LabelCache.Get(1127928233), LabelCache.Get(1127928290)),
                null,
                MessageButtons.Ok,
                this);
            return;
        }

        // Also covers a table with no rows, where the combo box has no items to select.
        if (RecordComboBox.SelectedItem is not RecordItem selectedOrder)
        {
            await ResultDialog.ShowAsync(
                LocalizeHelper.GetText(LabelCache.Get(1127928233), LabelCache.Get(1127928290)),
                null,
                MessageButtons.Ok,
                this);
            return;
        }

        // Index came from the enumeration order of this same table, so it points back to the row
        // that was shown.
        DataRow selectedRow = _subscriptionData.Rows[selectedOrder.Index];
        // The plan code sent to the server is read from the same column that is shown as the
        // item's Name.
        string subCode = selectedRow[LabelCache.Get(1127927819)]?.ToString() ?? string.Empty;

        string email = await CaptchaWindow.GetEmailAccount(this);

        // An empty email ends the submit without any message.
        if (string.IsNullOrEmpty(email))
        {
            return;
        }

        try
        {
            // Empty note or amount boxes are sent as empty strings.
            ActRsl? result = await ServerGateway.CreateCryptoSubAsync(subCode, NoteTextBox.Text ?? string.Empty, AmountTextBox.Text ?? string.Empty, email);

            // A non-success code shows the server's text from D and keeps this window open for
            // another try.
            if (result!.C != RslCode.Success)
            {
                _ = await ResultDialog.ShowAsync(
                    LocalizeHelper.GetText(
                        $"{LabelCache.Get(1127927836)}{result.D}",
                        $"{LabelCache.Get(1127927891)}{result.D}"),
                    null,
                    MessageButtons.Ok,
                    this);
                return;
            }

            // On success, D holds the code of the new record.
            await ReopenAsync(result.D);
        }
        catch (Exception ex)
        {
            await ResultDialog.ShowAsync(
                LocalizeHelper.GetText(
                    $"{LabelCache.Get(1127882576)}{ex.Message}",
                    $"{LabelCache.Get(1127882595)}{ex.Message}"),
                null,
                MessageButtons.Ok,
                this);
        }
    }

    private async Task ReopenAsync(string recordCode)
    {
        // Closes this window first, then opens the record window for the given code, passing
        // NotificationWindow2.Current rather than this window.
        Close();
        await RecordWindow.OpenRecordAsync(recordCode, NotificationWindow2.Current);
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        // Removes the four handlers the constructor added. The static LanguageChanged one matters
        // most, since it would otherwise keep the closed window alive.
        LocalizeHelper.LanguageChanged -= UpdateLocalization;
        Closed -= OnClosed;
        KeyDown -= OnKeyDown;
        Opened -= UpdateLocalization;
    }

    /// <summary>
    /// Combo box item; Index is the position of its row in _subscriptionData.
    /// </summary>
    private sealed class RecordItem
    {
        public string Name { get; set; } = string.Empty;
        public string Days { get; set; } = string.Empty;
        public string Amount { get; set; } = string.Empty;
        public int Index { get; set; }
    }
}
