/*
 * Headless tests that generate a year of timesheet workbooks and read them back with EPPlus. A
 * class fixture starts a web server on a free loopback port and points the program's holiday,
 * token and calendar URIs at it through environment variables. Each test restarts the program
 * fresh, can write Google key files, and rewrites the events file passed to the server. It then
 * adds persons, clicks generate, and pumps the UI thread until the progress bar settles. After
 * that it checks each month's workbook. All tests share Data/ and the events file, so they rely on
 * the disabled test parallelization.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Microsoft.AspNetCore.Builder;
using OfficeOpenXml;
using SelleRix.Model;
using SelleRix.View.ErrorView;
using SelleRix.View.MirovioShiftPlannerView;
using StandInServer;
using Xunit;

namespace ShiftPlanner.Tests;

/// <summary>
/// Runs the stand-in server on loopback for the timesheet tests and points the program at it.
/// </summary>
public sealed class StandInFixture : IAsyncLifetime
{
    /// <summary>
    /// Assigned in InitializeAsync; it stays null until the fixture is initialized.
    /// </summary>
    private WebApplication _server = null!;
    /// <summary>
    /// Resolved to an absolute path once, so the path given to the server and every later write by
    /// the tests name the same file.
    /// </summary>
    public string EventsFile { get; } = Path.GetFullPath("events.json");
    /// <summary>
    /// Read only after StartAsync, when the port 0 in the URL has been replaced by the port Kestrel
    /// actually bound.
    /// </summary>
    public string Address => _server.Urls.First();

    public async Task InitializeAsync()
    {
        // The file must exist before the server starts. It begins as an empty JSON array, and each
        // test then overwrites it.
        File.WriteAllText(EventsFile, "[]");
        _server = StandIn.Create(["--urls", "http://127.0.0.1:0", "--events", EventsFile]);
        await _server.StartAsync();
        // These URIs can only be set after the server has started, because they are built from its
        // bound address. The holiday URI ends at the query parameter, so a year is appended to it.
        Environment.SetEnvironmentVariable("HOLIDAY_API_URI", Address + "/api/?jahr=");
        Environment.SetEnvironmentVariable("GOOGLE_TOKEN_URI", Address + "/token");
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_URI", Address + "/calendar/v3/");
    }

    public async Task DisposeAsync() => await _server.StopAsync();
}

public class TimesheetTests(StandInFixture standIn) : IClassFixture<StandInFixture>
{
    private static readonly int Year = DateTime.Today.Year;
    private const string CalendarA = "shift-calendar-a@group.calendar.google.com";
    private const string CalendarB = "shift-calendar-b@group.calendar.google.com";

    /// <summary>
    /// Keys are written after TestApp.Start because a fresh start deletes Data/ and copies the
    /// template over googleapi.txt. Events are always rewritten, so with none given the file
    /// becomes "[]" and no earlier test's events leak in.
    /// </summary>
    private MirovioShiftPlannerMainWindow Start(bool googleKeys, params (string Calendar, string Summary, DateTime Start, int Hours)[] events)
    {
        var window = TestApp.Start();
        if (googleKeys)
        {
            File.WriteAllText("Data/googleapi.txt", "GoogleClientId=id\nGoogleClientSecret=secret\n");
            File.WriteAllText("Data/googleapitoken.txt", "refresh");
        }
        // Times use the sortable "s" format and the end is the start plus Hours. For example,
        // January 5 at 9:00 with 8 hours gives a start of T09:00:00 and an end of T17:00:00.
        File.WriteAllText(standIn.EventsFile, new JsonArray(events.Select(item => (JsonNode)new JsonObject
        {
            ["calendarId"] = item.Calendar, ["summary"] = item.Summary,
            ["start"] = item.Start.ToString("s"), ["end"] = item.Start.AddHours(item.Hours).ToString("s")
        }).ToArray()).ToJsonString());
        return window;
    }

    private static void Generate(Window window)
    {
        // The click starts generation while the test holds the UI thread. RunJobs lets queued
        // dispatcher work run until the bar stops being indeterminate, or until the 60-second
        // limit makes the final assert fail.
        window.Click("ButtonGenerateTimesheets");
        var progress = window.Find<ProgressBar>("ProgressbarCalculation");
        var end = DateTime.Now.AddSeconds(60);
        while (progress.IsIndeterminate && DateTime.Now < end)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
        Assert.False(progress.IsIndeterminate);
    }

    /// <summary>
    /// Returns an empty array when the person has no folder, so "nothing written" can be asserted
    /// without an exception.
    /// </summary>
    private static string[] Workbooks(string firstName) =>
        Directory.Exists($"Data/Output/Timesheets/{firstName}")
            ? Directory.GetFiles($"Data/Output/Timesheets/{firstName}").Select(Path.GetFileName).Order().ToArray()!
            : [];

    /// <summary>
    /// Day of month to (start, end, break) as the workbook of that month holds them.
    /// </summary>
    private static Dictionary<int, (string, string, string)> Entries(string firstName, int month)
    {
        // Month 3 opens "03 - " plus MonthsGerman[3], which is the "03 - März.xlsx" file read
        // later.
        using var package = new ExcelPackage(new FileInfo($"Data/Output/Timesheets/{firstName}/{month:D2} - {SelleRix.Util.Constants.MonthsGerman[month]}.xlsx"));
        var sheet = package.Workbook.Worksheets[0];
        // Day d sits in row 16 + d, so day 1 is row 17 and day 31 is row 47. Columns B, C and E
        // hold start, end and break as displayed text. Only days with a start value are kept.
        return Enumerable.Range(1, 31).Where(day => sheet.Cells[16 + day, 2].Value is not null).ToDictionary(day => day,
            day => (sheet.Cells[16 + day, 2].Text, sheet.Cells[16 + day, 3].Text, sheet.Cells[16 + day, 5].Text));
    }

    /// <summary>
    /// Subtracts one hour when the break cell has any text. For example, ("9:00", "17:00", "1:00")
    /// counts 7 hours and ("14:00", "16:00", "") counts 2.
    /// </summary>
    private static double Hours(IEnumerable<(string Start, string End, string Break)> entries) =>
        entries.Sum(entry => (TimeSpan.Parse(entry.End) - TimeSpan.Parse(entry.Start)).TotalHours - (entry.Break == "" ? 0 : 1));

    /// <summary>
    /// Asks the server directly for the current year's holidays and parses the "datum" field of
    /// each property value as a date.
    /// </summary>
    private async Task<List<DateTime>> Holidays() =>
        (await new HttpClient().GetFromJsonAsync<JsonObject>($"{standIn.Address}/api/?jahr={Year}&nur_land=HE"))!
            .Select(holiday => DateTime.Parse((string)holiday.Value!["datum"]!)).ToList();

    [AvaloniaFact]
    public async Task Random_persons_get_four_times_their_weekly_hours_on_working_days_each_month()
    {
        var window = Start(googleKeys: false);
        TestApp.App.AppService.PersonService.AddNewPerson("Rudi", "Rand", "5", "Random");
        var holidays = await Holidays();
        // Guards the weekend and holiday check below against an empty holiday list.
        Assert.Contains(new DateTime(Year, 12, 25), holidays);

        Generate(window);

        Assert.Equal(12, Workbooks("Rudi").Length);
        for (var month = 1; month <= 12; month++)
        {
            var entries = Entries("Rudi", month);
            // Five weekly hours times four gives 20 counted hours in every month.
            Assert.Equal(20, Hours(entries.Values));
            foreach (var date in entries.Keys.Select(day => new DateTime(Year, month, day)))
                Assert.False(date.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday || holidays.Contains(date), date.ToString("d"));
        }

        using var package = new ExcelPackage(new FileInfo("Data/Output/Timesheets/Rudi/03 - März.xlsx"));
        var sheet = package.Workbook.Worksheets[0];
        Assert.Equal(("Rand", "Rudi", "März", Year.ToString(), $"31.03.{Year}"),
            ((string)sheet.Cells["D4"].Value, (string)sheet.Cells["E4"].Value, (string)sheet.Cells["D10"].Value,
                (string)sheet.Cells["F10"].Value, (string)sheet.Cells["B52"].Value));
        // D17 is end minus start for day 1, F47 is that value minus the break for day 31, and F48
        // sums F17 to F47.
        Assert.Equal(("SUM(C17-B17)", "SUM(D47-E47)", "SUM(F17:F47)"),
            (sheet.Cells["D17"].Formula, sheet.Cells["F47"].Formula, sheet.Cells["F48"].Formula));
    }

    [AvaloniaFact]
    public void Google_persons_get_exactly_their_calendar_events_of_each_month()
    {
        // Events from both calendars count. "Gina, Tom" belongs to Gina too, while the "Tom"-only
        // event on January 7 must not appear. The weekly hours of 10 play no part here.
        var window = Start(googleKeys: true,
            (CalendarA, "Gina", new DateTime(Year, 1, 5, 9, 0, 0), 8),
            (CalendarB, "Gina, Tom", new DateTime(Year, 1, 6, 14, 0, 0), 2),
            (CalendarA, "Tom", new DateTime(Year, 1, 7, 9, 0, 0), 4),
            (CalendarB, "Gina", new DateTime(Year, 2, 2, 9, 30, 0), 4));
        TestApp.App.AppService.PersonService.AddNewPerson("Gina", "Kal", "10", "Google");

        Generate(window);

        Assert.Equal(12, Workbooks("Gina").Length);
        Assert.Equal(new Dictionary<int, (string, string, string)> { [5] = ("9:00", "17:00", "1:00"), [6] = ("14:00", "16:00", "") },
            Entries("Gina", 1));
        Assert.Equal(new Dictionary<int, (string, string, string)> { [2] = ("9:30", "13:30", "") }, Entries("Gina", 2));
        // March has no events, yet the workbook still exists, as the count of 12 shows, with no
        // rows in it.
        Assert.Empty(Entries("Gina", 3));
    }

    [AvaloniaFact]
    public async Task RandomGoogle_persons_get_their_events_trimmed_or_topped_up_to_four_times_their_weekly_hours()
    {
        // Rosa has an hour on every working day of a month but its last, which is a working day;
        // the top-up for her weekly hours fills exactly that last day.
        var holidays = await Holidays();
        bool Working(DateTime date) => date.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday) && !holidays.Contains(date);
        // The latest month of the year whose last day is a working day.
        var lastDay = Enumerable.Range(1, 12).Select(month => new DateTime(Year, month, DateTime.DaysInMonth(Year, month))).Last(Working);
        var daysBefore = Enumerable.Range(1, lastDay.Day - 1).Select(day => new DateTime(Year, lastDay.Month, day)).Where(Working).ToList();
        // For example, 22 working days before that day give 22 one-hour events. Weekly hours are
        // then 22 / 4 + 1 = 6, so the target is 24 hours. The 2 missing hours can only go on the
        // last day, the one working day left without an event.
        var window = Start(googleKeys: true, daysBefore
            .Select((day, index) => (CalendarB, "Rosa", day.AddHours(9), index == 0 && daysBefore.Count % 4 == 1 ? 2 : 1))
            .Concat([
                (CalendarA, "Rita", new DateTime(Year, 1, 5, 9, 0, 0), 8),
                (CalendarA, "Rita", new DateTime(Year, 1, 6, 9, 0, 0), 8),
                (CalendarA, "Rita", new DateTime(Year, 1, 7, 9, 0, 0), 8),
                (CalendarA, "Rita", new DateTime(Year, 2, 3, 9, 0, 0), 8)]).ToArray());
        // January holds three 8-hour events, worth 21 counted hours against a target of 20. Days 5
        // and 6 are kept whole, day 7 is dropped, and other working days make up the rest.
        TestApp.App.AppService.PersonService.AddNewPerson("Rita", "Mix", "5", "RandomGoogle");
        TestApp.App.AppService.PersonService.AddNewPerson("Rosa", "Mix", (daysBefore.Count / 4 + 1).ToString(), "RandomGoogle");

        Generate(window);

        Assert.Equal(12, Workbooks("Rita").Length);
        for (var month = 1; month <= 12; month++)
            Assert.Equal(20, Hours(Entries("Rita", month).Values));
        var january = Entries("Rita", 1);
        Assert.Equal(("9:00", "17:00", "1:00"), january[5]);
        Assert.Equal(("9:00", "17:00", "1:00"), january[6]);
        Assert.DoesNotContain(7, january.Keys);
        Assert.Equal(("9:00", "17:00", "1:00"), Entries("Rita", 2)[3]);
        var rosa = Entries("Rosa", lastDay.Month);
        Assert.Equal(4 * (daysBefore.Count / 4 + 1), Hours(rosa.Values));
        Assert.Contains(lastDay.Day, rosa.Keys);
    }

    [AvaloniaFact]
    public void Without_google_keys_google_persons_get_no_workbook_and_random_persons_still_do()
    {
        // Data/googleapi.txt keeps the copied template here, so the Google person gets no workbook
        // while the Random person still gets all 12.
        var window = Start(googleKeys: false, (CalendarA, "Gina", new DateTime(Year, 1, 5, 9, 0, 0), 8));
        TestApp.App.AppService.PersonService.AddNewPerson("Gina", "Kal", "10", "Google");
        TestApp.App.AppService.PersonService.AddNewPerson("Rudi", "Rand", "5", "Random");

        Generate(window);

        Assert.Empty(Workbooks("Gina"));
        Assert.Equal(12, Workbooks("Rudi").Length);
    }

    [AvaloniaFact]
    public void A_locked_file_among_the_timesheets_shows_general_error_and_writes_nothing()
    {
        var window = Start(googleKeys: false);
        TestApp.App.AppService.PersonService.AddNewPerson("Rudi", "Rand", "5", "Random");
        Directory.CreateDirectory("Data/Output/Timesheets");
        // FileShare.None holds this file exclusively open in the output folder for as long as the
        // stream lives.
        using var locked = new FileStream("Data/Output/Timesheets/open.xlsx", FileMode.Create, FileAccess.ReadWrite, FileShare.None);

        Generate(window);

        Assert.Equal("There was an error exporting the timesheets.",
            window.Dialog<GeneralError>().Find<TextBlock>("TextBlockErrorText").Text);
        // The error leaves no workbook at all for the person, not even for months before the
        // failure.
        Assert.Empty(Workbooks("Rudi"));

        locked.Dispose();
        Generate(window);
        using var lockedSheet = new FileStream("Data/Output/Timesheets/Rudi/01 - Januar.xlsx", FileMode.Open, FileAccess.ReadWrite, FileShare.None);
        Generate(window);
        // The successful run in between adds no dialog, so exactly two error windows exist. Dialog
        // takes the last one, which is the one from the locked January workbook.
        Assert.Equal(2, window.OwnedWindows.OfType<GeneralError>().Count());
        Assert.Equal("There was an error exporting the timesheets.",
            window.Dialog<GeneralError>().Find<TextBlock>("TextBlockErrorText").Text);
    }
}
