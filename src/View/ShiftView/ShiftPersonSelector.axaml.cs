/*
 * A dialog that lets the user pick persons for one shift from a check combo box filled with the
 * given collection. Confirming copies the checked persons into a list, hands it to the shift
 * service for this shift and closes the window.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using SelleRix.Model;
using SelleRix.Service;
using SelleRix.View.MirovioControls;
using System.Collections.ObjectModel;

namespace SelleRix.View.ShiftView;

public partial class ShiftPersonSelector : Window
{
    private readonly AppService _appService;
    private readonly Shift _model;

    public ShiftPersonSelector(AppService appService, Shift shift, ObservableCollection<Person> persons)
    {
        InitializeComponent();
        _model = shift;
        _appService = appService;

        CheckComboBoxPersonSelector.ItemsSource = persons;
    }


    private void ButtonAddPersonsToShift_Click (object sender, RoutedEventArgs e)
    {
        List<Person> list = new List<Person>();

        // Each entry of SelectedItems is cast to Person while it is copied; an empty selection
        // passes an empty list.
        foreach (Person person in CheckComboBoxPersonSelector.SelectedItems)
        {
            list.Add(person);
        }

        _appService.ShiftService.SetPersonsForShift(_model, list);
        Close();
    }
}
