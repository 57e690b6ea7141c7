// The program's start, the shell's navigation and page layout, its language and theme toggles, and where app data lands.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BeldeRia.Avalonia.Controls;
using BeldeRia.Avalonia.Views;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Navigation;
using BeldeRia.Core.Services;
using BeldeRia.Core.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace BeldeRia.Tests;

/// <summary>
/// These tests share the ShellViewModel, preferences and navigation service resolved from the one
/// container. Language, theme and current section carry over from test to test.
/// </summary>
public class ShellTests
{
    /// <summary>
    /// Opens the real MainWindow bound to the container's shell. It returns the window together
    /// with ContentHost, where navigation places each section's view.
    /// </summary>
    private static (MainWindow Window, ContentControl Host) OpenMainWindow()
    {
        var window = new MainWindow { DataContext = TestHost.Services.GetRequiredService<ShellViewModel>(), Width = 1200, Height = 700 };
        window.Show();
        return (window, window.FindControl<ContentControl>("ContentHost")!);
    }

    [AvaloniaFact]
    public void Start_builds_the_container_and_shows_home_then_every_section_gets_its_view_and_view_model()
    {
        var (window, host) = OpenMainWindow();
        var navigation = TestHost.Services.GetRequiredService<INavigationService>();
        try
        {
            // Right after the window opens, the host shows HomeView with HomeViewModel as its data
            // context.
            Assert.IsType<HomeView>(host.Content);
            Assert.IsType<HomeViewModel>(((Control)host.Content!).DataContext);

            // Visits every section. Each one's view and view model type names must be the section
            // name plus View and ViewModel, for example MergeView and MergeViewModel.
            foreach (var section in Enum.GetValues<AppSection>().Reverse())
            {
                navigation.Navigate(section);
                var view = (Control)host.Content!;
                var expected = section == AppSection.PageNumber ? "PageNumber" : section.ToString();
                Assert.Equal(expected + "View", view.GetType().Name);
                Assert.Equal(expected + "ViewModel", view.DataContext!.GetType().Name);
            }

            // Neither start nor navigation may have written a crash log into app data.
            Assert.False(File.Exists(AppStoragePaths.GetAppDataFilePath("avalonia-crash.log")));
        }
        finally
        {
            window.Close();
        }
    }

    [AvaloniaFact]
    public void A_page_left_by_navigation_lets_its_view_model_go()
    {
        var (window, host) = OpenMainWindow();
        var navigation = TestHost.Services.GetRequiredService<INavigationService>();
        // Navigation runs in a separate method, so no local here keeps the Merge view model
        // reachable.
        var left = Leave(navigation, host);
        Dispatcher.UIThread.RunJobs();
        // Collecting, waiting for finalizers and collecting again also reclaims objects released
        // by finalizers.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        window.Close();
        // Once Home has replaced Merge, the weak reference must be dead, meaning nothing held on
        // to the old view model.
        Assert.False(left.TryGetTarget(out _));
    }

    /// <summary>
    /// NoInlining keeps this method's strong reference in its own frame, so that reference is gone
    /// once the method returns.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static WeakReference<object> Leave(INavigationService navigation, ContentControl host)
    {
        navigation.Navigate(AppSection.Merge);
        // Only a weak reference to the Merge view model leaves this method.
        var left = new WeakReference<object>(((Control)host.Content!).DataContext!);
        navigation.Navigate(AppSection.Home);
        return left;
    }

    [AvaloniaFact]
    public async Task At_1200_by_700_every_page_scrolls_to_its_end_and_the_searchable_pdf_queue_buttons_are_uncovered()
    {
        var (window, host) = OpenMainWindow();
        var navigation = TestHost.Services.GetRequiredService<INavigationService>();
        try
        {
            // Every section is laid out in the 1200x700 window.
            foreach (var section in Enum.GetValues<AppSection>())
            {
                navigation.Navigate(section);
                window.UpdateLayout();
                // The scroll range must hold the whole content, margins included.
                foreach (var presenter in ((Control)host.Content!).GetVisualDescendants().OfType<ScrollContentPresenter>())
                {
                    // An extent shorter than the child's desired height would leave the end of the
                    // page beyond the scroll range.
                    Assert.True(presenter.Child is null || presenter.Extent.Height >= presenter.Child.DesiredSize.Height, $"{section}: {presenter.Extent.Height} < {presenter.Child?.DesiredSize.Height}");
                }
            }

            navigation.Navigate(AppSection.ImageOcr);
            var vm = (ImageOcrViewModel)((Control)host.Content!).DataContext!;
            var folder = TestHost.NewFolder();
            foreach (var name in new[] { "a.pdf", "b.pdf", "c.pdf" })
            {
                // Three one-page PDFs are queued in the OCR view model.
                await vm.AddImage(TestHost.MakePdf(Path.Combine(folder, name), 1));
            }

            window.UpdateLayout();
            // Rendering a frame gives hit testing the visuals as actually laid out.
            window.CaptureRenderedFrame();
            // Takes the buttons of the first queue item, the one for a.pdf.
            var buttons = ((Control)host.Content!).GetVisualDescendants().OfType<ImageQueueItem>().First().GetVisualDescendants().OfType<Button>().ToList();
            var centers = buttons.Select(button => button.TranslatePoint(new Point(button.Bounds.Width / 2, button.Bounds.Height / 2), window)!.Value).ToList();
            // Each button's centre, in window coordinates, must hit that same button or one of its
            // children, so no other element covers it.
            Assert.All(buttons.Zip(centers), pair => Assert.Same(pair.First, (window.InputHitTest(pair.Second) as Visual)?.FindAncestorOfType<Button>(includeSelf: true)));
            // A click on the first item's last button must remove a.pdf from the queue.
            window.MouseDown(centers[^1], MouseButton.Left);
            window.MouseUp(centers[^1], MouseButton.Left);
            Assert.Equal(["b.pdf", "c.pdf"], vm.Files.Select(file => file.FileName));
        }
        finally
        {
            window.Close();
        }
    }

    [AvaloniaFact]
    public void Language_and_theme_toggles_change_the_shell_and_are_saved()
    {
        var shell = TestHost.Services.GetRequiredService<ShellViewModel>();
        var preferences = TestHost.Services.GetRequiredService<AppPreferencesService>();
        // Merge's navigation item, whose Title follows the current language.
        var merge = shell.PrimaryItems.Single(item => item.Section == AppSection.Merge);

        // One toggle must switch to Indonesian and store it in preferences. A second toggle
        // returns to English.
        shell.ToggleLanguageCommand.Execute(null);
        Assert.Equal("Gabung PDF", merge.Title);
        Assert.Equal(AppLanguage.Indonesian, preferences.Language);
        shell.ToggleLanguageCommand.Execute(null);
        Assert.Equal("Merge PDF", merge.Title);
        // Text re-translated back to English keeps the word File, which maps to itself.
        Assert.Equal("File 2 of 3 • Filename.pdf", TestHost.Services.GetRequiredService<ILanguageService>().TranslateText("File 2 of 3 • Filename.pdf"));

        // The theme is toggled relative to its current value, so the test holds whatever theme
        // earlier tests left.
        var theme = preferences.Theme;
        shell.ToggleThemeCommand.Execute(null);
        Assert.NotEqual(theme, preferences.Theme);
        // The saved settings.json must hold the new theme as its integer enum value.
        Assert.Contains($"\"Theme\": {(int)preferences.Theme}", File.ReadAllText(AppStoragePaths.GetAppDataFilePath("settings.json")));
        shell.ToggleThemeCommand.Execute(null);
        Assert.Equal(theme, preferences.Theme);
    }

    [AvaloniaFact]
    public void A_language_switch_relabels_the_buttons_of_a_page_opened_in_the_other_language()
    {
        var shell = TestHost.Services.GetRequiredService<ShellViewModel>();
        var preferences = TestHost.Services.GetRequiredService<AppPreferencesService>();
        var (window, host) = OpenMainWindow();
        try
        {
            // Makes sure the page is opened in Indonesian, whatever language earlier tests left.
            if (preferences.Language != AppLanguage.Indonesian)
            {
                shell.ToggleLanguageCommand.Execute(null);
            }

            TestHost.Services.GetRequiredService<INavigationService>().Navigate(AppSection.Merge);
            Dispatcher.UIThread.RunJobs();
            // Switching after the page exists must relabel its buttons. RunJobs lets that change
            // reach the visuals.
            shell.ToggleLanguageCommand.Execute(null);
            Dispatcher.UIThread.RunJobs();

            // Labels are collected only from buttons whose content is a single TextBlock.
            var labels = ((Control)host.Content!).GetVisualDescendants().OfType<Button>().Select(button => button.Presenter?.Child).OfType<TextBlock>().Select(text => text.Text).ToList();
            Assert.Contains("Add PDFs", labels);
            Assert.DoesNotContain("Tambah PDF", labels);
        }
        finally
        {
            window.Close();
        }
    }

    [Fact]
    public void App_data_lands_under_the_user_data_folder_even_before_that_folder_exists()
    {
        // A data folder that does not exist yet.
        var dataHome = Path.Combine(TestHost.NewFolder(), "share");
        // The module initializer set XDG_DATA_HOME for the whole run, so the old value is saved
        // here and restored in finally.
        var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        try
        {
            // The app data path must be that folder plus two fixed names, even though the folder
            // is absent.
            Assert.Equal(Path.Combine(dataHome, "JalnorelCorp", "BeldeRia"), AppStoragePaths.AppDataDirectory);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
        }
    }
}
