using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SelleRix;
using SelleRix.View.MirovioShiftPlannerView;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(ShiftPlanner.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShiftPlanner.Tests;

public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    /// <summary>
    /// Starts the program again as it starts for a user: a new AppService that loads Data/, then
    /// the main window. With fresh set, Data/ is removed first.
    /// </summary>
    public static MirovioShiftPlannerMainWindow Start(bool fresh = true)
    {
        if (fresh && Directory.Exists("Data"))
            Directory.Delete("Data", true);
        Application.Current!.OnFrameworkInitializationCompleted();
        var window = new MirovioShiftPlannerMainWindow();
        window.Show();
        return window;
    }

    public static App App => (App)Application.Current!;

    public static T Find<T>(this Control root, string name) where T : Control => root.FindControl<T>(name)!;

    public static void Click(this Control root, string buttonName) =>
        root.Find<Button>(buttonName).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    public static T Dialog<T>(this Window owner) where T : Window => owner.OwnedWindows.OfType<T>().Last();

    /// <summary>
    /// Ticks the item in a CheckComboBox the way a user does, through its own check box.
    /// </summary>
    public static void Tick(this Control root, string checkComboBoxName, object item) =>
        root.Find<Control>(checkComboBoxName).Find<ComboBox>("ThisCheckComboBox").Items.OfType<CheckBox>()
            .Single(checkBox => checkBox.Content == item).IsChecked = true;

    /// <summary>
    /// The texts that a list row shows on screen.
    /// </summary>
    public static string[] RowTexts(this ListBox list, int index)
    {
        if (list.Parent is TabItem tab)
            tab.IsSelected = true;
        Dispatcher.UIThread.RunJobs();
        list.UpdateLayout();
        return list.ContainerFromIndex(index)!.GetVisualDescendants().OfType<TextBlock>()
            .Select(textBlock => textBlock.Text ?? "").ToArray();
    }
}
