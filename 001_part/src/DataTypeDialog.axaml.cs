/*
 * Modal dialog that asks the user to pick one of two data types and reports the choice to the
 * caller. ShowDialogAsync opens it over an owner window and, once it closes, reads the two
 * properties that the button handlers set just before closing. Its labels follow the current
 * language and refresh on each language change until the window closes.
 */
using System;
using RPSoft.Utils;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using AlnoVio.Crypto.Shared;
using Microsoft.Win32;

namespace BackEnd;

public sealed partial class DataTypeDialog : Window
{
    public DataTypeEnum? SelectedType { get; private set; }

    public bool IsConfirmed { get; private set; }

    public DataTypeDialog()
    {
        InitializeComponent(true);

        EventHandler onLanguageChanged = (_, _) => UpdateUIText();
        LocalizeHelper.LanguageChanged += onLanguageChanged;
        // Unsubscribing on close stops the static event from holding and updating a closed dialog.
        Closed += (_, _) => LocalizeHelper.LanguageChanged -= onLanguageChanged;

        UpdateUIText();
    }

    public static async Task<(bool Confirmed, DataTypeEnum? DataType)> ShowDialogAsync(Window owner)
    {
        var window = new DataTypeDialog();

        await window.ShowDialog(owner);

        // Closing through the window frame sets neither property, so the caller gets (false,
        // null).
        return ( window.IsConfirmed, window.SelectedType );
    }

    private void UpdateUIText()
    {
        Title = LocalizeHelper.GetText("Dừng dữ liệu", "Stop data");
        PromptText.Text = LocalizeHelper.GetText("Chọn loại dữ liệu:", "Choose the data type:");
        DailyButton.Content = LocalizeHelper.GetText("Ngày", "Daily");
        MonthlyButton.Content = LocalizeHelper.GetText("5 phút", "5-minute");
        CancelButton.Content = LocalizeHelper.GetText("Hủy", "Cancel");
    }

    private void DailyButton_Click(object? sender, RoutedEventArgs e)
    {
        SelectedType = DataTypeEnum.Daily;
        IsConfirmed = true;
        Close();
    }

    private void MonthlyButton_Click(object? sender, RoutedEventArgs e)
    {
        SelectedType = DataTypeEnum.Monthly;
        IsConfirmed = true;
        Close();
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        IsConfirmed = false;
        Close();
    }
}
