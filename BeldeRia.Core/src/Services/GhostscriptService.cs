/*
 * Finds a Ghostscript console executable, downloads its installer, and runs Ghostscript to rewrite
 * a PDF at a chosen compression level. Detection tries PATH first, then registry keys under the
 * local machine hive, then version folders under the Program Files folders. It stops at the first
 * console executable found and prefers the 64-bit name in each folder. Callers hand the found path
 * to OptimizeAsync, which starts Ghostscript as a hidden process and waits for it to exit.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace BeldeRia.Core.Services;

[SupportedOSPlatform("windows")]
public class GhostscriptService : IGhostscriptService
{
    private const string GS_DOWNLOAD_URL = "https://github.com/ArtifexSoftware/ghostpdl-downloads/releases/download/gs10070/gs10070w64.exe";
    private static readonly string[] GS_REG_PATHS =
    [
        @"SOFTWARE\Artifex\GPL Ghostscript",
        @"SOFTWARE\Artifex\Aladdin Ghostscript",
        @"SOFTWARE\GPL Ghostscript",
        @"SOFTWARE\Aladdin Ghostscript",
        @"SOFTWARE\WOW6432Node\Artifex\GPL Ghostscript",
        @"SOFTWARE\WOW6432Node\Artifex\Aladdin Ghostscript"
    ];
    private static readonly string[] GS_EXECUTABLES = ["gswin64c.exe", "gswin32c.exe"];

    private static string TL(string text) => LanguageService.Current?.TranslateLiteral(text) ?? text;

    /// <summary>
    /// Returns false with exePath null when nothing is found. An exception during registry or
    /// folder probing is swallowed and is also reported as not found.
    /// </summary>
    public bool IsGhostscriptInstalled(out string? exePath)
    {
        exePath = null;

        // 1. Search system PATH
        foreach (var exe in GS_EXECUTABLES)
        {
            if (TrySearchPath(exe, out exePath)) return true;
        }

        // 2. Registry
        try
        {
            foreach (var path in GS_REG_PATHS)
            {
                using var key = Registry.LocalMachine.OpenSubKey(path);
                if (key == null) continue;

                // Version subkeys are ordered as plain strings, descending, so higher-sorting
                // names are tried first. For example, "9.56" is tried before "10.07".
                var versions = key.GetSubKeyNames().OrderByDescending(v => v);
                foreach (var ver in versions)
                {
                    using var verKey = key.OpenSubKey(ver);
                    if (verKey == null) continue;

                    // The folder of the GS_DLL path is searched first. Then the key's default
                    // value is tried as a root, first its bin subfolder and then the root itself.
                    var dll = verKey.GetValue("GS_DLL") as string;
                    if (!string.IsNullOrEmpty(dll))
                    {
                        var binDir = Path.GetDirectoryName(dll);
                        if (binDir != null && TryFindExeInDir(binDir, out exePath)) return true;
                    }

                    var installDir = verKey.GetValue(null) as string;
                    if (!string.IsNullOrEmpty(installDir))
                    {
                        if (TryFindExeInDir(Path.Combine(installDir, "bin"), out exePath)) return true;
                        if (TryFindExeInDir(installDir, out exePath)) return true;
                    }
                }
            }

            // 3. Standard dirs fallback
            var fallbackDirs = new[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "gs"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "gs")
            };

            foreach (var baseDir in fallbackDirs)
            {
                if (!Directory.Exists(baseDir)) continue;
                // Uses the same descending string order as the registry versions, applied to full
                // folder paths.
                var versionDirs = Directory.GetDirectories(baseDir).OrderByDescending(d => d);
                foreach (var dir in versionDirs)
                {
                    if (TryFindExeInDir(Path.Combine(dir, "bin"), out exePath)) return true;
                    if (TryFindExeInDir(dir, out exePath)) return true;
                }
            }
        }
        catch { }

        return false;
    }

    /// <summary>
    /// Each PATH entry is combined with the file name and checked in order, so the first listed
    /// directory that holds the file wins.
    /// </summary>
    private bool TrySearchPath(string fileName, out string? foundPath)
    {
        foundPath = null;
        var pathEnv = Environment.GetEnvironmentVariable("PATH");
        if (string.IsNullOrEmpty(pathEnv)) return false;

        var paths = pathEnv.Split(Path.PathSeparator);
        foreach (var p in paths)
        {
            var full = Path.Combine(p, fileName);
            if (File.Exists(full))
            {
                foundPath = full;
                return true;
            }
        }
        return false;
    }

    private bool TryFindExeInDir(string directory, out string? foundPath)
    {
        foundPath = null;
        if (!Directory.Exists(directory)) return false;

        foreach (var exe in GS_EXECUTABLES)
        {
            var full = Path.Combine(directory, exe);
            if (File.Exists(full))
            {
                foundPath = full;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Streams the response in 8192-byte chunks to the destination, replacing any existing file.
    /// Progress is a percentage: 4,096,000 of 8,192,000 bytes reports 50. When the server sends no
    /// length, nothing is reported. A non-success status throws before the file is created.
    /// </summary>
    public async Task DownloadInstallerAsync(string destinationPath, IProgress<double> progress, CancellationToken ct)
    {
        using var client = new HttpClient();
        using var response = await client.GetAsync(GS_DOWNLOAD_URL, HttpCompletionOption.ResponseHeadersRead, ct);
        response.EnsureSuccessStatusCode();

        var totalBytes = response.Content.Headers.ContentLength;
        using var contentStream = await response.Content.ReadAsStreamAsync(ct);
        using var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);

        var buffer = new byte[8192];
        long totalBytesRead = 0;
        int bytesRead;

        while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
        {
            await fileStream.WriteAsync(buffer, 0, bytesRead, ct);
            totalBytesRead += bytesRead;
            if (totalBytes.HasValue)
            {
                progress.Report((double)totalBytesRead / totalBytes.Value * 100);
            }
        }
    }

    public async Task OptimizeAsync(string gsPath, string inputPath, string outputPath, OptimizationLevel level)
    {
        // Maps each level to a Ghostscript PDFSETTINGS preset, from /prepress for Low to /screen
        // for Extreme. Any other level gets /ebook, the same as High.
        string settings = level switch
        {
            OptimizationLevel.Low => "/prepress",
            OptimizationLevel.Medium => "/printer",
            OptimizationLevel.High => "/ebook",
            OptimizationLevel.Extreme => "/screen",
            _ => "/ebook"
        };

        var arguments = new[]
        {
            "-sDEVICE=pdfwrite",
            "-dCompatibilityLevel=1.4",
            $"-dPDFSETTINGS={settings}",
            "-dNOPAUSE",
            "-dQUIET",
            "-dBATCH",
            $"-sOutputFile={outputPath}",
            inputPath
        };

        // Arguments go through ArgumentList, so paths containing spaces are passed as single
        // arguments without manual quoting.
        var startInfo = new ProcessStartInfo
        {
            FileName = gsPath,
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardError = true,
            RedirectStandardOutput = true
        };
        foreach (var argument in arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }

        using var process = new Process { StartInfo = startInfo };

        // Completion is driven by the Exited event, which fires only because EnableRaisingEvents
        // is set. The task's result is whether the exit code was zero.
        var tcs = new TaskCompletionSource<bool>();
        process.EnableRaisingEvents = true;
        process.Exited += (s, e) => tcs.TrySetResult(process.ExitCode == 0);

        if (!process.Start()) throw new Exception(TL("Failed to start Ghostscript process."));

        // Both streams are read while the process runs, so a full pipe never blocks Ghostscript.
        // On failure, the error text is appended to the exception message.
        process.BeginOutputReadLine();
        var errorText = process.StandardError.ReadToEndAsync();
        if (!await tcs.Task)
        {
            var error = await errorText;
            throw new Exception(TL("Ghostscript failed with error:") + " " + error);
        }
    }
}
