/*
 * Keeps the app's light or dark appearance in step with the saved preference: the constructor
 * applies the stored theme, and SetTheme saves, applies and then raises ThemeChanged. CurrentTheme
 * reads the variant back from the running Avalonia application, not from the preferences.
 */
using System;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Services;

namespace BeldeRia.Avalonia.Services;

public class ThemeService : IThemeService
{
    private readonly AppPreferencesService _preferences;

    public ThemeService(AppPreferencesService preferences)
    {
        _preferences = preferences;
        // Applies the stored theme at construction; before an Application exists this does
        // nothing.
        ApplyTheme(_preferences.Theme);
    }

    public event Action<AppTheme>? ThemeChanged;

    public AppTheme CurrentTheme
    {
        get
        {
            // Uses the actual variant only when none was requested; with no application both are
            // null and the result is System.
            var variant = global::Avalonia.Application.Current?.RequestedThemeVariant
                          ?? global::Avalonia.Application.Current?.ActualThemeVariant;

            if (variant == global::Avalonia.Styling.ThemeVariant.Dark)
                return AppTheme.Dark;
            if (variant == global::Avalonia.Styling.ThemeVariant.Light)
                return AppTheme.Light;
            return AppTheme.System;
        }
    }

    public void SetTheme(AppTheme theme)
    {
        // System is never stored or applied; it is saved and shown as Dark.
        if (theme == AppTheme.System)
            theme = AppTheme.Dark;

        // A theme already in effect is not saved again and raises no event.
        if (CurrentTheme == theme) return;
        _preferences.SetTheme(theme);
        ApplyTheme(theme);
        ThemeChanged?.Invoke(theme);
    }

    public void ToggleTheme()
    {
        SetTheme(CurrentTheme == AppTheme.Dark ? AppTheme.Light : AppTheme.Dark);
    }

    private static void ApplyTheme(AppTheme theme)
    {
        if (global::Avalonia.Application.Current == null) return;
        // Any value other than Light, System included, maps to Dark.
        global::Avalonia.Application.Current.RequestedThemeVariant = theme == AppTheme.Light
            ? global::Avalonia.Styling.ThemeVariant.Light
            : global::Avalonia.Styling.ThemeVariant.Dark;
    }
}
