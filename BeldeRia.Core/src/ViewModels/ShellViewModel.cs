/*
 * Drives the shell's sidebar, page header and toolbar from three injected services and the static
 * license singleton. The constructor builds two item lists from one fixed table and translates
 * them. It then sets selection, title, license and toolbar state before subscribing to section,
 * license, language and theme events. Every visible string is stored already translated through T,
 * so a language change has to re-run all four refresh steps, while a theme change refreshes only
 * the toolbar.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Navigation;
using BeldeRia.Core.Services;

namespace BeldeRia.Core.ViewModels;

public partial class ShellViewModel : ViewModelBase
{
    private readonly INavigationService _navigationService;
    private readonly IThemeService _themeService;
    private readonly ILanguageService _languageService;
    /// <summary>
    /// Holds null whenever the current section is a footer entry, because each section lives in
    /// only one of the two lists.
    /// </summary>
    [ObservableProperty]
    private NavigationItemModel? _selectedPrimaryItem;
    [ObservableProperty]
    private NavigationItemModel? _selectedFooterItem;
    /// <summary>
    /// These starting strings are replaced during construction: the page title and subtitle by
    /// UpdateForSection, and the product subtitle by UpdateToolbarState.
    /// </summary>
    [ObservableProperty]
    private string _pageTitle = "BeldeRia";
    [ObservableProperty]
    private string _pageSubtitle = "Windows-first PDF workspace";
    [ObservableProperty]
    private string _productSubtitle = "Offline PDF workspace";
    /// <summary>
    /// Overwritten with translated text by the UpdateLicense call in the constructor, so these
    /// English values only show before construction completes.
    /// </summary>
    [ObservableProperty]
    private string _licenseText = LicenseService.Current.IsPremium ? "Licensed" : "Free Plan";
    [ObservableProperty]
    private string _licenseDetail = LicenseService.Current.IsPremium ? "Premium unlocked" : "Trial with branding";
    [ObservableProperty]
    private string _premiumBadgeGlyph = "\uE7C1";
    [ObservableProperty]
    private string _premiumBadgeBrush = "#8A94A6";
    [ObservableProperty]
    private string _themeGlyph = "\uE708";
    [ObservableProperty]
    private string _languageToggleIcon = "\uE774";
    [ObservableProperty]
    private string _themeLabel = "Dark";
    [ObservableProperty]
    private string _languageLabel = "ID";

    public ShellViewModel(INavigationService navigationService, IThemeService themeService, ILanguageService languageService)
    {
        _navigationService = navigationService;
        _themeService = themeService;
        _languageService = languageService;
        // Both lists come from the same table split by IsFooter, so every section lands in exactly
        // one list. Both must be assigned before the update calls below, which enumerate them.
        PrimaryItems = new ObservableCollection<NavigationItemModel>(BuildItems(false));
        FooterItems = new ObservableCollection<NavigationItemModel>(BuildItems(true));
        LocalizeNavigationItems();
        UpdateForSection(_navigationService.CurrentSection);
        UpdateLicense();
        UpdateToolbarState();
        // Subscribing only after the first full refresh means any handler that runs later finds
        // both lists built and translated.
        _navigationService.SectionChanged += UpdateForSection;
        LicenseService.Current.LicenseChanged += UpdateLicense;
        _languageService.LanguageChanged += OnLanguageChanged;
        _themeService.ThemeChanged += OnThemeChanged;
    }

    public ObservableCollection<NavigationItemModel> PrimaryItems { get; }

    public ObservableCollection<NavigationItemModel> FooterItems { get; }

    [RelayCommand]
    private void Navigate(AppSection section) => _navigationService.Navigate(section);

    [RelayCommand]
    private void ToggleTheme() => _themeService.ToggleTheme();

    [RelayCommand]
    private void ToggleLanguage() => _languageService.ToggleLanguage();

    /// <summary>
    /// Each call creates fresh item instances, and the deferred Where runs when the collection
    /// constructor enumerates it. With false it yields the fifteen entries from Home to Metadata in
    /// table order. With true it yields Activation and Settings. Home has no CategoryKey, so it
    /// carries no category.
    /// </summary>
    private static IEnumerable<NavigationItemModel> BuildItems(bool footer)
    {
        return new[]
        {
            new NavigationItemModel { Section = AppSection.Home, TitleKey = "nav.home.title", SubtitleKey = "nav.home.subtitle", Glyph = "\uE80F" },
            new NavigationItemModel { Section = AppSection.Merge, TitleKey = "nav.merge.title", SubtitleKey = "nav.merge.subtitle", Glyph = "\uE8A1", CategoryKey = "category.organize" },
            new NavigationItemModel { Section = AppSection.Split, TitleKey = "nav.split.title", SubtitleKey = "nav.split.subtitle", Glyph = "\uE8C6", CategoryKey = "category.organize" },
            new NavigationItemModel { Section = AppSection.Reorder, TitleKey = "nav.reorder.title", SubtitleKey = "nav.reorder.subtitle", Glyph = "\uE8D8", CategoryKey = "category.organize" },
            new NavigationItemModel { Section = AppSection.RemovePages, TitleKey = "nav.remove.title", SubtitleKey = "nav.remove.subtitle", Glyph = "\uE74D", CategoryKey = "category.organize" },
            new NavigationItemModel { Section = AppSection.Rotate, TitleKey = "nav.rotate.title", SubtitleKey = "nav.rotate.subtitle", Glyph = "\uE7AD", CategoryKey = "category.organize" },
            new NavigationItemModel { Section = AppSection.Optimize, TitleKey = "nav.optimize.title", SubtitleKey = "nav.optimize.subtitle", Glyph = "\uE9CA", CategoryKey = "category.editOptimize" },
            new NavigationItemModel { Section = AppSection.Convert, TitleKey = "nav.convert.title", SubtitleKey = "nav.convert.subtitle", Glyph = "\uE8A5", CategoryKey = "category.editOptimize" },
            new NavigationItemModel { Section = AppSection.Images, TitleKey = "nav.images.title", SubtitleKey = "nav.images.subtitle", Glyph = "\uE91B", CategoryKey = "category.editOptimize" },
            new NavigationItemModel { Section = AppSection.ImageOcr, TitleKey = "nav.ocr.title", SubtitleKey = "nav.ocr.subtitle", Glyph = "\uE8A5", CategoryKey = "category.editOptimize" },
            new NavigationItemModel { Section = AppSection.ExtractImages, TitleKey = "nav.extract.title", SubtitleKey = "nav.extract.subtitle", Glyph = "\uE91B", CategoryKey = "category.editOptimize" },
            new NavigationItemModel { Section = AppSection.PageNumber, TitleKey = "nav.pageNumber.title", SubtitleKey = "nav.pageNumber.subtitle", Glyph = "\uE8FD", CategoryKey = "category.editOptimize" },
            new NavigationItemModel { Section = AppSection.Watermark, TitleKey = "nav.watermark.title", SubtitleKey = "nav.watermark.subtitle", Glyph = "\uE81C", CategoryKey = "category.security" },
            new NavigationItemModel { Section = AppSection.Security, TitleKey = "nav.security.title", SubtitleKey = "nav.security.subtitle", Glyph = "\uE72E", CategoryKey = "category.security" },
            new NavigationItemModel { Section = AppSection.Metadata, TitleKey = "nav.metadata.title", SubtitleKey = "nav.metadata.subtitle", Glyph = "\uE946", CategoryKey = "category.security" },
            new NavigationItemModel { Section = AppSection.Activation, TitleKey = "nav.activation.title", SubtitleKey = "nav.activation.subtitle", Glyph = "\uE72E", IsFooter = true },
            new NavigationItemModel { Section = AppSection.Settings, TitleKey = "nav.settings.title", SubtitleKey = "nav.settings.subtitle", Glyph = "\uE713", IsFooter = true }
        }.Where(item => item.IsFooter == footer);
    }

    /// <summary>
    /// For Settings, SelectedPrimaryItem becomes null and SelectedFooterItem becomes the Settings
    /// item. The loop also clears IsSelected on every other item, so exactly one flag stays true
    /// when the section is in either list.
    /// </summary>
    private void UpdateForSection(AppSection section)
    {
        SelectedPrimaryItem = PrimaryItems.FirstOrDefault(item => item.Section == section);
        SelectedFooterItem = FooterItems.FirstOrDefault(item => item.Section == section);
        foreach (var item in PrimaryItems.Concat(FooterItems))
        {
            item.IsSelected = item.Section == section;
        }
        // For Merge this translates "page.merge.title".
        PageTitle = T(GetPageKey(section, "title"));
        PageSubtitle = T(GetPageKey(section, "subtitle"));
    }

    /// <summary>
    /// IsPremium is read separately for each of the three properties. The badge brush switches
    /// between gold for premium and the grey that also serves as the field's initial value.
    /// </summary>
    private void UpdateLicense()
    {
        LicenseText = LicenseService.Current.IsPremium ? T("license.premium") : T("license.free");
        LicenseDetail = LicenseService.Current.IsPremium ? T("license.premiumDetail") : T("license.freeDetail");
        PremiumBadgeBrush = LicenseService.Current.IsPremium ? "#D6A11E" : "#8A94A6";
    }

    /// <summary>
    /// Items, header, license and toolbar all hold translated strings rather than keys, so every
    /// one is rebuilt after the language changes.
    /// </summary>
    private void OnLanguageChanged(AppLanguage _)
    {
        LocalizeNavigationItems();
        UpdateForSection(_navigationService.CurrentSection);
        UpdateLicense();
        UpdateToolbarState();
    }

    /// <summary>
    /// Only the toolbar glyph and label depend on the theme, so no other state is refreshed.
    /// </summary>
    private void OnThemeChanged(AppTheme _) => UpdateToolbarState();

    private void LocalizeNavigationItems()
    {
        foreach (var item in PrimaryItems.Concat(FooterItems))
        {
            item.Title = T(item.TitleKey);
            item.Subtitle = T(item.SubtitleKey);
            // Items without a CategoryKey, namely Home and both footer items, get a null Category.
            item.Category = item.CategoryKey is null ? null : T(item.CategoryKey);
        }
    }

    private void UpdateToolbarState()
    {
        // Any theme other than Light takes the first branch, with glyph E706 and the
        // "toolbar.theme.dark" label. Only Light gets E708, which matches the field's initial
        // glyph.
        var showLight = _themeService.CurrentTheme != AppTheme.Light;
        ThemeGlyph = showLight ? "\uE706" : "\uE708";
        ThemeLabel = showLight ? T("toolbar.theme.dark") : T("toolbar.theme.light");
        LanguageLabel = _languageService.ToggleLabel;
        ProductSubtitle = T("app.subtitle");
    }

    private string T(string key) => _languageService.Translate(key);

    /// <summary>
    /// Most keys are the section name in camel case, but RemovePages, ImageOcr and ExtractImages
    /// map to "remove", "ocr" and "extract", the same stems their nav keys use. Any value not
    /// listed falls back to "home". For example, (Security, "subtitle") gives
    /// "page.security.subtitle".
    /// </summary>
    private static string GetPageKey(AppSection section, string field)
    {
        var key = section switch
        {
            AppSection.Home => "home",
            AppSection.Merge => "merge",
            AppSection.Split => "split",
            AppSection.Reorder => "reorder",
            AppSection.RemovePages => "remove",
            AppSection.Rotate => "rotate",
            AppSection.Metadata => "metadata",
            AppSection.Optimize => "optimize",
            AppSection.Watermark => "watermark",
            AppSection.Security => "security",
            AppSection.PageNumber => "pageNumber",
            AppSection.Images => "images",
            AppSection.ImageOcr => "ocr",
            AppSection.Convert => "convert",
            AppSection.ExtractImages => "extract",
            AppSection.Activation => "activation",
            AppSection.Settings => "settings",
            _ => "home"
        };
        return $"page.{key}.{field}";
    }
}
