/*
 * Appends the OCR pipeline's decisions to a log in the app data folder. Writing never throws,
 * because it is called from catch blocks.
 */
using System;
using System.IO;

namespace BeldeRia.Core.Services;

public static class SmartOcrLog
{
    public static void Write(string message)
    {
        try
        {
            File.AppendAllText(AppStoragePaths.GetAppDataFilePath("smart-ocr.log"), $"[{DateTime.Now}] {message}\n");
        }
        catch
        {
        }
    }
}
