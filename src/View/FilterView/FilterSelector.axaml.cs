/*
 * A window where the user picks one named filter, sees only that filter's input controls enabled,
 * and applies it. Each filter name maps to a pair of actions: the service call that runs the
 * filter and a local method that enables its inputs. Changing the selection first disables every
 * parameter control and then calls the pair's second action. Applying stores every control's
 * current value in the filter service and then calls the first action, which takes no arguments.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using SelleRix.Model;
using SelleRix.Service;
using SelleRix.Util;
using System.Collections.Generic;
using System.Linq;
using Action = System.Action;

namespace SelleRix.View.FilterView;

public partial class FilterSelector : Window
{
    private readonly AppService _appService;
    /// <summary>
    /// Key is the name shown in ComboBoxFilters; Item1 runs the filter in FilterService, Item2
    /// enables the controls that filter reads.
    /// </summary>
    private Dictionary<string, (Action, Action)> _filters;

    public FilterSelector(AppService appService)
    {
        InitializeComponent();
        _appService = appService;
        // Tunnel routing lets the handler see typed text before the TextBox inserts it, so setting
        // Handled can block the insert.
        TextBoxHoursInRow.AddHandler(TextInputEvent, TextBox_PreviewTextInput, RoutingStrategies.Tunnel);
        TextBoxMaxDays.AddHandler(TextInputEvent, TextBox_PreviewTextInput, RoutingStrategies.Tunnel);
        // Must run before the next line, which reads _filters.Keys and would fail while the
        // dictionary is still null.
        InitFilters();
        ComboBoxFilters.ItemsSource = _filters.Keys;
        CheckComboBoxPersonSelector.ItemsSource = _appService.PersonService.GetPersonList();
        CheckComboBoxPersonParameterSelector.ItemsSource = _appService.PersonService.GetPersonList();
        // No filter is selected yet, so all parameter inputs start disabled.
        DeactivateParameters();
    }
    
    private void InitFilters()
    {
        _filters = new Dictionary<string, (Action, Action)>
        {
            {
                "MinHoursInRow", (_appService.FilterService.FilterMinHoursInRow,
                    FilterMinHoursInRowSelected)
            },
            {
                "IfShiftThenShift", (_appService.FilterService.FilterIfShiftThenShift,
                    FilterIfShiftThenShiftSelected)
            },
            {
                "MaxDays", (_appService.FilterService.FilterMaxDays,
                    FilterMaxDaysSelected)
            },
            {
                "FilterPersonWithPersons", (_appService.FilterService.FilterPersonWithPersons,
                    FilterPersonWithPersonsSelected)
            },
            {
                "FilterPersonWithoutPersons", (_appService.FilterService.FilterPersonWithoutPersons,
                    FilterPersonWithoutPersonsSelected
                )
            }
        };
    }

    private void ComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Disabling everything first keeps controls from the previous filter from staying enabled.
        DeactivateParameters();
        string? filter = ComboBoxFilters.SelectedItem?.ToString();
        // The lookup cannot miss, because the combo box items are the dictionary's own keys.
        if (filter != null) _filters[filter].Item2();
    }

    private void TextBox_PreviewTextInput(object? sender, TextInputEventArgs e)
    {
        // Typed text is rejected whenever ViewUtil.CheckNumericText returns true for it.
        if (e.Text != null) e.Handled = ViewUtil.CheckNumericText(e.Text);
    }

    private void ButtonApplyFilter_Click(object? sender, RoutedEventArgs e)
    {
        // The parameters go in first because the filter actions read what SetParameters stored.
        SetParameters();
        string? filter = ComboBoxFilters.SelectedItem?.ToString();
        if (filter != null) _filters[filter].Item1();
    }

    private void SetParameters()
    {
        List<Person> personList = CheckComboBoxPersonSelector.SelectedItems.Cast<Person>().ToList();
        List<Person> secondaryPersonList = CheckComboBoxPersonParameterSelector.SelectedItems.Cast<Person>().ToList();
        int shift1 = ComboBoxShift1.SelectedIndex;
        int shift2 = ComboBoxShift2.SelectedIndex;
        // A failed parse leaves 0, so an empty box sends 0 hours.
        int.TryParse(TextBoxHoursInRow.Text, out var hoursInRow);
        int.TryParse(TextBoxMaxDays.Text, out var maxDays);
        // Values from disabled controls are sent too. Shift indices are zero-based and are sent
        // one-based: the first item, index 0, becomes 1, and no selection, index -1, becomes 0.
        _appService.FilterService.SetParameters(personList, secondaryPersonList, hoursInRow, shift1 + 1,
            shift2 + 1, maxDays);
    }
    
    private void DeactivateParameters()
    {
        TextBoxHoursInRow.IsEnabled = false;
        ComboBoxShift1.IsEnabled = false;
        ComboBoxShift2.IsEnabled = false;
        TextBoxMaxDays.IsEnabled = false;
        CheckComboBoxPersonParameterSelector.IsEnabled = false;
    }
    
    private void FilterMinHoursInRowSelected()
    {
        TextBoxHoursInRow.IsEnabled = true;
    }
    
    private void FilterIfShiftThenShiftSelected()
    {
        ComboBoxShift1.IsEnabled = true;
        ComboBoxShift2.IsEnabled = true;
    }
    
    private void FilterMaxDaysSelected()
    {
        TextBoxMaxDays.IsEnabled = true;
    }
    
    /// <summary>
    /// This filter and FilterPersonWithPersons both read the same secondary person selector.
    /// </summary>
    private void FilterPersonWithoutPersonsSelected()
    {
        CheckComboBoxPersonParameterSelector.IsEnabled = true;
    }
    
    private void FilterPersonWithPersonsSelected()
    {
        CheckComboBoxPersonParameterSelector.IsEnabled = true;
    }
}
