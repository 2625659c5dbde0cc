/*
 * Shows a window where the user ticks shifts for one person. On the add button, the ticked shifts
 * go with that person to the person service, and then the window closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using SelleRix.Model;
using SelleRix.Service;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SelleRix.View.PersonView
{
    public partial class PersonShiftSelector : Window
    {
        private readonly AppService _appService;
        private readonly Person _model;

        public PersonShiftSelector(AppService appService, Person person, ObservableCollection<Shift> shifts)
        {
            InitializeComponent();
            _model = person;
            _appService = appService;

            // The caller's collection itself is the list source, so shifts it gains or loses while
            // the window is open show up here.
            CheckComboBoxShiftSelector.ItemsSource = shifts;
        }

        private void ButtonAddShiftsToPerson_Click(object? sender, RoutedEventArgs e)
        {
            List<Shift> selectedShifts = new List<Shift>();

            // Each selected item is cast to Shift, so any other item type in the source would
            // throw here.
            foreach (Shift shift in CheckComboBoxShiftSelector.SelectedItems!)
            {
                selectedShifts.Add(shift);
            }

            _appService.PersonService.SetShiftsForPerson(_model, selectedShifts);

            Close();
        }
    }
}
