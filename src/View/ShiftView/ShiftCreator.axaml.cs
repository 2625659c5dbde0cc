/*
 * Window that collects a shift's day, number, start and end times and min/max counts, and passes
 * them to the shift service through the shared AppService. The create handler checks every picker
 * and combo box; if any is empty it shows an input error and leaves the window open, otherwise it
 * builds today-dated times, parses the item texts and adds the shift before closing. Picking a
 * shift number prefills counts and times, which the user can still change.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using SelleRix.Service;

namespace SelleRix.View.ShiftView;

public partial class ShiftCreator : Window
{
    private readonly AppService _appService;
    /// <summary>
    /// Set by the checks in the create handler and cleared after the error is shown.
    /// </summary>
    private bool _returnBool = false;
    /// <summary>
    /// Captured once at construction, so shifts take the date the window opened, even if it stays
    /// open past midnight.
    /// </summary>
    private readonly DateTime _today = DateTime.Today;

    public ShiftCreator(AppService appService)
    {
        InitializeComponent();
        _appService = appService;
    }

    private void ButtonCreateShift_Click(object sender, RoutedEventArgs e)
    {
        if (!TimePickerStartTime.SelectedTime.HasValue)
        {
            _returnBool = true;
        }

        if (!TimePickerEndTime.SelectedTime.HasValue)
        {
            _returnBool = true;
        }

        if ((ComboBoxDay.SelectedItem == null) || (ComboBoxDay.SelectedItem.ToString() == ""))
        {
            _returnBool = true;
        }

        if ((ComboBoxShiftNumber.SelectedItem == null) || (ComboBoxShiftNumber.SelectedItem.ToString() == ""))
        {
            _returnBool = true;
        }

        if ((ComboBoxMinCount.SelectedItem == null) || (ComboBoxMinCount.SelectedItem.ToString() == ""))
        {
            _returnBool = true;
        }

        if ((ComboBoxMaxCount.SelectedItem == null) || (ComboBoxMaxCount.SelectedItem.ToString() == ""))
        {
            _returnBool = true;
        }
        
        // Any missing selection stops here with the window open; clearing the flag means the next
        // click is judged only on the selections at that moment.
        if (_returnBool)
        {
            ViewService.ShowNoInputError(this);
            _returnBool = false;
            return;
        }
        
        if (TimePickerStartTime.SelectedTime.HasValue && TimePickerEndTime.SelectedTime.HasValue &&
            ComboBoxDay.SelectedItem != null && ComboBoxShiftNumber.SelectedItem != null &&
            ComboBoxMaxCount.SelectedItem != null && ComboBoxMinCount.SelectedItem != null)
        {
            // Only hours and minutes come from the picker, and Today's seconds are 0, so a pick of
            // 9:00 gives today at 09:00:00.
            var startTime = new DateTime(_today.Year, _today.Month, _today.Day, TimePickerStartTime.SelectedTime.Value.Hours,
                TimePickerStartTime.SelectedTime.Value.Minutes, _today.Second);
            var endTime = new DateTime(_today.Year, _today.Month, _today.Day, TimePickerEndTime.SelectedTime.Value.Hours,
                TimePickerEndTime.SelectedTime.Value.Minutes, _today.Second);
            var day = ((ComboBoxItem)ComboBoxDay.SelectedItem).Content as string ?? "NAME";
            // Each count item's Content must be a numeric string such as "2", which int.Parse
            // turns into 2.
            var shiftNumber = int.Parse(((ComboBoxItem)ComboBoxShiftNumber.SelectedItem).Content as string ?? "-1");
            var maxCount = int.Parse(((ComboBoxItem)ComboBoxMaxCount.SelectedItem).Content as string ?? "-1");
            var minCount = int.Parse(((ComboBoxItem)ComboBoxMinCount.SelectedItem).Content as string ?? "-1");
            _appService.ShiftService.AddShift(day, startTime, endTime,
                shiftNumber, maxCount, minCount);
        }
        else
        {
            ViewService.ShowNoInputError(this);
        }
        Close();
    }

    private void AutoFill(object sender, SelectionChangedEventArgs e)
    {
        var shiftNumber = ComboBoxShiftNumber.SelectedItem as ComboBoxItem;
        if (shiftNumber is null)
        {
            return;
        }

        var select = shiftNumber.Content as string;
        if (select is null)
        {
            return;
        }
        
        // Matching is by whether a digit appears in the item text, tested in the order 1, 2, 3.
        // The indexes select positions in the count combo boxes, not the counts themselves; text
        // containing '2' sets index 1 in both boxes and 14:00 to 16:00.
        if (select.Contains('1'))
        {
            ComboBoxMinCount.SelectedIndex = 1;
            ComboBoxMaxCount.SelectedIndex = 2;
            TimePickerStartTime.SelectedTime = new TimeSpan(0, 9, 00, 0);
            TimePickerEndTime.SelectedTime = new TimeSpan(0, 13, 00, 0);
        }
        else if(select.Contains('2'))
        {
            ComboBoxMinCount.SelectedIndex = 1;
            ComboBoxMaxCount.SelectedIndex = 1;
            TimePickerStartTime.SelectedTime = new TimeSpan(0, 14, 00 ,0);
            TimePickerEndTime.SelectedTime = new TimeSpan(0, 16, 00, 0);
        }
        else if(select.Contains('3'))
        {
            ComboBoxMinCount.SelectedIndex = 0;
            ComboBoxMaxCount.SelectedIndex = 1;
            TimePickerStartTime.SelectedTime = new TimeSpan(0, 16, 00, 0);
            TimePickerEndTime.SelectedTime = new TimeSpan(0, 18, 00, 0);
        }
    }
}
