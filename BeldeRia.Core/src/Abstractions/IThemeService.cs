/*
 * Holds the current theme, lets callers set or toggle it, and exposes a change event.
 */
using System;

namespace BeldeRia.Core.Abstractions;

public interface IThemeService
{
    event Action<AppTheme>? ThemeChanged;
    AppTheme CurrentTheme { get; }
    void SetTheme(AppTheme theme);
    void ToggleTheme();
}
