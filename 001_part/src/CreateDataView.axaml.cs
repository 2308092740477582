using System;
using RPSoft.Utils;
using System.Threading.Tasks;
using Avalonia.Controls;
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

        LocalizeHelper.LanguageChanged += (_, _) => UpdateUIText();

        // Sets the texts once for the current language; the handler above covers only later
        // changes.
        UpdateUIText();
    }

    public static async Task<(bool Confirmed, DataTypeEnum? DataType)> ShowDialogAsync(Window owner)
    {
        var window = new DataTypeDialog();

        await window.ShowDialog(owner);

        // Read after ShowDialog completes, so both values are as the window left them when it
        // closed.
        return ( window.IsConfirmed, window.SelectedType );
    }
}
