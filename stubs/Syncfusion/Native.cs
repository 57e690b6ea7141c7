// Shared plumbing of the Syncfusion stand-in, not part of its public surface:
// PDFium (libpdfium.so from bblanchon.PDFium.Linux, imported as "pdfium") for rendering, text and images,
// and a small PNG writer on System.IO.Compression's ZLibStream.
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace Syncfusion.Internal;

/// <summary>PDFium calls. Every use runs under one lock, between FPDF_InitLibrary and FPDF_DestroyLibrary.</summary>
internal static class Pdfium
{
    private static readonly object Lock = new();

    public const int BitmapGray = 1, BitmapBgr = 2, BitmapBgrx = 3, BitmapBgra = 4;
    private const int RenderAnnotations = 0x01, RenderGrayscale = 0x08;
    private const int PageObjectImage = 3, PageObjectForm = 5;

    [DllImport("pdfium")] private static extern void FPDF_InitLibrary();
    [DllImport("pdfium")] private static extern void FPDF_DestroyLibrary();
    [DllImport("pdfium")] private static extern IntPtr FPDF_LoadMemDocument64(IntPtr data, nuint size, [MarshalAs(UnmanagedType.LPUTF8Str)] string? password);
    [DllImport("pdfium")] private static extern void FPDF_CloseDocument(IntPtr document);
    [DllImport("pdfium")] private static extern uint FPDF_GetLastError();
    [DllImport("pdfium")] private static extern int FPDF_GetPageCount(IntPtr document);
    [DllImport("pdfium")] private static extern IntPtr FPDF_LoadPage(IntPtr document, int index);
    [DllImport("pdfium")] private static extern void FPDF_ClosePage(IntPtr page);
    [DllImport("pdfium")] private static extern float FPDF_GetPageWidthF(IntPtr page);
    [DllImport("pdfium")] private static extern float FPDF_GetPageHeightF(IntPtr page);
    [DllImport("pdfium")] private static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr firstScan, int stride);
    [DllImport("pdfium")] private static extern void FPDFBitmap_Destroy(IntPtr bitmap);
    [DllImport("pdfium")] private static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);
    [DllImport("pdfium")] private static extern IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);
    [DllImport("pdfium")] private static extern int FPDFBitmap_GetWidth(IntPtr bitmap);
    [DllImport("pdfium")] private static extern int FPDFBitmap_GetHeight(IntPtr bitmap);
    [DllImport("pdfium")] private static extern int FPDFBitmap_GetStride(IntPtr bitmap);
    [DllImport("pdfium")] private static extern int FPDFBitmap_GetFormat(IntPtr bitmap);
    [DllImport("pdfium")] private static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);
    [DllImport("pdfium")] private static extern int FPDFPage_CountObjects(IntPtr page);
    [DllImport("pdfium")] private static extern IntPtr FPDFPage_GetObject(IntPtr page, int index);
    [DllImport("pdfium")] private static extern int FPDFFormObj_CountObjects(IntPtr formObject);
    [DllImport("pdfium")] private static extern IntPtr FPDFFormObj_GetObject(IntPtr formObject, uint index);
    [DllImport("pdfium")] private static extern int FPDFPageObj_GetType(IntPtr pageObject);
    [DllImport("pdfium")] private static extern IntPtr FPDFImageObj_GetBitmap(IntPtr imageObject);
    [DllImport("pdfium")] private static extern IntPtr FPDFImageObj_GetRenderedBitmap(IntPtr document, IntPtr page, IntPtr imageObject);
    [DllImport("pdfium")] private static extern IntPtr FPDFText_LoadPage(IntPtr page);
    [DllImport("pdfium")] private static extern void FPDFText_ClosePage(IntPtr textPage);
    [DllImport("pdfium")] private static extern int FPDFText_CountChars(IntPtr textPage);
    [DllImport("pdfium")] private static extern int FPDFText_GetText(IntPtr textPage, int startIndex, int count, [Out] ushort[] result);

    /// <summary>Opens the PDF bytes in PDFium and runs the work on the document handle.</summary>
    private static T WithDocument<T>(byte[] pdf, string? password, Func<IntPtr, T> work)
    {
        lock (Lock)
        {
            FPDF_InitLibrary();
            GCHandle pin = GCHandle.Alloc(pdf, GCHandleType.Pinned);
            try
            {
                IntPtr document = FPDF_LoadMemDocument64(pin.AddrOfPinnedObject(), (nuint)pdf.Length, password);
                if (document == IntPtr.Zero)
                {
                    throw new InvalidOperationException($"PDFium could not open the document (error {FPDF_GetLastError()}).");
                }

                try
                {
                    return work(document);
                }
                finally
                {
                    FPDF_CloseDocument(document);
                }
            }
            finally
            {
                pin.Free();
                FPDF_DestroyLibrary();
            }
        }
    }

    private static T WithPage<T>(byte[] pdf, string? password, int pageIndex, Func<IntPtr, IntPtr, T> work)
    {
        return WithDocument(pdf, password, document =>
        {
            IntPtr page = FPDF_LoadPage(document, pageIndex);
            if (page == IntPtr.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(pageIndex), $"PDFium could not load page {pageIndex}.");
            }

            try
            {
                return work(document, page);
            }
            finally
            {
                FPDF_ClosePage(page);
            }
        });
    }

    public static int PageCount(byte[] pdf, string? password) => WithDocument(pdf, password, FPDF_GetPageCount);

    /// <summary>Renders a page at the given resolution and returns it as PNG bytes with its pixel size.</summary>
    public static (byte[] Png, int Width, int Height) RenderPage(byte[] pdf, string? password, int pageIndex, float dpi, bool keepTransparency, bool skipAnnotations, bool grayscale = false)
    {
        return WithPage(pdf, password, pageIndex, (_, page) =>
        {
            int width = Math.Max(1, (int)Math.Round(FPDF_GetPageWidthF(page) * dpi / 72f));
            int height = Math.Max(1, (int)Math.Round(FPDF_GetPageHeightF(page) * dpi / 72f));
            IntPtr bitmap = FPDFBitmap_CreateEx(width, height, BitmapBgra, IntPtr.Zero, 0);
            if (bitmap == IntPtr.Zero)
            {
                throw new InvalidOperationException("PDFium could not allocate the page bitmap.");
            }

            try
            {
                FPDFBitmap_FillRect(bitmap, 0, 0, width, height, keepTransparency ? 0x00000000u : 0xFFFFFFFFu);
                int flags = (skipAnnotations ? 0 : RenderAnnotations) | (grayscale ? RenderGrayscale : 0);
                FPDF_RenderPageBitmap(bitmap, page, 0, 0, width, height, 0, flags);
                return (EncodeBitmap(bitmap, keepTransparency), width, height);
            }
            finally
            {
                FPDFBitmap_Destroy(bitmap);
            }
        });
    }

    /// <summary>Returns every image object of the page, form XObjects included, as PNG bytes.</summary>
    public static List<byte[]> ExtractImages(byte[] pdf, string? password, int pageIndex)
    {
        return WithPage(pdf, password, pageIndex, (document, page) =>
        {
            List<byte[]> images = [];
            int count = FPDFPage_CountObjects(page);
            for (int i = 0; i < count; i++)
            {
                CollectImages(document, page, FPDFPage_GetObject(page, i), images);
            }

            return images;
        });
    }

    private static void CollectImages(IntPtr document, IntPtr page, IntPtr pageObject, List<byte[]> images)
    {
        int type = FPDFPageObj_GetType(pageObject);
        if (type == PageObjectForm)
        {
            int count = FPDFFormObj_CountObjects(pageObject);
            for (int i = 0; i < count; i++)
            {
                CollectImages(document, page, FPDFFormObj_GetObject(pageObject, (uint)i), images);
            }

            return;
        }

        if (type != PageObjectImage)
        {
            return;
        }

        IntPtr bitmap = FPDFImageObj_GetBitmap(pageObject);
        if (bitmap == IntPtr.Zero)
        {
            bitmap = FPDFImageObj_GetRenderedBitmap(document, page, pageObject);
        }

        if (bitmap == IntPtr.Zero)
        {
            return;
        }

        try
        {
            images.Add(EncodeBitmap(bitmap, keepAlpha: FPDFBitmap_GetFormat(bitmap) == BitmapBgra));
        }
        finally
        {
            FPDFBitmap_Destroy(bitmap);
        }
    }

    /// <summary>All characters of the page's text layer, in PDFium's reading order.</summary>
    public static string ExtractText(byte[] pdf, string? password, int pageIndex)
    {
        return WithPage(pdf, password, pageIndex, (_, page) =>
        {
            IntPtr textPage = FPDFText_LoadPage(page);
            if (textPage == IntPtr.Zero)
            {
                return string.Empty;
            }

            try
            {
                int count = FPDFText_CountChars(textPage);
                if (count <= 0)
                {
                    return string.Empty;
                }

                ushort[] buffer = new ushort[count + 1];
                int written = FPDFText_GetText(textPage, 0, count, buffer);
                int length = Math.Max(0, Math.Min(written - 1, count));
                char[] chars = new char[length];
                for (int i = 0; i < length; i++)
                {
                    chars[i] = (char)buffer[i];
                }

                return new string(chars);
            }
            finally
            {
                FPDFText_ClosePage(textPage);
            }
        });
    }

    private static byte[] EncodeBitmap(IntPtr bitmap, bool keepAlpha)
    {
        int width = FPDFBitmap_GetWidth(bitmap);
        int height = FPDFBitmap_GetHeight(bitmap);
        int stride = FPDFBitmap_GetStride(bitmap);
        int format = FPDFBitmap_GetFormat(bitmap);
        byte[] pixels = new byte[stride * height];
        Marshal.Copy(FPDFBitmap_GetBuffer(bitmap), pixels, 0, pixels.Length);
        return Png.Encode(width, height, pixels, stride, format, keepAlpha);
    }
}

/// <summary>Writes PDFium bitmaps (gray, BGR, BGRx, BGRA) as 8-bit PNG: gray, RGB or RGBA.</summary>
internal static class Png
{
    private static readonly uint[] CrcTable = BuildCrcTable();

    public static byte[] Encode(int width, int height, byte[] pixels, int stride, int format, bool keepAlpha)
    {
        int sourceBytes = format switch { Pdfium.BitmapGray => 1, Pdfium.BitmapBgr => 3, _ => 4 };
        bool alpha = keepAlpha && format == Pdfium.BitmapBgra;
        int channels = format == Pdfium.BitmapGray ? 1 : alpha ? 4 : 3;
        byte colorType = channels switch { 1 => 0, 3 => 2, _ => 6 };

        // Each row starts with filter type 0 (none).
        byte[] raw = new byte[(width * channels + 1) * height];
        int o = 0;
        for (int y = 0; y < height; y++)
        {
            raw[o++] = 0;
            int s = y * stride;
            for (int x = 0; x < width; x++, s += sourceBytes)
            {
                if (channels == 1)
                {
                    raw[o++] = pixels[s];
                    continue;
                }

                raw[o++] = pixels[s + 2];
                raw[o++] = pixels[s + 1];
                raw[o++] = pixels[s];
                if (alpha)
                {
                    raw[o++] = pixels[s + 3];
                }
            }
        }

        using MemoryStream compressed = new();
        using (ZLibStream zlib = new(compressed, CompressionLevel.Fastest, leaveOpen: true))
        {
            zlib.Write(raw, 0, raw.Length);
        }

        using MemoryStream png = new();
        png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
        byte[] header = new byte[13];
        WriteBigEndian(header, 0, (uint)width);
        WriteBigEndian(header, 4, (uint)height);
        header[8] = 8;
        header[9] = colorType;
        WriteChunk(png, "IHDR", header);
        WriteChunk(png, "IDAT", compressed.ToArray());
        WriteChunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void WriteChunk(Stream output, string type, byte[] data)
    {
        byte[] buffer = new byte[12 + data.Length];
        WriteBigEndian(buffer, 0, (uint)data.Length);
        for (int i = 0; i < 4; i++)
        {
            buffer[4 + i] = (byte)type[i];
        }

        Buffer.BlockCopy(data, 0, buffer, 8, data.Length);
        uint crc = 0xFFFFFFFF;
        for (int i = 4; i < 8 + data.Length; i++)
        {
            crc = CrcTable[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
        }

        WriteBigEndian(buffer, 8 + data.Length, crc ^ 0xFFFFFFFF);
        output.Write(buffer);
    }

    private static void WriteBigEndian(byte[] buffer, int offset, uint value)
    {
        buffer[offset] = (byte)(value >> 24);
        buffer[offset + 1] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)(value >> 8);
        buffer[offset + 3] = (byte)value;
    }

    private static uint[] BuildCrcTable()
    {
        uint[] table = new uint[256];
        for (uint n = 0; n < 256; n++)
        {
            uint c = n;
            for (int k = 0; k < 8; k++)
            {
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }

            table[n] = c;
        }

        return table;
    }
}
