// Stands in for Syncfusion.DocIO and Syncfusion.DocIO.DLS: a Word file whose sections each hold page-sized
// pictures; DocumentFormat.OpenXml 3.5.1 writes it.
// Only what the callers use: sections with a page size and margins, paragraphs holding inline pictures
// (PNG, JPEG, BMP or GIF bytes, copied when appended). Saved as .docx only, images under word/media.
using System.IO.Packaging;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Syncfusion.Drawing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using WDrawing = DocumentFormat.OpenXml.Wordprocessing.Drawing;

namespace Syncfusion.DocIO
{
    /// <summary>
    /// Docx is the only value here; Syncfusion's FormatType also has Doc, Rtf, Txt, Html and other
    /// formats.
    /// </summary>
    public enum FormatType { Docx }
}

namespace Syncfusion.DocIO.DLS
{
    using Syncfusion.DocIO;

    /// <summary>
    /// Only the page setup and AddParagraph are offered; Syncfusion's IWSection also exposes the
    /// section's Body, Paragraphs and Tables.
    /// </summary>
    public interface IWSection
    {
        WPageSetup PageSetup { get; }
        IWParagraph AddParagraph();
    }

    public interface IWParagraph
    {
        /// <summary>
        /// AppendPicture is the only member here; Syncfusion's IWParagraph also appends text,
        /// fields and other items.
        /// </summary>
        IWPicture AppendPicture(Stream imageStream);
    }

    public interface IWPicture
    {
        float Width { get; set; }
        float Height { get; set; }
    }

    /// <summary>Page margins in points.</summary>
    public class MarginsF
    {
        /// <summary>The same margin on all four sides; one inch unless set.</summary>
        public float All { get; set; } = 72;
    }

    public class WPageSetup
    {
        /// <summary>Width and height in points; Letter unless set.</summary>
        public SizeF PageSize { get; set; } = new(612, 792);

        public MarginsF Margins { get; } = new();
    }

    internal sealed class WSection : IWSection
    {
        public WPageSetup PageSetup { get; } = new();

        public List<WParagraph> Paragraphs { get; } = [];

        public IWParagraph AddParagraph()
        {
            WParagraph paragraph = new();
            Paragraphs.Add(paragraph);
            return paragraph;
        }
    }

    internal sealed class WParagraph : IWParagraph
    {
        public List<WPicture> Pictures { get; } = [];

        /// <summary>Copies the image bytes now; the stream may be closed before the document is saved.</summary>
        public IWPicture AppendPicture(Stream imageStream)
        {
            if (imageStream.CanSeek)
            {
                imageStream.Position = 0;
            }

            using MemoryStream copy = new();
            imageStream.CopyTo(copy);
            WPicture picture = new(copy.ToArray());
            Pictures.Add(picture);
            return picture;
        }
    }

    internal sealed class WPicture : IWPicture
    {
        /// <summary>
        /// Only a PNG gets a starting size here, at 0.75 points per pixel, so 800 by 600 pixels
        /// becomes 600 by 450 points; JPEG, BMP and GIF pictures stay at 0 by 0 until Width and
        /// Height are set, whereas Syncfusion sizes every picture from its image.
        /// </summary>
        public WPicture(byte[] data)
        {
            Data = data;
            // A PNG's own pixel size at 96 dpi until the caller sets the size in points.
            if (data.Length > 24 && data[0] == 0x89 && data[1] == 0x50)
            {
                Width = ReadBigEndian(data, 16) * 0.75f;
                Height = ReadBigEndian(data, 20) * 0.75f;
            }
        }

        public byte[] Data { get; }

        public float Width { get; set; }

        public float Height { get; set; }

        private static uint ReadBigEndian(byte[] data, int offset) =>
            (uint)(data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3]);
    }

    /// <summary>
    /// Only a new document can be built and saved here; Syncfusion's WordDocument can also open
    /// existing files and exposes Sections and Close.
    /// </summary>
    public class WordDocument : IDisposable
    {
        private const long EmuPerPoint = 12700;
        private readonly List<WSection> _sections = [];

        public IWSection AddSection()
        {
            WSection section = new();
            _sections.Add(section);
            return section;
        }

        /// <summary>Writes a .docx; each section is a Word section with its own page size and margins.</summary>
        public void Save(Stream stream, FormatType formatType)
        {
            using MemoryStream buffer = new();
            // The formatType argument is ignored and every call writes .docx, while Syncfusion
            // writes the format asked for.
            using (WordprocessingDocument document = WordprocessingDocument.Create(buffer, WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = document.AddMainDocumentPart();
                Body body = new();
                uint pictureId = 1;
                for (int s = 0; s < _sections.Count; s++)
                {
                    WSection section = _sections[s];
                    List<Paragraph> paragraphs = [];
                    foreach (WParagraph source in section.Paragraphs)
                    {
                        Paragraph paragraph = new(new ParagraphProperties(new SpacingBetweenLines { Before = "0", After = "0", Line = "240", LineRule = LineSpacingRuleValues.Auto }));
                        foreach (WPicture picture in source.Pictures)
                        {
                            ImagePart part = main.AddImagePart(GetImageType(picture.Data));
                            using (MemoryStream data = new(picture.Data, writable: false))
                            {
                                part.FeedData(data);
                            }

                            paragraph.Append(new Run(CreateDrawing(main.GetIdOfPart(part), picture, pictureId++)));
                        }

                        paragraphs.Add(paragraph);
                    }

                    SectionProperties properties = CreateSectionProperties(section.PageSetup);
                    if (s == _sections.Count - 1)
                    {
                        body.Append(paragraphs);
                        body.Append(properties);
                        continue;
                    }

                    // A section other than the last ends with a paragraph that carries its properties.
                    if (paragraphs.Count == 0)
                    {
                        paragraphs.Add(new Paragraph(new ParagraphProperties()));
                    }

                    Paragraph last = paragraphs[^1];
                    (last.ParagraphProperties ??= new ParagraphProperties()).Append(properties);
                    body.Append(paragraphs);
                }

                main.Document = new Document(body);
                main.Document.Save();
            }

            MoveMediaUnderWord(buffer);
            buffer.Position = 0;
            buffer.CopyTo(stream);
        }

        /// <summary>
        /// The SDK stores image parts in /media; Word keeps them in /word/media. Moves them there and
        /// points the document's relationships (same ids) at the new place.
        /// </summary>
        private static void MoveMediaUnderWord(MemoryStream buffer)
        {
            using Package package = Package.Open(buffer, FileMode.Open, FileAccess.ReadWrite);
            PackagePart main = package.GetPart(new Uri("/word/document.xml", UriKind.Relative));
            foreach (PackageRelationship relationship in main.GetRelationships().ToList())
            {
                Uri oldUri = PackUriHelper.ResolvePartUri(main.Uri, relationship.TargetUri);
                if (!oldUri.OriginalString.StartsWith("/media/", StringComparison.Ordinal))
                {
                    continue;
                }

                PackagePart oldPart = package.GetPart(oldUri);
                string name = Path.GetFileName(oldUri.OriginalString);
                PackagePart newPart = package.CreatePart(new Uri("/word/media/" + name, UriKind.Relative), oldPart.ContentType, CompressionOption.Normal);
                using (Stream source = oldPart.GetStream(FileMode.Open, FileAccess.Read))
                using (Stream target = newPart.GetStream(FileMode.Create, FileAccess.Write))
                {
                    source.CopyTo(target);
                }

                main.DeleteRelationship(relationship.Id);
                main.CreateRelationship(new Uri("media/" + name, UriKind.Relative), TargetMode.Internal, relationship.RelationshipType, relationship.Id);
                package.DeletePart(oldUri);
            }
        }

        public void Dispose()
        {
            _sections.Clear();
            GC.SuppressFinalize(this);
        }

        private static SectionProperties CreateSectionProperties(WPageSetup setup)
        {
            uint width = (uint)Math.Round(setup.PageSize.Width * 20);
            uint height = (uint)Math.Round(setup.PageSize.Height * 20);
            int margin = (int)Math.Round(setup.Margins.All * 20);
            PageSize size = new() { Width = width, Height = height };
            if (width > height)
            {
                size.Orient = PageOrientationValues.Landscape;
            }

            return new SectionProperties(
                new SectionType { Val = SectionMarkValues.NextPage },
                size,
                new PageMargin { Top = margin, Bottom = margin, Left = (uint)margin, Right = (uint)margin, Header = 0, Footer = 0, Gutter = 0 });
        }

        private static PartTypeInfo GetImageType(byte[] data) => data switch
        {
            [0xFF, 0xD8, ..] => ImagePartType.Jpeg,
            [(byte)'B', (byte)'M', ..] => ImagePartType.Bmp,
            [(byte)'G', (byte)'I', (byte)'F', ..] => ImagePartType.Gif,
            _ => ImagePartType.Png,
        };

        private static WDrawing CreateDrawing(string relationshipId, WPicture picture, uint id)
        {
            long cx = (long)Math.Round(picture.Width * EmuPerPoint);
            long cy = (long)Math.Round(picture.Height * EmuPerPoint);
            return new WDrawing(
                new DW.Inline(
                    new DW.Extent { Cx = cx, Cy = cy },
                    new DW.EffectExtent { LeftEdge = 0L, TopEdge = 0L, RightEdge = 0L, BottomEdge = 0L },
                    new DW.DocProperties { Id = id, Name = $"Picture {id}" },
                    new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks { NoChangeAspect = true }),
                    new A.Graphic(
                        new A.GraphicData(
                            new PIC.Picture(
                                new PIC.NonVisualPictureProperties(
                                    new PIC.NonVisualDrawingProperties { Id = id, Name = $"picture{id}" },
                                    new PIC.NonVisualPictureDrawingProperties()),
                                new PIC.BlipFill(
                                    new A.Blip { Embed = relationshipId },
                                    new A.Stretch(new A.FillRectangle())),
                                new PIC.ShapeProperties(
                                    new A.Transform2D(
                                        new A.Offset { X = 0L, Y = 0L },
                                        new A.Extents { Cx = cx, Cy = cy }),
                                    new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                        { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
                {
                    DistanceFromTop = 0U,
                    DistanceFromBottom = 0U,
                    DistanceFromLeft = 0U,
                    DistanceFromRight = 0U,
                });
        }
    }
}
