using Avalonia;
using Avalonia.Headless;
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
}
