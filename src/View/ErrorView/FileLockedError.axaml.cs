/*
 * Error window whose single accept button sets DialogResult to true and closes it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace SelleRix.View.ErrorView;

public partial class FileLockedError : Window
{
    public FileLockedError()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Stays false if the window is closed any other way.
    /// </summary>
    public bool DialogResult { get; set; }

    private void ButtonAccept_OnClick(object? sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }
}
