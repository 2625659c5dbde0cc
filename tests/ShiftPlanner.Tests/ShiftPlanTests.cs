/*
 * Headless UI tests of plan calculation, filtering and image output, most built on one fixture of
 * three persons and two shifts each weekday that yields 55 plans. Helpers press the start button
 * and pump the dispatcher until the list matches the service. They fill the filter dialog by
 * control name and read the filter bar, where each applied filter has its own element with an undo
 * button. Every expected filter count follows from how the 55 plans split.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using SelleRix.Model;
using SelleRix.View.FilterView;
using SelleRix.View.MirovioControls;
using SelleRix.View.MirovioShiftPlannerView;
using SelleRix.View.ShiftPlanView;
using Xunit;

namespace ShiftPlanner.Tests;

public class ShiftPlanTests
{
    /// <summary>
    /// Every weekday: shift 1 (4 h, one or two of Anna, Ben, Cara) and shift 2 (2 h, Anna or Ben).
    /// Anna 10 h, Ben 4 h and Cara 20 h a week allow exactly 55 plans.
    /// </summary>
    private static MirovioShiftPlannerMainWindow StartWithPlans()
    {
        var window = TestApp.Start();
        var service = TestApp.App.AppService;
        var persons = new[] { ("Anna", "10"), ("Ben", "4"), ("Cara", "20") }
            .Select(person => service.PersonService.AddNewPerson(person.Item1, "X", person.Item2, "Random")).ToList();
        // How the 55 plans split: Cara's 20 h fill every shift 1. Either Ben takes one shift 1 and
        // Anna all five shift 2 slots (5 plans, with Anna never beside Cara), or Ben takes two
        // shift 2 slots and Anna the other three plus one shift 1 next to Cara (10 × 5 = 50
        // plans).
        foreach (var day in new[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday" })
        {
            // AddShift takes the shift number, then the most and the fewest persons, so shift 1
            // holds one or two persons and shift 2 exactly one.
            var first = service.ShiftService.AddShift(day, DateTime.Today.AddHours(9), DateTime.Today.AddHours(13), 1, 2, 1);
            service.ShiftService.AddPersonsToShift(first, persons);
            var second = service.ShiftService.AddShift(day, DateTime.Today.AddHours(14), DateTime.Today.AddHours(16), 2, 1, 1);
            service.ShiftService.AddPersonsToShift(second, persons.Take(2));
        }
        window.Find<TabControl>("TabControlRoot").SelectedIndex = 2;
        Calculate(window);
        return window;
    }

    private static void Calculate(MirovioShiftPlannerMainWindow window)
    {
        window.Click("ButtonStartCalculation");
        WaitForCalculation(window);
    }

    private static void WaitForCalculation(MirovioShiftPlannerMainWindow window)
    {
        // Polls for up to 60 s until the filter button is enabled again and the list shows as many
        // plans as the service holds; on timeout it simply returns, and the asserts report the
        // state.
        var end = DateTime.Now.AddSeconds(60);
        while ((!window.Find<Button>("ButtonFilterShiftPlans").IsEnabled
                || Plans(window).Count != TestApp.App.AppService.ShiftPlanService.GetShiftPlans().Count)
               && DateTime.Now < end)
        {
            // Runs queued UI work so updates reach the controls between polls.
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
    }

    private static void Pump(TimeSpan time)
    {
        var end = DateTime.Now + time;
        while (DateTime.Now < end)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
    }

    private static List<ShiftPlan> Plans(Window window)
    {
        // Runs queued UI work first so the list reflects the latest updates.
        Dispatcher.UIThread.RunJobs();
        return window.Find<ListBox>("ListViewShiftPlans").Items.Cast<ShiftPlan>().ToList();
    }

    private static List<FilterElement> FilterBar(Window window) =>
        window.Find<WrapPanel>("StackPanelFilterList").Children.Cast<FilterElement>().ToList();

    private static void ApplyFilter(Window window, string filter, string persons, string hours = "", int shift1 = -1,
        int shift2 = -1, string maxDays = "")
    {
        var personList = TestApp.App.AppService.PersonService.GetPersonList();
        window.Click("ButtonFilterShiftPlans");
        var selector = window.Dialog<FilterSelector>();
        selector.Find<ComboBox>("ComboBoxFilters").SelectedItem = filter;
        foreach (var name in persons.Split(','))
            selector.Tick("CheckComboBoxPersonSelector", personList.Single(person => person.FirstName == name));
        // Cara is always ticked as the parameter person, whatever the filter.
        selector.Tick("CheckComboBoxPersonParameterSelector", personList.Single(person => person.FirstName == "Cara"));
        selector.Find<TextBox>("TextBoxHoursInRow").Text = hours;
        // An index of -1 or empty text leaves a field unset.
        selector.Find<ComboBox>("ComboBoxShift1").SelectedIndex = shift1;
        selector.Find<ComboBox>("ComboBoxShift2").SelectedIndex = shift2;
        selector.Find<TextBox>("TextBoxMaxDays").Text = maxDays;
        selector.Click("ButtonApplyFilter");
        selector.Close();
        Dispatcher.UIThread.RunJobs();
    }

    private static void Undo(FilterElement element) => element.Click("ButtonRemoveFilter");

    [AvaloniaFact]
    public void Calculation_lists_every_plan_that_meets_each_persons_hours_and_a_second_press_stops_it()
    {
        var window = StartWithPlans();

        var plans = Plans(window);
        // Distinct catches any plan that is listed twice.
        Assert.Equal(55, plans.Distinct().Count());
        foreach (var plan in plans)
        {
            Assert.Equal(5, plan.Shifts.Count);
            // Each entry is one day with up to three shift slots; OfType drops the empty ones.
            var shifts = plan.Shifts.SelectMany(day => new[] { day.Item1, day.Item2, day.Item3 }).OfType<Shift>().ToList();
            // Every plan must give each person exactly their weekly hours.
            foreach (var person in TestApp.App.AppService.PersonService.GetPersonList())
                Assert.Equal(person.Hours, shifts.Where(shift => shift.Persons.Contains(person)).Sum(shift => shift.Duration));
        }

        // Pressed while idle, the button starts a new run and its label turns to Stop; the next
        // press stops it, so the list may then hold any part of the 55.
        window.Click("ButtonStartCalculation");
        Assert.Equal("Stop calculation", window.Find<Button>("ButtonStartCalculation").Content);
        window.Click("ButtonStartCalculation");
        WaitForCalculation(window);
        Assert.Equal("Start calculation", window.Find<Button>("ButtonStartCalculation").Content);
        Assert.True(Plans(window).Count <= 55);
    }

    [AvaloniaFact]
    public void Stopping_and_starting_again_keeps_the_new_run_going_until_it_is_stopped()
    {
        var window = TestApp.Start();
        var service = TestApp.App.AppService;
        // With 1 h per person and only 4 h shifts, no sum of shifts meets anyone's hours, so no
        // plan can be listed and only the button label shows whether a run is active.
        var persons = new[] { "Anna", "Ben", "Cara" }
            .Select(name => service.PersonService.AddNewPerson(name, "X", "1", "Random")).ToList();
        foreach (var day in new[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday" })
            for (var number = 1; number <= 2; number++)
                service.ShiftService.AddPersonsToShift(
                    service.ShiftService.AddShift(day, DateTime.Today.AddHours(9), DateTime.Today.AddHours(13), number, 2, 1), persons);
        window.Find<TabControl>("TabControlRoot").SelectedIndex = 2;

        window.Click("ButtonStartCalculation");
        Pump(TimeSpan.FromSeconds(0.5));
        // Stop and start back to back: after a second of pumping, the new run must still be
        // active, so the end of the stopped run must not reset the button.
        window.Click("ButtonStartCalculation");
        window.Click("ButtonStartCalculation");
        Pump(TimeSpan.FromSeconds(1));

        Assert.Equal("Stop calculation", window.Find<Button>("ButtonStartCalculation").Content);
        window.Click("ButtonStartCalculation");
        WaitForCalculation(window);
        Assert.Equal("Start calculation", window.Find<Button>("ButtonStartCalculation").Content);
    }

    [AvaloniaFact]
    public void Calculation_plans_a_week_with_shifts_on_fewer_days_in_weekday_order()
    {
        var window = TestApp.Start();
        var service = TestApp.App.AppService;
        // Anna's 8 h need both 4 h shifts, so exactly one plan exists.
        var anna = service.PersonService.AddNewPerson("Anna", "X", "8", "Random");
        // Tuesday is added before Monday, yet the plan must list Monday first.
        foreach (var day in new[] { "Tuesday", "Monday" })
            service.ShiftService.AddPersonsToShift(
                service.ShiftService.AddShift(day, DateTime.Today.AddHours(9), DateTime.Today.AddHours(13), 1, 1, 1), [anna]);
        window.Find<TabControl>("TabControlRoot").SelectedIndex = 2;

        Calculate(window);

        var plan = Assert.Single(Plans(window));
        // The plan has an entry for each weekday, although only two days have shifts.
        Assert.Equal(5, plan.Shifts.Count);
        Assert.Equal(["Monday", "Tuesday"], plan.Shifts.Take(2).Select(day => day.Item1.Day));
    }

    /// <summary>
    /// Expected removals: no day gives Anna more than 4 + 2 h, so 10 h in a row removes all 55;
    /// Anna works at least three days in every plan, so MaxDays 1 removes all; WithPersons drops
    /// the 5 plans where Anna never shares a shift with Cara, and WithoutPersons drops the 50 where
    /// she does.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("MinHoursInRow", "Anna", "10", -1, -1, "", 55)]
    [InlineData("IfShiftThenShift", "Anna", "", 0, 1, "", 20)]
    [InlineData("IfShiftThenShift", "Anna", "", -1, -1, "", 0)]
    [InlineData("MaxDays", "Anna,Ben", "", -1, -1, "1", 55)]
    [InlineData("FilterPersonWithPersons", "Anna", "", -1, -1, "", 5)]
    [InlineData("FilterPersonWithoutPersons", "Anna", "", -1, -1, "", 50)]
    public void Each_filter_removes_the_plans_that_break_its_rule_and_its_undo_puts_them_back(string filter,
        string persons, string hours, int shift1, int shift2, string maxDays, int removed)
    {
        var window = StartWithPlans();

        // For IfShiftThenShift with shifts 1 and 2, the 20 removed plans are those where Anna's
        // shift 1 day is one of Ben's two shift 2 days (10 Ben pairs × 2 days); with no shifts
        // chosen, nothing is removed.
        ApplyFilter(window, filter, persons, hours, shift1, shift2, maxDays);

        Assert.Equal(55 - removed, Plans(window).Count);
        var element = Assert.Single(FilterBar(window));
        Undo(element);
        // After the undo, each plan is back exactly once.
        Assert.Equal(55, Plans(window).Distinct().Count());
        Assert.Equal(55, Plans(window).Count);
        Assert.Empty(FilterBar(window));
    }

    [AvaloniaFact]
    public void Undo_puts_back_only_plans_that_no_other_filter_holds()
    {
        var window = StartWithPlans();
        // The first filter removes 20 plans and MaxDays 3 removes 25 (Anna on four or five days);
        // the 20 lie within the 25, which leaves 30.
        ApplyFilter(window, "IfShiftThenShift", "Anna", shift1: 0, shift2: 1);
        ApplyFilter(window, "MaxDays", "Anna", maxDays: "3");
        Assert.Equal(30, Plans(window).Count);

        // Undoing MaxDays brings back only the 5 five-day plans that no other filter removed,
        // giving 35.
        Undo(FilterBar(window)[1]);

        Assert.Equal(35, Plans(window).Count);
        Assert.Single(FilterBar(window));
    }

    [AvaloniaFact]
    public void Reset_all_filters_brings_back_every_plan_and_later_filters_still_show()
    {
        var window = StartWithPlans();
        ApplyFilter(window, "IfShiftThenShift", "Anna", shift1: 0, shift2: 1);

        window.Click("ButtonResetAllFilters");
        Assert.Equal(55, Plans(window).Count);
        Assert.Empty(FilterBar(window));

        ApplyFilter(window, "MaxDays", "Anna", maxDays: "3");
        Assert.Equal(30, Plans(window).Count);
        Undo(Assert.Single(FilterBar(window)));
        Assert.Equal(55, Plans(window).Count);
        Assert.Empty(FilterBar(window));

        // A new calculation lists the 55 again, not twice over.
        Calculate(window);
        Assert.Equal(55, Plans(window).Count);
    }

    [AvaloniaFact]
    public void Shift_plan_viewer_lists_and_draws_the_plan_and_saves_it()
    {
        var window = StartWithPlans();
        var plan = Plans(window)[0];
        window.Find<ListBox>("ListViewShiftPlans").SelectedItem = plan;

        window.Click("ButtonOpenShiftPlan");
        var viewer = window.Dialog<ShiftPlanViewer>();

        var rows = viewer.Find<ListBox>("ListViewShifts").Items.Cast<string>().ToList();
        // Ten rows: two shifts on each of five days.
        Assert.Equal(10, rows.Count);
        Assert.StartsWith("Monday 09:00 - 13:00 (", rows[0]);
        Assert.Equal(new Avalonia.PixelSize(1000, 850), ((Bitmap)viewer.Find<Image>("ImageView").Source!).PixelSize);
        viewer.Click("ButtonSaveShiftPlan");
        // Saving writes exactly one ShiftPlan_*.png into each font's folder; the two images must
        // differ, so the font changes the drawing.
        var saved = new[] { "Emblem.ttf", "Roboto.ttf" }
            .Select(font => File.ReadAllBytes(Assert.Single(Directory.GetFiles($"Data/Output/ShiftPlans/{font}", "ShiftPlan_*.png"))))
            .ToList();
        Assert.NotEqual(saved[0], saved[1]);
    }

    [AvaloniaFact]
    public void Save_all_shift_plans_writes_a_png_per_plan_in_each_font()
    {
        var window = StartWithPlans();
        // This filter leaves the 5 plans where Anna never shares a shift with Cara.
        ApplyFilter(window, "FilterPersonWithoutPersons", "Anna");

        window.Click("ButtonSaveShiftPlans");

        foreach (var font in new[] { "Emblem.ttf", "Roboto.ttf" })
        {
            var files = Directory.GetFiles($"Data/Output/ShiftPlans/{font}", "*.png");
            Assert.Equal(5, files.Length);
            // Each file must begin with the first four bytes of the PNG signature.
            Assert.All(files, file => Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(file)[..4]));
        }
    }
}
