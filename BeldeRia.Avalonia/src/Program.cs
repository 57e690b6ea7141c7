/*
 * Starts the process either as a headless worker, which returns an exit code, or as the Avalonia
 * desktop application.
 */
using System;
using System.Linq;
using Avalonia;
using BeldeRia.Core.Services;

namespace BeldeRia.Avalonia;

internal class Program
{
    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
        // The flag is matched case-insensitively at any position, and the full args are passed to
        // the worker; its return value becomes the process exit code, and no Avalonia setup
        // happens on this path.
        if (args.Any(static arg => arg.Equals("--worker-mode", StringComparison.OrdinalIgnoreCase)))
        {
            Environment.Exit(WorkerEntryPoint.Run(args));
            return;
        }

        BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
