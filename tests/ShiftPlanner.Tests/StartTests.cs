/*
 * Headless UI tests that start the program as a user would. The first checks that the main window
 * has three tabs, that startup copies the Google API template into Data/, and that it creates an
 * empty token file. The second adds a person, a shift and a link between them, then closes the
 * window and restarts without deleting Data/, three times over: the record comes back, then a
 * removed link stays removed, then deleted records stay gone.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using SelleRix.Model;
using Xunit;

namespace ShiftPlanner.Tests;

public class StartTests
{
    [AvaloniaFact]
    public void Start_opens_main_window_and_copies_google_api_template()
    {
        var window = TestApp.Start();

        Assert.Equal(3, window.Find<TabControl>("TabControlRoot").ItemCount);
        Assert.Equal(File.ReadAllLines("Resources/templates/googleapi.txt"), File.ReadAllLines("Data/googleapi.txt"));
        Assert.Equal("", File.ReadAllText("Data/googleapitoken.txt"));
    }

    [AvaloniaFact]
    public void Closing_saves_persons_shifts_and_links_for_next_start()
    {
        // The default fresh start deletes Data/, so the single person loaded after the restart can
        // only come from this test.
        var window = TestApp.Start();
        var service = TestApp.App.AppService;
        // Hours go in as the text "16" and are loaded back as the number 16.
        var person = service.PersonService.AddNewPerson("Anna", "Berg", "16", "Random");
        var shift = service.ShiftService.AddShift("Monday", DateTime.Today.AddHours(9), DateTime.Today.AddHours(13), 1, 2, 1);
        service.PersonService.AddShiftToPerson(person, shift);
        window.Close();

        // Each start builds a new AppService, so the service reference must be read again after
        // every restart.
        window = TestApp.Start(fresh: false);
        service = TestApp.App.AppService;

        var loaded = Assert.Single(service.PersonService.GetPersonList());
        Assert.Equal(("Anna", "Berg", 16, "Random"), (loaded.FirstName, loaded.Surname, loaded.Hours, loaded.TimeSheetSource));
        var loadedShift = Assert.Single(loaded.Shifts);
        Assert.Equal("Monday 09:00 - 13:00", loadedShift.ToString());
        // Assert.Same shows that the link is restored to the one loaded person object on both
        // sides.
        Assert.Same(loaded, Assert.Single(loadedShift.Persons));
        Assert.Contains(loaded, service.PersonService.GetRandomTimeSheetList());
        Assert.Same(loaded, window.Find<ListBox>("ListViewPersons").Items[0]);

        service.PersonService.RemoveShiftFromPerson(loaded, loadedShift);
        window.Close();
        window = TestApp.Start(fresh: false);
        service = TestApp.App.AppService;
        Assert.Empty(Assert.Single(service.PersonService.GetPersonList()).Shifts);

        service.PersonService.DeletePerson(service.PersonService.GetPersonList()[0]);
        service.ShiftService.RemoveShift(service.ShiftService.GetShiftList()[0]);
        window.Close();
        TestApp.Start(fresh: false);
        Assert.Empty(TestApp.App.AppService.PersonService.GetPersonList());
        Assert.Empty(TestApp.App.AppService.ShiftService.GetShiftList());
    }
}
