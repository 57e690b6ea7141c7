// Stands in for Syncfusion.OCRProcessor; Debian's tesseract program reads the text, PDFium renders, PDFsharp writes the text layer.
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.OCRProcessor;

public enum PageSegMode { Auto }

public class OcrImageEnhancementOptions
{
    public bool IsGrayscaleEnabled { get; set; }
    public bool IsDeskewEnabled { get; set; }
    public bool IsDenoiseEnabled { get; set; }
    public bool IsConstrastEnabled { get; set; }
    public bool IsBinarizeEnabled { get; set; }
}

public class OCRSettings
{
    public string Language { get; set; } = "eng";
    public PdfConformanceLevel Conformance { get; set; }
    public PageSegMode PageSegment { get; set; }
    public bool IsImageStraighteningEnabled { get; set; }
    public string TempFolder { get; set; } = "";
    public OcrImageEnhancementOptions ImageEnhancementOptions { get; set; } = new();
}

public class OCRProcessor : IDisposable
{
    public OCRSettings Settings { get; } = new();
    public string TesseractPath { get; set; } = "";
    public string TessDataPath { get; set; } = "";
    public string PerformOCR(PdfLoadedDocument document) => throw new NotImplementedException();
    public string PerformOCR(PdfLoadedDocument document, string tessDataPath) => throw new NotImplementedException();
    public void Dispose() => throw new NotImplementedException();
}
