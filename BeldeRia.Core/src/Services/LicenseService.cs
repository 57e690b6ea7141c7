/*
 * Checks and stores license keys. A key is two Base64 parts joined by a dot: a payload and an RSA
 * SHA-256 signature over it. The payload's pipe-separated fields must name the expected product,
 * match this machine's identifier or say ANY, and carry an unexpired tick count. The shared
 * instance loads the stored key when it is first built, so IsPremium and CurrentLicense reflect
 * the file from the start. Online activation posts the key and machine identifier, then passes the
 * server's reply to RegisterLicense, which validates it before writing the file and raising
 * LicenseChanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace BeldeRia.Core.Services;

/// <summary>
/// Fields parsed from a validated payload; Type defaults to Free until a payload supplies one.
/// </summary>
public class LicenseInfo
{
    public string ProductId { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string MachineCode { get; set; } = string.Empty;
    public string Type { get; set; } = "Free";
    public long ExpirationTicks { get; set; }
    public string OrderId { get; set; } = string.Empty;

    /// <summary>
    /// True once the stored ticks fall before the current local time in ticks, so a value of zero
    /// always counts as expired.
    /// </summary>
    public bool IsExpired => ExpirationTicks < DateTime.Now.Ticks;
}

public class LicenseService
{
    /// <summary>
    /// Public half of an RSA key pair in XML form; ValidateLicense accepts only payloads whose
    /// signature verifies against it.
    /// </summary>
    private const string PublicKeyXml = "<RSAKeyValue><Modulus>87r3iSL/sLDa4psL3iKjjUkqlQsGj0v2k5C+c35Hry5hUhY84btMrWuHLjZ6bgwawSOYQDd/X6Vz0LktO6XN00RQGomHUnLpH9l6MTGs4T1yrL+0S9ox2Y+NJHSXgI7JigukfLN/6M1So7wE+Os/3J+cnvF0Va5H4RD6t0irvxdwR2EHcrOzYRE8P+dOg1yJdmr7q/e6klRR+PoWv567TowOpHiTaC+HRlxop6eJXdcJyNNor8KomGIAMj8LMEycUWOmdk/spOvCgJg+ZTTg3NdfRKYJBNDWNNV9Lyf+NYEo31BxYo5wSjjjCURTEPLgzImZpz2cIA5BF3sYnsHHfQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

    /// <summary>
    /// Lazy builds the single instance on the first read of Current, and the private constructor
    /// then runs LoadLicense.
    /// </summary>
    private static readonly Lazy<LicenseService> _instance = new Lazy<LicenseService>(() => new LicenseService());
    public static LicenseService Current => _instance.Value;

    /// <summary>
    /// Raised after RegisterLicense stores a key and after RemoveLicense; LoadLicense does not
    /// raise it.
    /// </summary>
    public event Action LicenseChanged;

    public bool IsPremium { get; private set; }
    public LicenseInfo? CurrentLicense { get; private set; }

    private const string LicenseFileName = "license.key";

    /// <summary>
    /// Relative request paths such as activate are resolved against this base address; the
    /// BELDERIA_ACTIVATION_URL environment variable points it at another activation server.
    /// </summary>
    private readonly HttpClient _httpClient = new HttpClient
    {
        BaseAddress = new Uri(Environment.GetEnvironmentVariable("BELDERIA_ACTIVATION_URL") ?? "https://activation.example/api/v1/")
    };

    private LicenseService()
    {
        LoadLicense();
    }

    /// <summary>
    /// Falls back to the input text when there is no current language service or it returns null.
    /// </summary>
    private static string TL(string text) => LanguageService.Current?.TranslateLiteral(text) ?? text;

    /// <summary>
    /// Input is trimmed, lowercased and has underscores turned into hyphens, so Lifetime_Pro
    /// becomes lifetime-pro and matches the lifetime prefix; an unknown type is translated from its
    /// trimmed original spelling, and null or blank input gives Unknown.
    /// </summary>
    public static string GetDisplayLicenseType(string? value, Func<string, string> translateLiteral, Func<string, string> translateKey)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return translateLiteral("Unknown");
        }

        var normalized = value.Trim().ToLowerInvariant().Replace('_', '-');
        return normalized switch
        {
            "free" => translateLiteral("Free"),
            "premium" => translateKey("license.premium"),
            var license when license.StartsWith("lifetime") => translateLiteral("Lifetime"),
            _ => translateLiteral(value.Trim())
        };
    }

    /// <summary>
    /// Never throws to the caller: the result is a success flag plus a translated message, and any
    /// exception is reported through its message.
    /// </summary>
    public async Task<(bool IsSuccess, string Message)> ActivateOnlineAsync(string productKey)
    {
        try
        {
            // The same identifier that ValidateLicense compares against, so a machine-bound
            // license issued by the server matches this computer.
            string machineId = MachineIdHelper.GetMachineId();
            var requestBody = new
            {
                product_key = productKey,
                machine_code = machineId
            };

            var content = new StringContent(JsonSerializer.Serialize(requestBody), Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync("activate", content);
            string responseString = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                // 200 OK - return raw base64 license payload
                var license = responseString.Trim();
                // RegisterLicense validates the reply again, so a success status with a bad
                // signature, a different machine or a past expiry still fails.
                bool isValid = RegisterLicense(license);
                return isValid
                    ? (true, TL("Activation Successful! Pro features unlocked."))
                    : (false, TL("Activation failed: Received invalid license format from server."));
            }
            else
            {
                // Check if server returned an error object or raw string
                try
                {
                    // A body that is not JSON, or an error property that is not a string, throws
                    // here and is swallowed, falling through to the generic status message.
                    var doc = JsonDocument.Parse(responseString);
                    if (doc.RootElement.TryGetProperty("error", out var errProp))
                    {
                        return (false, errProp.GetString() ?? TL("Unknown error from server."));
                    }
                }
                catch { }

                // Example: a 404 with no usable error field yields the translated prefix followed
                // by NotFound.
                return (false, $"{TL("Server returned error:")} {response.StatusCode}");
            }
        }
        catch (Exception ex)
        {
            return (false, TL("Network error:") + " " + ex.Message);
        }
    }

    private string GetLicensePath()
    {
        return AppStoragePaths.GetAppDataFilePath(LicenseFileName);
    }

    /// <summary>
    /// A missing file or any read failure leaves IsPremium false; CurrentLicense is assigned only
    /// when the file exists, and it gets null if validation fails.
    /// </summary>
    public void LoadLicense()
    {
        try
        {
            string path = GetLicensePath();
            if (File.Exists(path))
            {
                string content = File.ReadAllText(path).Trim();
                IsPremium = ValidateLicense(content, out var info);
                CurrentLicense = info;
            }
            else
            {
                IsPremium = false;
            }
        }
        catch (Exception)
        {
            IsPremium = false;
        }
    }

    /// <summary>
    /// Writes the key exactly as given only after it validates, so an invalid key never replaces a
    /// stored one; a failed write propagates to the caller.
    /// </summary>
    public bool RegisterLicense(string licenseKey)
    {
        if (ValidateLicense(licenseKey, out var info))
        {
            string path = GetLicensePath();
            File.WriteAllText(path, licenseKey);
            CurrentLicense = info;
            IsPremium = true;
            LicenseChanged?.Invoke();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears both the current and the legacy file location, then resets state and notifies
    /// listeners.
    /// </summary>
    public void RemoveLicense()
    {
        DeleteLicenseFileIfPresent(GetLicensePath());
        DeleteLicenseFileIfPresent(AppStoragePaths.GetLegacyAppDataFilePath(LicenseFileName));

        IsPremium = false;
        CurrentLicense = null;
        LicenseChanged?.Invoke();
    }

    private static void DeleteLicenseFileIfPresent(string path)
    {
        if (File.Exists(path)) File.Delete(path);
    }

    /// <summary>
    /// Returns true and sets info only when every check passes; on any failure info stays null.
    /// Checks run in this order: format, signature, field count, tick parse, product, machine,
    /// expiry.
    /// </summary>
    public bool ValidateLicense(string licenseKey, out LicenseInfo? info)
    {
        info = null;
        if (string.IsNullOrWhiteSpace(licenseKey)) return false;

        try
        {
            // Base64 never contains a dot, so exactly two parts cleanly separate the payload from
            // the signature.
            string[] parts = licenseKey.Split('.');
            if (parts.Length != 2) return false;

            string payloadB64 = parts[0];
            string signatureB64 = parts[1];

            // Invalid Base64 throws FormatException, which the catch below turns into false.
            byte[] payloadBytes = Convert.FromBase64String(payloadB64);
            byte[] signatureBytes = Convert.FromBase64String(signatureB64);

            // 1. Verify RSA Digital Signature
            using (RSA rsa = RSA.Create())
            {
                rsa.FromXmlString(PublicKeyXml);
                // The signature covers the raw payload bytes and is checked before any field is
                // read, so editing a field without re-signing fails here.
                bool isAuthentic = rsa.VerifyData(payloadBytes, signatureBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                if (!isAuthentic) return false;
            }

            // 2. Parse and validate payload fields
            string payloadString = Encoding.UTF8.GetString(payloadBytes);
            string[] fields = payloadString.Split('|');
            // Expected shape is product|email|machine|type|ticks|order; extra trailing fields are
            // accepted and ignored.
            if (fields.Length < 6) return false;

            string productId = fields[0];
            string email = fields[1];
            string machineCode = fields[2];
            string licenseType = fields[3];
            if (!long.TryParse(fields[4], out long expirationTicks)) return false;
            string orderId = fields[5];

            // Verify product
            if (productId != "belderia") return false;

            // Verify machine code
            string currentMachineCode = MachineIdHelper.GetMachineId();
            // ANY lets the license work on any computer; otherwise the field must equal the
            // formatted hash from MachineIdHelper exactly, spaces included.
            if (machineCode != "ANY" && machineCode != currentMachineCode) return false;

            var licenseInfo = new LicenseInfo
            {
                ProductId = productId,
                Email = email,
                MachineCode = machineCode,
                Type = licenseType,
                ExpirationTicks = expirationTicks,
                OrderId = orderId
            };

            if (licenseInfo.IsExpired) return false;

            info = licenseInfo;
            return true;
        }
        catch (Exception ex)
        {
            // The inner empty catch keeps a logging failure from escaping, so validation errors
            // always end in false.
            try { File.AppendAllText(AppStoragePaths.GetAppDataFilePath("debug_log.txt"), $"[{DateTime.Now}] ValidateLicense error: {ex.GetType().Name}: {ex.Message}\n"); } catch { }
            return false;
        }
    }
}
