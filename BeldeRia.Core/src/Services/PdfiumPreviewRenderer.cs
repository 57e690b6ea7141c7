/*
 * Renders one PDF page into a BGRA pixel buffer through native PDFium calls, for previews.
 * RenderPagePreview checks its inputs and scales the page to the requested width while
 * keeping the aspect ratio. RenderPageBitmap then draws into a pinned managed buffer that PDFium
 * writes into directly. A static lock serialises all rendering, and each call initialises the
 * library and tears it down afterwards, so document and page handles must be closed before it is
 * destroyed.
 */
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;

namespace BeldeRia.Core.Services;

[SupportedOSPlatform("windows")]
public sealed class PdfiumPreviewRenderer : IPdfPreviewRenderer
{
    /// <summary>
    /// Used when the caller passes a width of zero or less.
    /// </summary>
    private const int PreviewFallbackWidth = 280;
    /// <summary>
    /// Four-byte BGRA pixels, matching a stride of four times the width.
    /// </summary>
    private const int PdfiumBitmapFormatBgra = 4;
    /// <summary>
    /// Combined with bitwise OR: annotations are drawn and text uses LCD-optimised rendering.
    /// </summary>
    private const int PdfiumRenderAnnot = 0x01;
    private const int PdfiumRenderLcdText = 0x02;
    /// <summary>
    /// One lock shared by all instances, because library init and destroy act on the whole process
    /// and every render pairs them.
    /// </summary>
    private static readonly object RenderLock = new();

    private static string TL(string text) => LanguageService.Current?.TranslateLiteral(text) ?? text;

    public PdfPreviewFrame? RenderPagePreview(string inputPath, int pageIndex, int maxWidth = PreviewFallbackWidth)
    {
        if (!File.Exists(inputPath))
        {
            return null;
        }

        if (pageIndex < 0)
        {
            return null;
        }

        // Example: a maxWidth of 0 or -5 becomes 280.
        int targetWidth = maxWidth > 0 ? maxWidth : PreviewFallbackWidth;

        lock (RenderLock)
        {
            // Initialised inside the lock and destroyed in the finally block, so every path,
            // including a load exception, tears the library down.
            PdfiumNative.FPDF_InitLibrary();
            try
            {
                // Using declarations dispose in reverse order at the end of the try block, closing
                // the page and then the document before the library is destroyed.
                using var document = PdfiumDocumentHandle.Load(inputPath);
                // Page indices are zero-based; an index at or beyond the count yields null rather
                // than an exception.
                if (pageIndex >= document.PageCount)
                {
                    return null;
                }

                using var page = document.LoadPage(pageIndex);
                float pageWidth = PdfiumNative.FPDF_GetPageWidthF(page.Handle);
                float pageHeight = PdfiumNative.FPDF_GetPageHeightF(page.Handle);
                if (pageWidth <= 0f || pageHeight <= 0f)
                {
                    return null;
                }

                int bitmapWidth = Math.Max(1, targetWidth);
                // Example: a 612 by 792 page at width 280 gives 792 × 280 / 612 ≈ 362.35, rounded
                // to 362; Math.Max keeps each side at least one pixel.
                int bitmapHeight = Math.Max(1, (int)Math.Round(pageHeight * (bitmapWidth / pageWidth)));
                return RenderPageBitmap(inputPath, pageIndex, bitmapWidth, page.Handle, bitmapHeight);
            }
            finally
            {
                PdfiumNative.FPDF_DestroyLibrary();
            }
        }
    }

    /// <summary>
    /// Fills the bitmap white, draws the page, and returns a copy of the pixels; the native bitmap
    /// is destroyed before the buffer is unpinned.
    /// </summary>
    private static PdfPreviewFrame RenderPageBitmap(string inputPath, int pageIndex, int width, nint pageHandle, int height)
    {
        // No row padding, so the buffer holds stride × height bytes; for 280 by 362 that is 1120 ×
        // 362 = 405,440 bytes.
        int stride = width * 4;
        byte[] buffer = new byte[stride * height];
        // Pinning stops the garbage collector from moving the array while native code writes into
        // it.
        GCHandle bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            nint bitmapHandle = PdfiumNative.FPDFBitmap_CreateEx(width, height, PdfiumBitmapFormatBgra, bufferHandle.AddrOfPinnedObject(), stride);
            if (bitmapHandle == nint.Zero)
            {
                throw new InvalidOperationException(TL("pdfium failed to allocate a preview bitmap."));
            }

            try
            {
                // A fresh buffer is all zero, which is transparent black, so areas the page leaves
                // undrawn come out opaque white instead.
                PdfiumNative.FPDFBitmap_FillRect(bitmapHandle, 0, 0, width, height, 0xFFFFFFFF);
                PdfiumNative.FPDF_RenderPageBitmap(
                    bitmapHandle,
                    pageHandle,
                    0,
                    0,
                    width,
                    height,
                    0,
                    PdfiumRenderAnnot | PdfiumRenderLcdText);

                byte[] pixels = new byte[buffer.Length];
                Buffer.BlockCopy(buffer, 0, pixels, 0, buffer.Length);
                // The key joins path, page and width, so the same page rendered at another width
                // gets a different key.
                return new PdfPreviewFrame($"{inputPath}|{pageIndex}|{width}", width, height, stride, pixels);
            }
            finally
            {
                PdfiumNative.FPDFBitmap_Destroy(bitmapHandle);
            }
        }
        finally
        {
            bufferHandle.Free();
        }
    }

    /// <summary>
    /// Owns a document handle and reads the page count once when built; Dispose closes the document
    /// once and ignores later calls.
    /// </summary>
    private sealed class PdfiumDocumentHandle : IDisposable
    {
        private bool _disposed;

        private PdfiumDocumentHandle(nint handle)
        {
            Handle = handle;
            PageCount = PdfiumNative.FPDF_GetPageCount(handle);
        }

        public nint Handle { get; }

        public int PageCount { get; }

        public static PdfiumDocumentHandle Load(string inputPath)
        {
            // No password is passed, so a document that needs one does not load and the method
            // throws with PDFium's error code.
            nint handle = PdfiumNative.FPDF_LoadDocument(inputPath, null);
            if (handle == nint.Zero)
            {
                throw new InvalidOperationException(string.Format(TL("pdfium failed to load PDF document. Error code: {0}"), PdfiumNative.FPDF_GetLastError()));
            }

            return new PdfiumDocumentHandle(handle);
        }

        /// <summary>
        /// Throws with PDFium's last error when the page cannot be loaded; the caller disposes the
        /// page before the document.
        /// </summary>
        public PdfiumPageHandle LoadPage(int pageIndex)
        {
            nint handle = PdfiumNative.FPDF_LoadPage(Handle, pageIndex);
            if (handle == nint.Zero)
            {
                throw new InvalidOperationException(string.Format(TL("pdfium failed to load page {0}. Error code: {1}"), pageIndex, PdfiumNative.FPDF_GetLastError()));
            }

            return new PdfiumPageHandle(handle);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            PdfiumNative.FPDF_CloseDocument(Handle);
            _disposed = true;
        }
    }

    /// <summary>
    /// Owns a page handle and closes it at most once.
    /// </summary>
    private sealed class PdfiumPageHandle : IDisposable
    {
        private bool _disposed;

        public PdfiumPageHandle(nint handle)
        {
            Handle = handle;
        }

        public nint Handle { get; }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            PdfiumNative.FPDF_ClosePage(Handle);
            _disposed = true;
        }
    }

    /// <summary>
    /// Entry points in pdfium.dll, called with the cdecl convention; string arguments are
    /// marshalled as UTF-8.
    /// </summary>
    private static class PdfiumNative
    {
        // On Linux the package ships libpdfium.so, which .NET does not probe for "pdfium.dll".
        static PdfiumNative() => NativeLibrary.SetDllImportResolver(typeof(PdfiumNative).Assembly,
            (name, assembly, path) => name == "pdfium.dll" ? NativeLibrary.Load("pdfium", assembly, path) : nint.Zero);

        [DllImport("pdfium.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FPDF_InitLibrary();

        [DllImport("pdfium.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FPDF_DestroyLibrary();

        [DllImport("pdfium.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint FPDF_LoadDocument(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string filePath,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string? password);

        [DllImport("pdfium.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FPDF_CloseDocument(nint document);

        [DllImport("pdfium.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int FPDF_GetPageCount(nint document);

        [DllImport("pdfium.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint FPDF_LoadPage(nint document, int pageIndex);

        [DllImport("pdfium.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FPDF_ClosePage(nint page);

        [DllImport("pdfium.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern float FPDF_GetPageWidthF(nint page);

        [DllImport("pdfium.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern float FPDF_GetPageHeightF(nint page);

        [DllImport("pdfium.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint FPDFBitmap_CreateEx(int width, int height, int format, nint firstScan, int stride);

        [DllImport("pdfium.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FPDFBitmap_Destroy(nint bitmap);

        [DllImport("pdfium.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FPDFBitmap_FillRect(nint bitmap, int left, int top, int width, int height, uint color);

        [DllImport("pdfium.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FPDF_RenderPageBitmap(
            nint bitmap,
            nint page,
            int startX,
            int startY,
            int sizeX,
            int sizeY,
            int rotate,
            int flags);

        [DllImport("pdfium.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint FPDF_GetLastError();
    }

}
