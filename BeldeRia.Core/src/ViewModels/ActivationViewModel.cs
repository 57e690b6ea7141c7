/*
 * Drives the licence activation screen, with observable properties for the entered product key,
 * this device's machine code, a status message with success and busy flags, and the licence
 * summary fields. Activation and removal both go through LicenseService.Current. The constructor,
 * language changes and licence-change notifications all rebuild the summary from that service in
 * RefreshLicenseState. Activation is asynchronous and sets IsBusy for the length of the call,
 * while removal and opening the checkout page run synchronously.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Services;
using System.Diagnostics;
using System.Threading.Tasks;

namespace BeldeRia.Core.ViewModels;

public partial class ActivationViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _productKey = string.Empty;

    [ObservableProperty]
    private string _machineCode = MachineIdHelper.GetMachineId();

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private bool _isSuccess;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isLicensed;

    [ObservableProperty]
    private string _licenseStatusTitle = "License not activated";

    [ObservableProperty]
    private string _licenseStatusDescription = "This device is currently using the free plan.";

    [ObservableProperty]
    private string _licenseType = "Free";

    [ObservableProperty]
    private string _licenseOwner = "-";

    [ObservableProperty]
    private string _licenseExpiry = "-";

    public ActivationViewModel()
    {
        RefreshLicenseState();
    }

    protected override void OnLanguageChanged()
    {
        RefreshLicenseState();
        // This runs after the refresh, so the status message on screen is also passed through TT
        // when the language switches.
        StatusMessage = TT(StatusMessage);
    }

    [RelayCommand]
    public async Task ActivateAsync()
    {
        // An empty or whitespace-only key stops here before any network call; a valid key is
        // trimmed before it is sent.
        if (string.IsNullOrWhiteSpace(ProductKey))
        {
            StatusMessage = TL("Please enter your Product Key.");
            IsSuccess = false;
            SetValidation(StatusMessage);
            return;
        }

        IsBusy = true;
        StatusMessage = TL("Activating online... please wait.");
        ClearMessages();
        
        try
        {
            // The service returns a success flag and a message, which becomes StatusMessage
            // whether activation succeeded or failed.
            var (Success, Message) = await LicenseService.Current.ActivateOnlineAsync(ProductKey.Trim());
            IsSuccess = Success;
            StatusMessage = Message;

            if (Success)
            {
                // The summary is refreshed before the result is reported, so plan, owner and
                // expiry already show the new licence.
                RefreshLicenseState();
                SetResult(Message);
            }
            else
            {
                SetValidation(Message);
            }
        }
        catch (System.Exception ex)
        {
            IsSuccess = false;
            StatusMessage = TL("Connection error:") + " " + ex.Message;
            SetValidation(StatusMessage);
        }
        finally
        {
            // Runs on success, failure and exceptions alike, so the busy flag is always cleared.
            IsBusy = false;
        }
    }

    [RelayCommand]
    public void RemoveLicense()
    {
        LicenseService.Current.RemoveLicense();
        ProductKey = string.Empty;
        RefreshLicenseState();
        IsSuccess = true;
        StatusMessage = TL("License removed from this device. You can enter a new product key.");
        SetResult(StatusMessage);
    }

    [RelayCommand]
    public void OpenCheckout()
    {
        var psi = new ProcessStartInfo("https://store.example/checkout/buy/00000000-0000-0000-0000-000000000000")
        {
            UseShellExecute = true
        };
        // The returned handle is disposed when the method ends; the launched handler keeps
        // running.
        using var process = Process.Start(psi);
    }

    protected override void OnLicenseChanged()
    {
        RefreshLicenseState();
    }

    private void RefreshLicenseState()
    {
        IsLicensed = LicenseService.Current.IsPremium;
        var info = LicenseService.Current.CurrentLicense;

        // The premium summary needs both IsPremium and a non-null licence record; otherwise the
        // free-plan values below overwrite every field.
        if (IsLicensed && info is not null)
        {
            LicenseStatusTitle = TL("License is active");
            LicenseStatusDescription = TL("Premium removes branding and unlocks the full document limits on this device.");
            LicenseType = LocalizeLicenseType(info.Type);
            LicenseOwner = string.IsNullOrWhiteSpace(info.Email) ? TL("Unknown") : info.Email;
            // An expiry equal to DateTime.MaxValue.Ticks means a lifetime licence; any other tick
            // count is shown as a short date in the current culture.
            LicenseExpiry = info.ExpirationTicks == System.DateTime.MaxValue.Ticks
                ? TL("Lifetime")
                : new System.DateTime(info.ExpirationTicks).ToShortDateString();
            return;
        }

        LicenseStatusTitle = TL("License not activated");
        LicenseStatusDescription = TL("This device is using the free trial with branding and document limits.");
        LicenseType = TL("Free");
        LicenseOwner = "-";
        LicenseExpiry = "-";
    }

    private string LocalizeLicenseType(string value)
        => LicenseService.GetDisplayLicenseType(value, TL, T);
}
