/*
 * Avalonia application class: after the XAML is loaded, framework start-up creates the shared
 * AppService and, under a classic desktop lifetime, sets the shift planner main window.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using SelleRix.Service;
using SelleRix.View.MirovioShiftPlannerView;

namespace SelleRix;

public partial class App : Application
{
    /// <summary>
    /// The one instance every window reaches through Application.Current.
    /// </summary>
    public AppService AppService { get; private set; } = null!;

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Built before the main window, so it already exists when that window is constructed.
        AppService = new AppService();
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MirovioShiftPlannerMainWindow();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
