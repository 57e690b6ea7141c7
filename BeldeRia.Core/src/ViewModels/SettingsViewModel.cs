/*
 * Keeps the settings screen's displayed text and license details in step with the license,
 * language and theme services. The constructor fills every field once, then subscribes so that
 * license and language changes rebuild the license fields, while theme changes refresh only the
 * localized labels. UpdateLicenseInfo always finishes by calling UpdateLocalizedText, so one
 * language change updates every string. The three commands hand their work to the license, theme
 * and navigation services.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Navigation;
using BeldeRia.Core.Services;

namespace BeldeRia.Core.ViewModels;

public partial class SettingsViewModel : ViewModelBase
{
    private readonly IThemeService _themeService;
    private readonly ILanguageService _languageService;
    private readonly INotificationService _notificationService;
    private readonly INavigationService _navigationService;

    public SettingsViewModel(
        IThemeService themeService,
        ILanguageService languageService,
        INotificationService notificationService,
        INavigationService navigationService)
    {
        _themeService = themeService;
        _languageService = languageService;
        _notificationService = notificationService;
        _navigationService = navigationService;

        var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        if (version != null)
        {
            AppVersion = $"{version.Major}.{version.Minor}.{version.Build}";
        }

        // Fills the fields before any handler is attached, so the screen is complete even if no
        // event ever fires.
        UpdateLicenseInfo();

        LicenseService.Current.LicenseChanged += UpdateLicenseInfo;
        // A language change runs the full license refresh, because the license type, expiry and
        // summary text depend on the language as well as the labels.
        _languageService.LanguageChanged += _ => UpdateLicenseInfo();
        _themeService.ThemeChanged += _ => UpdateLocalizedText();
    }

    /// <summary>
    /// This property has no backing field and raises no change event itself; UpdateLocalizedText
    /// notifies for it.
    /// </summary>
    public string AppVersionLabel => string.Format(TL("Version {0}"), AppVersion);

    [ObservableProperty]
    private string _appVersion = "1.0.0";

    [ObservableProperty]
    private string _licenseType = "Free";

    [ObservableProperty]
    private string _licenseRefId = "-";

    [ObservableProperty]
    private string _licenseExpiry = "-";

    [ObservableProperty]
    private bool _isPremium;

    [ObservableProperty]
    private string _themeLabel = "System";

    [ObservableProperty]
    private string _languageLabel = "English";

    [ObservableProperty]
    private string _settingsTitle = "Settings";

    [ObservableProperty]
    private string _settingsSubtitle = "Adjust appearance, language, application, and license information.";

    [ObservableProperty]
    private string _appearanceTitle = "Appearance";

    [ObservableProperty]
    private string _appearanceDescription = "Change the application theme from the top-right toolbar.";

    [ObservableProperty]
    private string _currentThemeLabel = "Current theme";

    [ObservableProperty]
    private string _languageTitle = "Language";

    [ObservableProperty]
    private string _languageDescription = "Change the interface language from the top-right toolbar.";

    [ObservableProperty]
    private string _currentLanguageLabel = "Current language";

    [ObservableProperty]
    private string _aboutTitle = "About BeldeRia";

    [ObservableProperty]
    private string _licenseDetailsTitle = "License Details";

    [ObservableProperty]
    private string _manageLicenseLabel = "Manage License";

    [ObservableProperty]
    private string _licenseSummary = "Free trial with branding and document limits.";

    [RelayCommand]
    private void DeactivateLicense()
    {
        // The method never calls UpdateLicenseInfo directly. The license fields change only if
        // LicenseService raises LicenseChanged.
        LicenseService.Current.RemoveLicense();
        _notificationService.Success(T("settings.license.deactivated"), T("settings.license.removedTitle"));
        SetResult(T("settings.license.removed"));
    }

    [RelayCommand]
    private void ToggleTheme()
    {
        // ThemeLabel is not set here. It refreshes through the ThemeChanged handler attached in
        // the constructor.
        _themeService.ToggleTheme();
    }

    [RelayCommand]
    private void ManageLicense()
    {
        _navigationService.Navigate(AppSection.Activation);
    }

    private void UpdateLicenseInfo()
    {
        IsPremium = LicenseService.Current.IsPremium;

        var license = LicenseService.Current.CurrentLicense;
        // The premium branch needs both a premium flag and a license object. If the license is
        // premium but its object is null, the free values are shown.
        if (IsPremium && license != null)
        {
            LicenseType = LocalizeLicenseType(license.Type);
            // An email that is null or empty shows the "Unknown" text instead of a blank.
            LicenseRefId = string.IsNullOrEmpty(license.Email) ? TL("Unknown") : license.Email;
            // An expiry of exactly DateTime.MaxValue.Ticks counts as a lifetime license. Any other
            // tick count is shown as a short date in the current culture.
            LicenseExpiry = license.ExpirationTicks == DateTime.MaxValue.Ticks ? TL("Lifetime") : new DateTime(license.ExpirationTicks).ToShortDateString();
            LicenseSummary = T("settings.license.premiumSummary");
        }
        else
        {
            LicenseType = T("license.free");
            LicenseRefId = "-";
            LicenseExpiry = "-";
            LicenseSummary = T("settings.license.freeSummary");
        }

        UpdateLocalizedText();
    }

    private void UpdateLocalizedText()
    {
        SettingsTitle = T("settings.title");
        SettingsSubtitle = T("settings.subtitle");
        AppearanceTitle = T("settings.appearance");
        AppearanceDescription = T("settings.appearance.description");
        CurrentThemeLabel = T("settings.currentTheme");
        LanguageTitle = T("settings.language");
        LanguageDescription = T("settings.language.description");
        CurrentLanguageLabel = T("settings.currentLanguage");
        AboutTitle = T("settings.about");
        LicenseDetailsTitle = T("settings.licenseDetails");
        ManageLicenseLabel = T("settings.manageLicense");
        ThemeLabel = _themeService.CurrentTheme == AppTheme.Light ? T("toolbar.theme.light") : T("toolbar.theme.dark");
        LanguageLabel = _languageService.CurrentLanguage == AppLanguage.Indonesian ? TL("Indonesian") : TL("English");
        // AppVersionLabel is computed on demand, so binding targets learn of a new translation
        // only from this explicit notification.
        OnPropertyChanged(nameof(AppVersionLabel));
    }

    private string LocalizeLicenseType(string? value)
    {
        return LicenseService.GetDisplayLicenseType(value, TL, T);
    }

    /// <summary>
    /// Every "settings." and "license." key goes through the language service. The result depends
    /// on its current language when the call is made.
    /// </summary>
    private string T(string key) => _languageService.Translate(key);
}
