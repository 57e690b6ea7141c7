// Stands in for Syncfusion.Pdf.Security; PDFsharp 6.2.4's standard security handler does the encryption.
// Setting a password gives AES-256 (PDF security handler revision 6) on save; clearing both passwords of a
// loaded, decrypted document saves it without encryption. Permissions are not set (PDFsharp's defaults).
using PsDocument = PdfSharp.Pdf.PdfDocument;

namespace Syncfusion.Pdf.Security;

public enum PdfEncryptionKeySize { Key256Bit }

public enum PdfEncryptionAlgorithm { AES }

public class PdfSecurity
{
    private string _userPassword = string.Empty;
    private string _ownerPassword = string.Empty;
    private bool _changed;

    public PdfEncryptionKeySize KeySize { get; set; }

    public PdfEncryptionAlgorithm Algorithm { get; set; }

    public string UserPassword
    {
        get => _userPassword;
        set { _userPassword = value ?? string.Empty; _changed = true; }
    }

    public string OwnerPassword
    {
        get => _ownerPassword;
        set { _ownerPassword = value ?? string.Empty; _changed = true; }
    }

    /// <summary>Applied on save; a document whose passwords were never set keeps its encryption state.</summary>
    internal void ApplyTo(PsDocument document)
    {
        if (!_changed)
        {
            return;
        }

        if (_userPassword.Length == 0 && _ownerPassword.Length == 0)
        {
            document.SecurityHandler.SetEncryptionToNoneAndResetPasswords();
            return;
        }

        // Key256Bit with AES is the only combination callers ask for: PDF 2.0 / revision 6 AES-256.
        document.SecurityHandler.SetEncryption(PdfSharp.Pdf.Security.PdfDefaultEncryption.V5);
        document.SecuritySettings.UserPassword = _userPassword;
        document.SecuritySettings.OwnerPassword = _ownerPassword.Length > 0 ? _ownerPassword : _userPassword;
    }
}
