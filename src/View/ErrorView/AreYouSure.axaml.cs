/*
 * Confirmation window where accept sets DialogResult to true and cancel sets it to false, then
 * closes. Callers read DialogResult after it closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace SelleRix.View.ErrorView;

public partial class AreYouSure : Window
{
    public AreYouSure()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Stays false if the window is closed without either button.
    /// </summary>
    public bool DialogResult { get; set; }

    private void ButtonAccept_OnClick(object? sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void ButtonCancel_OnClick(object? sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
