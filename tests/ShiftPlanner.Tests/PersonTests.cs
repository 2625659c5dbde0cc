/*
 * Headless UI tests of the person workflow: each test opens the main window through TestApp.Start,
 * fills the person dialogs by control name, then checks the PersonService lists, the links between
 * persons and shifts, and the text of list rows. The Single and Empty asserts need Start to supply
 * a service with no persons or shifts.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using SelleRix.View.ErrorView;
using SelleRix.View.PersonView;
using Xunit;

namespace ShiftPlanner.Tests;

public class PersonTests
{
    [AvaloniaFact]
    public void Add_new_person_takes_only_digits_as_hours_and_shows_the_person()
    {
        var window = TestApp.Start();
        window.Click("ButtonAddPerson");
        var creator = window.Dialog<PersonCreator>();
        creator.Find<TextBox>("TextBoxName").Text = "Anna";
        creator.Find<TextBox>("TextBoxSurname").Text = "Berg";
        // Index 1 of the source box is the Google timesheet source, as the assert below shows.
        creator.Find<ComboBox>("ComboBoxTimeSheetSource").SelectedIndex = 1;
        creator.Find<TextBox>("TextBoxHours").Focus();
        // Typed key by key: the x is dropped, so the box ends up holding 10.
        foreach (var key in "1x0")
            creator.KeyTextInput(key.ToString());
        Assert.Equal("10", creator.Find<TextBox>("TextBoxHours").Text);

        creator.Click("ButtonCreatePerson");

        var person = Assert.Single(TestApp.App.AppService.PersonService.GetPersonList());
        Assert.Equal(("Anna", "Berg", 10, "Google"), (person.FirstName, person.Surname, person.Hours, person.TimeSheetSource));
        // The Google source also files the person in the Google timesheet list.
        Assert.Contains(person, TestApp.App.AppService.PersonService.GetGoogleTimeSheetList());
        // Row cells are first name, hours, source and the shifts column, which is empty for a new
        // person; the surname is not shown.
        Assert.Equal(new[] { "Anna", "10", "Google", "" }, window.Find<ListBox>("ListViewPersons").RowTexts(0));
        Assert.False(creator.IsVisible);
    }

    [AvaloniaFact]
    public void Add_new_person_with_an_empty_field_shows_no_input_error_and_adds_nobody()
    {
        var window = TestApp.Start();
        window.Click("ButtonAddPerson");
        var creator = window.Dialog<PersonCreator>();
        creator.Find<TextBox>("TextBoxName").Text = "Anna";
        creator.Find<TextBox>("TextBoxHours").Text = "10";
        // The surname stays empty, and that is the missing field.
        creator.Find<ComboBox>("ComboBoxTimeSheetSource").SelectedIndex = 0;

        creator.Click("ButtonCreatePerson");

        Assert.True(creator.Dialog<NoInputError>().IsVisible);
        // The error dialog opens over the creator, which stays open so the input can be completed.
        Assert.True(creator.IsVisible);
        Assert.Empty(TestApp.App.AppService.PersonService.GetPersonList());
    }

    [AvaloniaFact]
    public void Edit_person_changes_the_selected_person_and_its_timesheet_group()
    {
        var window = TestApp.Start();
        var service = TestApp.App.AppService.PersonService;
        // Added through the service rather than the creator dialog; hours are passed as text.
        var person = service.AddNewPerson("Anna", "Berg", "10", "Random");
        window.Find<ListBox>("ListViewPersons").SelectedItem = person;
        window.Click("ButtonEditPerson");
        var editor = window.Dialog<PersonEditor>();
        Assert.Equal("10", editor.Find<TextBox>("TextBoxHours").Text);
        editor.Find<TextBox>("TextBoxName").Text = "Anne";
        editor.Find<TextBox>("TextBoxHours").Text = "12";
        // Index 2 is RandomGoogle, so the person must move from the Random list to the
        // RandomGoogle list.
        editor.Find<ComboBox>("ComboBoxTimeSheetSource").SelectedIndex = 2;

        editor.Click("ButtonEditPerson");

        Assert.Equal(("Anne", 12, "RandomGoogle"), (person.FirstName, person.Hours, person.TimeSheetSource));
        Assert.Equal([person], service.GetRandomGoogleTimeSheetList());
        Assert.Empty(service.GetRandomTimeSheetList());
        Assert.Equal(new[] { "Anne", "12", "RandomGoogle", "" }, window.Find<ListBox>("ListViewPersons").RowTexts(0));

        // The person is still selected, so the second edit opens on the same person.
        window.Click("ButtonEditPerson");
        editor = window.Dialog<PersonEditor>();
        editor.Find<TextBox>("TextBoxName").Text = "Anna";
        // Choosing the same source again must not put the person into its list a second time.
        editor.Find<ComboBox>("ComboBoxTimeSheetSource").SelectedIndex = 2;
        editor.Click("ButtonEditPerson");
        Assert.Equal([person], service.GetRandomGoogleTimeSheetList());
    }

    [AvaloniaFact]
    public void Delete_person_asks_first_and_unlinks_the_person_from_its_shifts()
    {
        var window = TestApp.Start();
        var service = TestApp.App.AppService;
        var person = service.PersonService.AddNewPerson("Anna", "Berg", "10", "Random");
        var shift = service.ShiftService.AddShift("Monday", DateTime.Today.AddHours(9), DateTime.Today.AddHours(13), 1, 2, 1);
        service.PersonService.AddShiftToPerson(person, shift);
        // Column 6 of a shift row lists its persons, each followed by a semicolon and a space.
        Assert.Equal("Anna; ", window.Find<ListBox>("ListViewShifts").RowTexts(0)[6]);
        window.Find<TabControl>("TabControlRoot").SelectedIndex = 0;
        window.Find<ListBox>("ListViewPersons").SelectedItem = person;

        window.Click("ButtonDeletePerson");
        window.Dialog<AreYouSure>().Click("ButtonCancel");
        Assert.Contains(person, service.PersonService.GetPersonList());

        window.Click("ButtonDeletePerson");
        window.Dialog<AreYouSure>().Click("ButtonAccept");
        // Accept removes the person from the person list, from its timesheet list and from the
        // shift, and the shift row's persons column empties.
        Assert.Empty(service.PersonService.GetPersonList());
        Assert.Empty(service.PersonService.GetRandomTimeSheetList());
        Assert.Empty(shift.Persons);
        Assert.Equal("", window.Find<ListBox>("ListViewShifts").RowTexts(0)[6]);
    }

    [AvaloniaFact]
    public void Select_shifts_for_person_links_both_sides()
    {
        var window = TestApp.Start();
        var service = TestApp.App.AppService;
        var person = service.PersonService.AddNewPerson("Anna", "Berg", "10", "Random");
        var monday = service.ShiftService.AddShift("Monday", DateTime.Today.AddHours(9), DateTime.Today.AddHours(13), 1, 2, 1);
        var tuesday = service.ShiftService.AddShift("Tuesday", DateTime.Today.AddHours(14), DateTime.Today.AddHours(16), 2, 2, 1);
        service.PersonService.AddShiftToPerson(person, monday);
        window.Find<ListBox>("ListViewPersons").SelectedItem = person;
        window.Click("ButtonAddShiftToPerson");
        var selector = window.Dialog<PersonShiftSelector>();

        // Only Tuesday is ticked, although Monday was linked before.
        selector.Tick("CheckComboBoxShiftSelector", tuesday);
        selector.Click("ButtonAddShiftsToPerson");

        // The selection replaces the person's shifts: Monday loses the link on both sides and
        // Tuesday gains it on both.
        Assert.Equal([tuesday], person.Shifts);
        Assert.Equal([person], tuesday.Persons);
        Assert.Empty(monday.Persons);
        // Column 3 of a person row shows the day and shift number of each linked shift.
        Assert.Equal("Tuesday 2; ", window.Find<ListBox>("ListViewPersons").RowTexts(0)[3]);
        Assert.Equal("Anna; ", window.Find<ListBox>("ListViewShifts").RowTexts(1)[6]);
    }
}
