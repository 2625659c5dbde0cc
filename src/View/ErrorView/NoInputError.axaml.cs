/*
 * Error window with only an accept button that closes it, returning no result.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace SelleRix.View.ErrorView;

public partial class NoInputError : Window
{
    public NoInputError()
    {
        InitializeComponent();
    }

    private void ButtonAccept_OnClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
