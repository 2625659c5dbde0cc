/*
 * Error window that shows the text written to the write-only ErrorText property and closes when
 * accept is pressed.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace SelleRix.View.ErrorView;

public partial class GeneralError : Window
{
    
    public string ErrorText
    {
        set => TextBlockErrorText.Text = value;
    }
    
    public GeneralError()
    {
        InitializeComponent();
    }

    private void ButtonAccept_OnClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
