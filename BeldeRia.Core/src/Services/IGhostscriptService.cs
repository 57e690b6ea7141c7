/*
 * Defines how to find an installed Ghostscript, download its installer with progress and
 * cancellation, and run optimization at a chosen level.
 */
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRia.Core.Services;

public interface IGhostscriptService
{
    bool IsGhostscriptInstalled(out string exePath);
    Task DownloadInstallerAsync(string destinationPath, IProgress<double> progress, CancellationToken ct);
    /// <summary>
    /// gsPath is the executable path, such as the one that IsGhostscriptInstalled reports through
    /// its out parameter.
    /// </summary>
    Task OptimizeAsync(string gsPath, string inputPath, string outputPath, OptimizationLevel level);
}

public enum OptimizationLevel
{
    Low,
    Medium,
    High,
    Extreme
}
