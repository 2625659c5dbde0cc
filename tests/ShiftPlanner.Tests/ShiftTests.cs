/*
 * Headless UI tests of the shift workflow: starting from TestApp.Start, they fill the shift
 * dialogs by control name, then check the ShiftService list, the shift fields, the links to
 * persons and the text of list rows. Creating a shift, the empty-field error, editing, deleting
 * behind a confirmation and choosing persons each get one test.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using SelleRix.View.ErrorView;
using SelleRix.View.ShiftView;
using Xunit;

namespace ShiftPlanner.Tests;

public class ShiftTests
{
    [AvaloniaFact]
    public void Add_new_shift_fills_times_and_counts_from_the_shift_number()
    {
        var window = TestApp.Start();
        window.Click("ButtonAddShift");
        var creator = window.Dialog<ShiftCreator>();
        // Day index 2 is Wednesday and shift number index 2 is shift 3; picking the number fills
        // in 16:00 to 18:00.
        creator.Find<ComboBox>("ComboBoxDay").SelectedIndex = 2;
        creator.Find<ComboBox>("ComboBoxShiftNumber").SelectedIndex = 2;
        Assert.Equal((new TimeSpan(16, 0, 0), new TimeSpan(18, 0, 0)),
            (creator.Find<TimePicker>("TimePickerStartTime").SelectedTime, creator.Find<TimePicker>("TimePickerEndTime").SelectedTime));

        creator.Click("ButtonCreateShift");

        var shift = Assert.Single(TestApp.App.AppService.ShiftService.GetShiftList());
        // Stored times are hours and minutes without padding; the duration of 2 comes from the
        // times, and the test never set the minimum of 1 or the maximum of 2.
        Assert.Equal(("Wednesday", "16:0", "18:0", 2, 3, 1, 2), (shift.Day, shift.StartTime, shift.EndTime, shift.Duration, shift.ShiftInDay, shift.MinPersonCount, shift.MaxPersonCount));
        // Row cells are day, padded time range, shift number, minimum, maximum, duration and
        // persons.
        Assert.Equal(new[] { "Wednesday", "16:00 - 18:00", "3", "1", "2", "2", "" }, window.Find<ListBox>("ListViewShifts").RowTexts(0));
    }

    [AvaloniaFact]
    public void Add_new_shift_with_an_empty_field_shows_no_input_error_and_adds_nothing()
    {
        var window = TestApp.Start();
        window.Click("ButtonAddShift");
        var creator = window.Dialog<ShiftCreator>();
        // The day is left empty, so creation must fail.
        creator.Find<ComboBox>("ComboBoxShiftNumber").SelectedIndex = 0;

        creator.Click("ButtonCreateShift");

        Assert.True(creator.Dialog<NoInputError>().IsVisible);
        Assert.True(creator.IsVisible);
        Assert.Empty(TestApp.App.AppService.ShiftService.GetShiftList());
    }

    [AvaloniaFact]
    public void Edit_shift_changes_the_selected_shift_and_its_time_column()
    {
        var window = TestApp.Start();
        // The two counts are a maximum of 3 and a minimum of 2.
        var shift = TestApp.App.AppService.ShiftService.AddShift("Monday", DateTime.Today.AddHours(9), DateTime.Today.AddHours(13), 1, 3, 2);
        var shifts = window.Find<ListBox>("ListViewShifts");
        Assert.Equal("09:00 - 13:00", shifts.RowTexts(0)[1]);
        shifts.SelectedItem = shift;
        window.Click("ButtonEditShift");
        var editor = window.Dialog<ShiftEditor>();
        // A minimum of 2 sits at index 1, so the count boxes start at 1.
        Assert.Equal(1, editor.Find<ComboBox>("ComboBoxMinCount").SelectedIndex);
        editor.Find<ComboBox>("ComboBoxDay").SelectedIndex = 1;
        editor.Find<TimePicker>("TimePickerStartTime").SelectedTime = new TimeSpan(8, 30, 0);
        // Index 1 sets the maximum to 2.
        editor.Find<ComboBox>("ComboBoxMaxCount").SelectedIndex = 1;

        editor.Click("ButtonEditShift");

        Assert.Equal(("Tuesday", "8:30", 4, 2, 2), (shift.Day, shift.StartTime, shift.Duration, shift.MinPersonCount, shift.MaxPersonCount));
        // The row pads the new start time to 08:30.
        Assert.Equal(new[] { "Tuesday", "08:30 - 13:00", "1", "2", "2", "4", "" }, shifts.RowTexts(0));
    }

    [AvaloniaFact]
    public void Delete_shift_asks_first_and_unlinks_the_shift_from_its_persons()
    {
        var window = TestApp.Start();
        var service = TestApp.App.AppService;
        var person = service.PersonService.AddNewPerson("Anna", "Berg", "10", "Random");
        var shift = service.ShiftService.AddShift("Monday", DateTime.Today.AddHours(9), DateTime.Today.AddHours(13), 1, 2, 1);
        service.ShiftService.AddPersonToShift(shift, person);
        // Column 3 of the person row lists Monday 1 for the linked shift.
        Assert.Equal("Monday 1; ", window.Find<ListBox>("ListViewPersons").RowTexts(0)[3]);
        window.Find<ListBox>("ListViewShifts").SelectedItem = shift;

        window.Click("ButtonDeleteShift");
        window.Dialog<AreYouSure>().Click("ButtonCancel");
        Assert.Contains(shift, service.ShiftService.GetShiftList());

        window.Click("ButtonDeleteShift");
        window.Dialog<AreYouSure>().Click("ButtonAccept");
        // Accept removes the shift from the list and from the person, and the person row's shift
        // column empties.
        Assert.Empty(service.ShiftService.GetShiftList());
        Assert.Empty(person.Shifts);
        Assert.Equal("", window.Find<ListBox>("ListViewPersons").RowTexts(0)[3]);
    }

    [AvaloniaFact]
    public void Select_persons_for_shift_links_both_sides()
    {
        var window = TestApp.Start();
        var service = TestApp.App.AppService;
        var anna = service.PersonService.AddNewPerson("Anna", "Berg", "10", "Random");
        var ben = service.PersonService.AddNewPerson("Ben", "Kurz", "10", "Random");
        var shift = service.ShiftService.AddShift("Monday", DateTime.Today.AddHours(9), DateTime.Today.AddHours(13), 1, 2, 1);
        window.Find<ListBox>("ListViewShifts").SelectedItem = shift;
        window.Click("ButtonAddPersonToShift");
        var selector = window.Dialog<ShiftPersonSelector>();

        // The tick order, Ben before Anna, is kept in shift.Persons and in the row text.
        selector.Tick("CheckComboBoxPersonSelector", ben);
        selector.Tick("CheckComboBoxPersonSelector", anna);
        selector.Click("ButtonAddPersonsToShift");

        Assert.Equal([ben, anna], shift.Persons);
        Assert.Equal([shift], anna.Shifts);
        Assert.Equal("Ben; Anna; ", window.Find<ListBox>("ListViewShifts").RowTexts(0)[6]);
        // Row 1 is Ben, the second person added.
        Assert.Equal("Monday 1; ", window.Find<ListBox>("ListViewPersons").RowTexts(1)[3]);
    }
}
