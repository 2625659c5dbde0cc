/*
 * Edits an existing Shift in a dialog window. The constructor fills the controls from the shift's
 * values by matching each item's displayed text, and converts the stored "hour:minute" strings
 * into time picker values. The edit button checks that all six inputs have a selection, and shows
 * an error without closing if any are missing. Otherwise it turns the picked times into DateTimes
 * on today's date and passes the values to ShiftService.EditShift, then closes the window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using SelleRix.Model;
using SelleRix.Service;
using System;
using System.Collections.Generic;

namespace SelleRix.View.ShiftView;

public partial class ShiftEditor : Window
{
    private readonly AppService _appService;
    private readonly Shift _model;
    /// <summary>
    /// Holds the validation result across the checks in the click handler. It is reset to false
    /// before returning, so the next click starts clean.
    /// </summary>
    private bool _returnBool;
    private readonly Dictionary<string, int> _days = new Dictionary<string, int>
    {
        {"Monday", 0},
        {"Tuesday", 1},
        {"Wednesday", 2},
        {"Thursday", 3},
        {"Friday", 4},
    };
    /// <summary>
    /// Taken once when the window opens and used as the date part of both times. DateTime.Today is
    /// midnight, so its Second is always 0.
    /// </summary>
    private readonly DateTime _today;
    public ShiftEditor(AppService appService, Shift shift)
    {
        _today = DateTime.Today;
        InitializeComponent();
        _model = shift;
        _appService = appService;

        // Selects an item only when its text equals the model value. If nothing matches, the
        // selection stays as the markup left it. If several match, the last one wins.
        foreach(ComboBoxItem day in ComboBoxDay.Items)
        {
            if(day.Content.ToString() == _model.Day)
            {
                ComboBoxDay.SelectedIndex = ComboBoxDay.Items.IndexOf(day);
            }
        }
        foreach (ComboBoxItem shiftNummer in ComboBoxShiftNumber.Items)
        {
            if(shiftNummer.Content.ToString() == _model.ShiftInDay.ToString())
            {
                ComboBoxShiftNumber.SelectedIndex = ComboBoxShiftNumber.Items.IndexOf(shiftNummer);
            }
        }
        foreach (ComboBoxItem minCount in ComboBoxMinCount.Items)
        {
            if (minCount.Content.ToString() == _model.MinPersonCount.ToString())
            {
                ComboBoxMinCount.SelectedIndex = ComboBoxMinCount.Items.IndexOf(minCount);
            }
        }
        foreach (ComboBoxItem maxCount in ComboBoxMaxCount.Items)
        {
            if (maxCount.Content.ToString() == _model.MaxPersonCount.ToString())
            {
                ComboBoxMaxCount.SelectedIndex = ComboBoxMaxCount.Items.IndexOf(maxCount);
            }
        }
        // Expects the form "hour:minute". For example, "08:30" splits into "08" and "30", which
        // gives a TimeSpan of 8:30:00. A string with no colon makes index [1] throw, and
        // non-numeric parts make int.Parse throw.
        var startTimeHourMinute = _model.StartTime.Split(':');
        var endTimeHourMinute = _model.EndTime.Split(':');
        TimePickerStartTime.SelectedTime = new TimeSpan(int.Parse(startTimeHourMinute[0]), int.Parse(startTimeHourMinute[1]), 0);
        TimePickerEndTime.SelectedTime = new TimeSpan(int.Parse(endTimeHourMinute[0]), int.Parse(endTimeHourMinute[1]), 0);
    }

    /// <summary>
    /// Every check runs before the flag is read, so one error message covers any number of empty
    /// fields.
    /// </summary>
    private void ButtonEditShift_Click(object sender, RoutedEventArgs e)
    {
        if (!TimePickerStartTime.SelectedTime.HasValue)
        {
            _returnBool = true;
        }

        if (!TimePickerEndTime.SelectedTime.HasValue)
        {
            _returnBool = true;
        }

        if (ComboBoxDay.SelectedItem == null || ComboBoxDay.SelectedItem.ToString() == "")
        {
            _returnBool = true;
        }

        if (ComboBoxShiftNumber.SelectedItem == null || ComboBoxShiftNumber.SelectedItem.ToString() == "")
        {
            _returnBool = true;
        }

        if (ComboBoxMinCount.SelectedItem == null || ComboBoxMinCount.SelectedItem.ToString() == "")
        {
            _returnBool = true;
        }

        if (ComboBoxMaxCount.SelectedItem == null || ComboBoxMaxCount.SelectedItem.ToString() == "")
        {
            _returnBool = true;
        }

        if (_returnBool)
        {
            ViewService.ShowNoInputError(this);
            _returnBool = false;
            return ;
        }

        if (TimePickerStartTime.SelectedTime is not null)
        {
            if (TimePickerEndTime.SelectedTime is not null && 
                ComboBoxDay.SelectedItem is not null && 
                ComboBoxShiftNumber.SelectedItem is not null && 
                ComboBoxMaxCount.SelectedItem is not null &&
                ComboBoxMinCount.SelectedItem is not null)
            {
                // Only hours and minutes come from the picker. The date is fixed to the day the
                // window was opened, and seconds are zero.
                var startTime = new DateTime(_today.Year, 
                                             _today.Month, 
                                             _today.Day, 
                                             TimePickerStartTime.SelectedTime.Value.Hours, 
                                             TimePickerStartTime.SelectedTime.Value.Minutes, 
                                             _today.Second);

                var endTime = new DateTime(_today.Year, 
                                           _today.Month, 
                                           _today.Day, 
                                           TimePickerEndTime.SelectedTime.Value.Hours, 
                                           TimePickerEndTime.SelectedTime.Value.Minutes, 
                                           _today.Second);

                // The numbers are parsed from each item's Content, not from the item itself. The
                // maximum count is passed before the minimum, matching EditShift's parameter
                // order.
                _appService.ShiftService.EditShift(_model,
                                                   ((ComboBoxDay.SelectedItem as ComboBoxItem)!.Content!).ToString()!,
                                                   startTime,
                                                   endTime,
                                                   int.Parse(((ComboBoxShiftNumber.SelectedItem as ComboBoxItem)!.Content!).ToString()!),
                                                   int.Parse(((ComboBoxMaxCount.SelectedItem as ComboBoxItem)!.Content!).ToString()!),
                                                   int.Parse(((ComboBoxMinCount.SelectedItem as ComboBoxItem)!.Content!).ToString()!));
            }
        }

        // Closes without a dialog result, so callers cannot tell a saved edit from any other
        // close.
        Close();
    }
}
