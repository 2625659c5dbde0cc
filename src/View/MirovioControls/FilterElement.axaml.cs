/*
 * Shows one filter's text in a label and, when its remove button is clicked, asks the app's filter
 * service to undo that filter.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using SelleRix.Model;
using SelleRix.Service;

namespace SelleRix.View.MirovioControls;

public partial class FilterElement : UserControl
{
    private readonly AppService _appService;
    private readonly Filter _model;
    
    public FilterElement(AppService appService, Filter model)
    {
        InitializeComponent();
        _model = model;
        _appService = appService;
        LabelBoxFilterText.Content = _model.FilterString;
    }

    private void ButtonRemoveFilter_OnClick(object? sender, RoutedEventArgs e)
    {
        // Passes the same instance received at construction.
        _appService.FilterService.UndoFilter(_model);
    }
}
