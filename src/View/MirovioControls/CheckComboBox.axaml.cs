/*
 * Presents a multi-select drop-down: each item of the assigned source becomes a CheckBox inside
 * the inner combo box. Checking or unchecking one toggles its item in SelectedItems, then rewrites
 * the placeholder text as a comma-separated list of the selections. The combo's own selection is
 * reset at once, so state lives only in the checkboxes.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Data;
using System.Collections;
using System.Collections.ObjectModel;

namespace SelleRix.View.MirovioControls;

public partial class CheckComboBox : UserControl
{
    public CheckComboBox()
    {
        InitializeComponent();
    }

    private ObservableCollection<object> _itemsSource = new ObservableCollection<object>();

    public IEnumerable ItemsSource
    {
        get => _itemsSource;
        set
        {
            // Copies the value into a new collection and rebuilds the checkboxes, so the value
            // must be castable to IEnumerable<object>.
            _itemsSource = new ObservableCollection<object>((IEnumerable<object>)value);
            CreateNewItemsList();
        }
    }

    private readonly ObservableCollection<object> _selectedItems = new();
    public IList SelectedItems
    {
        get => _selectedItems;
    }


    /// <summary>
    /// Maps each generated CheckBox back to the source item it displays.
    /// </summary>
    private readonly Dictionary<object, object> _items = new();

    private void CreateNewItemsList()
    {
        ThisCheckComboBox.Items.Clear();
        foreach (var item in ItemsSource)
        {
            var newCheckbox = new CheckBox
            {
                Content = item
            };
            newCheckbox.IsCheckedChanged += ItemCheckedUnchecked;
            ThisCheckComboBox.Items.Add(newCheckbox);
            _items.Add(newCheckbox, item);
        }
    }

    private void ItemCheckedUnchecked(object? sender, RoutedEventArgs e)
    {
        // Toggles membership instead of reading IsChecked, relying on each change event
        // alternating between checked and unchecked.
        if (!_selectedItems.Contains(_items[sender]))
        {
            _selectedItems.Add(_items[sender]);
        }
        else
        {
            _selectedItems.Remove(_items[sender]);
        }

        var displayVal = "";
        foreach (var item in _selectedItems)
        {
            displayVal += item + ", ";
        }

        if (_selectedItems.Count > 0)
        {
            // Strips the trailing separator, e.g. "A, B, " becomes "A, B".
            displayVal = displayVal.Remove(displayVal.Length - 2);
        }
        ThisCheckComboBox.PlaceholderText = displayVal;
    }

    private void ThisCheckComboBox_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Keeps a clicked checkbox row from staying selected, so the placeholder summary remains
        // visible.
        ThisCheckComboBox.SelectedIndex = -1;
    }
}
