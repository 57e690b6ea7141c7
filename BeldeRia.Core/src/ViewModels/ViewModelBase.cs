/*
 * Base for the view models: it holds an OperationState for validation and result text, exposes
 * license flags and translation helpers, and keeps them in step with global services. Constructor
 * subscriptions to license and language events let derived classes react through the
 * OnLicenseChanged and OnLanguageChanged hooks after the shared refresh. It also watches its own
 * property changes so a derived IsBusy flag is reported to the app-wide busy state.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Services;
using BeldeRia.Core.State;

namespace BeldeRia.Core.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
    private bool _isRegisteredAsBusy;

    protected ViewModelBase()
    {
        Operation = new OperationState();
        // These subscriptions are made for every instance and hold it only weakly, so a discarded
        // view model can be collected; its handlers then remove themselves. The language service
        // may be absent.
        var self = new WeakReference<ViewModelBase>(this);
        var license = LicenseService.Current;
        Action? onLicense = null;
        onLicense = () => { if (self.TryGetTarget(out var vm)) vm.HandleLicenseChanged(); else license.LicenseChanged -= onLicense; };
        license.LicenseChanged += onLicense;
        if (LanguageService.Current is { } language)
        {
            Action<AppLanguage>? onLanguage = null;
            onLanguage = value => { if (self.TryGetTarget(out var vm)) vm.HandleLanguageChanged(value); else language.LanguageChanged -= onLanguage; };
            language.LanguageChanged += onLanguage;
        }
        PropertyChanged += OnViewModelPropertyChanged;
    }

    public OperationState Operation { get; }
    public bool IsPremium => LicenseService.Current.IsPremium;
    public bool IsFreeTrial => !IsPremium;
    public string LicenseAccentBrush => IsPremium ? "#22C55E" : "#7A7A7A";
    protected FreemiumPolicyService FreemiumPolicy => FreemiumPolicyService.Current;
    protected ILanguageService? Language => LanguageService.Current;

    /// <summary>
    /// Each helper returns its input when no language service is set; T looks up a key, TL
    /// translates a literal, and TT re-translates text already shown.
    /// </summary>
    protected string T(string key) => Language?.Translate(key) ?? key;
    protected string TL(string text) => Language?.TranslateLiteral(text) ?? text;
    protected string TT(string text) => Language?.TranslateText(text) ?? text;

    /// <summary>
    /// Validation and result text are kept exclusive: setting one clears the other.
    /// </summary>
    protected void SetValidation(string message)
    {
        Operation.ValidationMessage = message;
        Operation.ResultSummary = string.Empty;
    }

    protected void SetResult(string message)
    {
        Operation.ValidationMessage = string.Empty;
        Operation.ResultSummary = message;
    }

    protected void ClearMessages()
        => Operation.Clear();

    private void HandleLicenseChanged()
    {
        OnPropertyChanged(nameof(IsPremium));
        OnPropertyChanged(nameof(IsFreeTrial));
        OnPropertyChanged(nameof(LicenseAccentBrush));
        OnLicenseChanged();
    }

    protected virtual void OnLicenseChanged()
    {
    }

    protected virtual void OnLanguageChanged()
    {
    }

    /// <summary>
    /// Refreshes localized strings for this view-model.
    /// </summary>
    public void RefreshLanguageState()
    {
        if (LanguageService.Current == null)
            return;

        HandleLanguageChanged(LanguageService.Current.CurrentLanguage);
    }

    /// <summary>
    /// Shared messages are re-translated before the derived hook runs, so derived classes see the
    /// updated text.
    /// </summary>
    private void HandleLanguageChanged(AppLanguage _)
    {
        if (!string.IsNullOrWhiteSpace(Operation.ValidationMessage))
            Operation.ValidationMessage = TT(Operation.ValidationMessage);
        if (!string.IsNullOrWhiteSpace(Operation.ResultSummary))
            Operation.ResultSummary = TT(Operation.ResultSummary);
        OnLanguageChanged();
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Looked up by name because IsBusy is declared only in derived classes, and it is used
        // only when it is a bool property.
        if (!string.Equals(e.PropertyName, "IsBusy", StringComparison.Ordinal))
            return;

        var property = GetType().GetProperty("IsBusy");
        if (property?.PropertyType != typeof(bool))
            return;

        var isBusy = property.GetValue(this) as bool? ?? false;
        // Only real transitions are forwarded, so repeated notices with the same value never
        // register or release this instance twice.
        if (isBusy == _isRegisteredAsBusy)
            return;

        _isRegisteredAsBusy = isBusy;
        AppBusyState.Current.SetBusy(this, isBusy);
    }
}
