// Stands in for Syncfusion.DocIO and Syncfusion.DocIO.DLS (a Word file of page pictures); DocumentFormat.OpenXml 3.5.1 does the work.
using Syncfusion.Drawing;

namespace Syncfusion.DocIO
{
    public enum FormatType { Docx }
}

namespace Syncfusion.DocIO.DLS
{
    using Syncfusion.DocIO;

    public interface IWSection
    {
        WPageSetup PageSetup { get; }
        IWParagraph AddParagraph();
    }

    public interface IWParagraph
    {
        IWPicture AppendPicture(Stream imageStream);
    }

    public interface IWPicture
    {
        float Width { get; set; }
        float Height { get; set; }
    }

    public class MarginsF
    {
        public float All { set => throw new NotImplementedException(); }
    }

    public class WPageSetup
    {
        public SizeF PageSize { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public MarginsF Margins => throw new NotImplementedException();
    }

    public class WordDocument : IDisposable
    {
        public IWSection AddSection() => throw new NotImplementedException();
        public void Save(Stream stream, FormatType formatType) => throw new NotImplementedException();
        public void Dispose() => throw new NotImplementedException();
    }
}
