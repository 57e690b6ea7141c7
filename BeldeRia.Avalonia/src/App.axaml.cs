/*
 * Configures the Avalonia application and starts its main window. The constructor hooks
 * process-wide handlers that append unhandled and unobserved task exceptions to a crash log.
 * Initialize loads the XAML markup, and if that load fails it rebuilds the same theme, converters
 * and styles in code. OnFrameworkInitializationCompleted then builds the dependency-injection
 * container, constructs the language and theme services up front, and, under a desktop lifetime,
 * creates the main window bound to the shell view model and gives it to the notification service
 * as its host.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using BeldeRia.Avalonia.Converters;
using BeldeRia.Avalonia.Resources;
using BeldeRia.Avalonia.Services;
using BeldeRia.Avalonia.Views;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Services;
using BeldeRia.Core.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace BeldeRia.Avalonia;

public class App : Application
{
    /// <summary>
    /// Stays null until OnFrameworkInitializationCompleted builds the container, so anything
    /// reading it earlier gets null.
    /// </summary>
    public IServiceProvider? Services { get; private set; }

    public App()
    {
        // Registered in the constructor so that failures during XAML loading and service setup are
        // logged too; if ExceptionObject is not an Exception, the logged exception is null.
        AppDomain.CurrentDomain.UnhandledException += static (_, e) =>
            WriteCrashLog("AppDomain.CurrentDomain.UnhandledException", e.ExceptionObject as Exception);
        TaskScheduler.UnobservedTaskException += static (_, e) =>
        {
            WriteCrashLog("TaskScheduler.UnobservedTaskException", e.Exception);
            // Marks the exception as observed once it has been written to the log.
            e.SetObserved();
        };
    }

    public override void Initialize()
    {
        try
        {
            AvaloniaXamlLoader.Load(this);
        }
        catch (XamlLoadException)
        {
            // Only a XamlLoadException leads to the code fallback; any other exception from
            // loading propagates.
            InitializeFallbackResources();
        }
    }

    private void InitializeFallbackResources()
    {
        // Mirrors App.axaml: the dark variant, the same four converter keys, then the merged
        // dictionaries and styles in the same order.
        RequestedThemeVariant = ThemeVariant.Dark;
        // Assigning a fresh ResourceDictionary here is what lets AddMergedResource find a
        // ResourceDictionary to merge into.
        Resources = new ResourceDictionary
        {
            ["ErrorColorConverter"] = new ErrorColorConverter(),
            ["ImagePreviewConverter"] = new ImagePreviewConverter(),
            ["PdfPreviewConverter"] = new PdfPreviewConverter(),
            ["StringToBrushConverter"] = new StringToBrushConverter()
        };

        AddMergedResource("avares://BeldeRia/Resources/Brushes.axaml");
        AddMergedResource("avares://BeldeRia/Resources/Spacing.axaml");

        // The Fluent theme goes in before the application styles, so the later styles override its
        // defaults.
        Styles.Add(new FluentTheme());
        AddStyle("avares://BeldeRia/Resources/Typography.axaml");
        AddStyle("avares://BeldeRia/Resources/Buttons.axaml");
        AddStyle("avares://BeldeRia/Resources/Cards.axaml");
        AddStyle("avares://BeldeRia/Resources/Inputs.axaml");
        AddStyle("avares://BeldeRia/Resources/Navigation.axaml");
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Both calls run before the container is built, ahead of any service construction.
        SyncfusionBootstrapper.Register();
        AppStoragePaths.EnsureMigrated();

        var collection = new ServiceCollection();
        collection.AddSingleton<AppPreferencesService>();
        collection.AddSingleton<ILanguageService, LanguageService>();
        collection.AddSingleton<PdfService>();
        collection.AddSingleton<IGhostscriptService, GhostscriptService>();
        collection.AddSingleton<RapidOcrSearchablePdfOcrEngine>();
        collection.AddSingleton<SyncfusionSearchablePdfOcrEngine>();
        collection.AddSingleton<ISearchablePdfOcrEngine, CompositeSearchablePdfOcrEngine>();
        collection.AddSingleton<SmartOcrPipelineService>();
        // The factory runs on first resolution, and the container then keeps returning the
        // instance that Current held at that moment.
        collection.AddSingleton(_ => LicenseService.Current);
        collection.AddSingleton(_ => FreemiumPolicyService.Current);
        collection.AddSingleton(_ => AppBusyState.Current);
        collection.AddSingleton<INavigationService, NavigationService>();
        collection.AddSingleton<IDialogService, DialogService>();
        collection.AddSingleton<IFilePickerService, FilePickerService>();
        collection.AddSingleton<INotificationService, NotificationService>();
        collection.AddSingleton<IThemeService, ThemeService>();
        collection.AddSingleton<IPdfPreviewRenderer, PdfiumPreviewRenderer>();

        // The shell lives for the whole app, while each tool view model is transient, so every
        // resolution yields a fresh instance with no state carried over.
        collection.AddSingleton<ShellViewModel>();
        collection.AddTransient<HomeViewModel>();
        collection.AddTransient<MergeViewModel>();
        collection.AddTransient<SplitViewModel>();
        collection.AddTransient<ReorderViewModel>();
        collection.AddTransient<RemovePagesViewModel>();
        collection.AddTransient<RotateViewModel>();
        collection.AddTransient<OptimizeViewModel>();
        collection.AddTransient<ConvertViewModel>();
        collection.AddTransient<ImagesViewModel>();
        collection.AddTransient<ImageOcrViewModel>();
        collection.AddTransient<ExtractImagesViewModel>();
        collection.AddTransient<PageNumberViewModel>();
        collection.AddTransient<WatermarkViewModel>();
        collection.AddTransient<SecurityViewModel>();
        collection.AddTransient<MetadataViewModel>();
        collection.AddTransient<ActivationViewModel>();
        collection.AddTransient<SettingsViewModel>();

        Services = collection.BuildServiceProvider();
        // Resolving these two forces their singletons to be constructed now instead of on first
        // use; the returned instances are discarded.
        _ = Services.GetRequiredService<ILanguageService>();
        _ = Services.GetRequiredService<IThemeService>();

        // Under any other lifetime, no window is created and the notification service gets no
        // host.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.ShutdownMode = ShutdownMode.OnMainWindowClose;
            var shellViewModel = Services.GetRequiredService<ShellViewModel>();
            desktop.MainWindow = new MainWindow
            {
                DataContext = shellViewModel
            };
            // The cast relies on INotificationService being registered as NotificationService
            // above, and SetHost needs the window to exist, so this must follow the MainWindow
            // assignment.
            var notificationService = (NotificationService)Services.GetRequiredService<INotificationService>();
            notificationService.SetHost(desktop.MainWindow);
        }

        base.OnFrameworkInitializationCompleted();
    }

    private void AddMergedResource(string uri)
    {
        // Without a ResourceDictionary, the include is skipped silently.
        if (Resources is not ResourceDictionary dictionary)
        {
            return;
        }

        // The same URI serves as both the base URI and the Source.
        dictionary.MergedDictionaries.Add(new ResourceInclude(new Uri(uri))
        {
            Source = new Uri(uri)
        });
    }

    private void AddStyle(string uri)
    {
        Styles.Add(new StyleInclude(new Uri(uri))
        {
            Source = new Uri(uri)
        });
    }

    private static void WriteCrashLog(string source, Exception? exception)
    {
        try
        {
            var logPath = AppStoragePaths.GetAppDataFilePath("avalonia-crash.log");
            // Each entry holds the local time to the second in brackets, the source name, and the
            // exception text (empty when null), followed by a blank line that separates it from
            // the next entry.
            var line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {source}{Environment.NewLine}{exception}{Environment.NewLine}{Environment.NewLine}";
            File.AppendAllText(logPath, line);
        }
        catch
        {
            // Crash logging must never suppress the original failure.
        }
    }
}
