// Stands in for Syncfusion.Pdf.Security; PDFsharp 6.2.4's standard security handler does the encryption.
namespace Syncfusion.Pdf.Security;

public enum PdfEncryptionKeySize { Key256Bit }

public enum PdfEncryptionAlgorithm { AES }

public class PdfSecurity
{
    public PdfEncryptionKeySize KeySize { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public PdfEncryptionAlgorithm Algorithm { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public string UserPassword { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public string OwnerPassword { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
}
