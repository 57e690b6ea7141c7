/*
 * Keeps the theme and language preferences in memory and saves them as indented JSON in the app
 * data folder. The constructor loads them once. The getters and setters all take the same lock,
 * and a setter writes the whole object back to disk only when its value actually changes. Loading
 * and saving swallow every exception, so a missing, corrupt or unwritable file leaves the defaults
 * in effect instead of failing construction.
 */
using System.Text.Json;
using BeldeRia.Core.Abstractions;

namespace BeldeRia.Core.Services;

public sealed class AppPreferencesService
{
    private const string SettingsFileName = "settings.json";
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };

    private readonly object _syncRoot = new();
    private AppPreferences _preferences;

    public AppPreferencesService()
    {
        _preferences = Load();
    }

    public AppTheme Theme
    {
        get
        {
            lock (_syncRoot)
            {
                return _preferences.Theme;
            }
        }
    }

    public AppLanguage Language
    {
        get
        {
            lock (_syncRoot)
            {
                return _preferences.Language;
            }
        }
    }

    /// <summary>
    /// System is never stored. It is turned into Dark before the comparison, so asking for System
    /// while Dark is already set writes nothing.
    /// </summary>
    public void SetTheme(AppTheme theme)
    {
        if (theme == AppTheme.System)
        {
            theme = AppTheme.Dark;
        }

        lock (_syncRoot)
        {
            if (_preferences.Theme == theme)
            {
                return;
            }

            _preferences.Theme = theme;
            Save();
        }
    }

    public void SetLanguage(AppLanguage language)
    {
        lock (_syncRoot)
        {
            if (_preferences.Language == language)
            {
                return;
            }

            _preferences.Language = language;
            Save();
        }
    }

    /// <summary>
    /// Returns the defaults when the file is absent, when it deserializes to null, or when reading
    /// or parsing throws. A loaded object goes through Normalized, so a stored System theme comes
    /// back as Dark.
    /// </summary>
    private static AppPreferences Load()
    {
        try
        {
            var settingsPath = AppStoragePaths.GetAppDataFilePath(SettingsFileName);
            if (File.Exists(settingsPath))
            {
                var loaded = JsonSerializer.Deserialize<AppPreferences>(File.ReadAllText(settingsPath));
                if (loaded is not null)
                {
                    return loaded.Normalized();
                }
            }
        }
        catch
        {
        }

        return AppPreferences.Default;
    }

    /// <summary>
    /// Callers hold the lock when this runs. A failed write is ignored, so the in-memory value
    /// stays changed even when the disk copy does not.
    /// </summary>
    private void Save()
    {
        try
        {
            var settingsPath = AppStoragePaths.GetAppDataFilePath(SettingsFileName);
            File.WriteAllText(settingsPath, JsonSerializer.Serialize(_preferences, JsonOptions));
        }
        catch
        {
        }
    }
}

public sealed class AppPreferences
{
    public AppTheme Theme { get; set; } = AppTheme.Dark;
    public AppLanguage Language { get; set; }

    public static AppPreferences Default => new()
    {
        Theme = AppTheme.Dark,
        Language = AppLanguage.English
    };

    public AppPreferences Normalized()
    {
        if (Theme == AppTheme.System)
        {
            Theme = AppTheme.Dark;
        }

        return this;
    }
}
