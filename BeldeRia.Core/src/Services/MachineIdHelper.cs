/*
 * Derives a short, stable machine identifier. A platform-specific raw identifier is hashed with
 * SHA-256, and the first 16 hex digits are formatted as four space-separated groups. The result is
 * cached in a static field, so the lookup and any external process run only on the first call.
 * Every failure path falls back to the machine name, so a value is always returned.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace BeldeRia.Core.Services;

public static class MachineIdHelper
{
    /// <summary>
    /// Empty until the first GetMachineId call stores the formatted identifier.
    /// </summary>
    private static string? _cachedMachineId;

    public static string GetMachineId()
    {
        if (!string.IsNullOrEmpty(_cachedMachineId)) return _cachedMachineId;

        string raw = GetRawMachineId();
        using (SHA256 sha256 = SHA256.Create())
        {
            byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(raw));
            // Keeps the first 16 uppercase hex characters, which are the first eight hash bytes.
            string hash = BitConverter.ToString(hashBytes).Replace("-", "").ToUpperInvariant().Substring(0, 16);
            // Example: ABCDEF0123456789 becomes ABCD EF01 2345 6789, the form that license
            // payloads must carry.
            _cachedMachineId = $"{hash.Substring(0, 4)} {hash.Substring(4, 4)} {hash.Substring(8, 4)} {hash.Substring(12, 4)}";
            return _cachedMachineId;
        }
    }

    private static string GetRawMachineId()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // The output is the header word UUID followed by the value; removing the header
                // and trimming leaves only the value.
                string uuid = RunCommand("wmic", "csproduct get uuid").Replace("UUID", "").Trim();
                return string.IsNullOrEmpty(uuid) ? Environment.MachineName : uuid;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                string output = RunCommand("ioreg", "-rd1 -c IOPlatformExpertDevice");
                // The whole trimmed ioreg output is hashed as the raw identifier, not one
                // extracted field.
                return !string.IsNullOrEmpty(output) ? output : Environment.MachineName;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // Check /etc/machine-id
                if (File.Exists("/etc/machine-id"))
                {
                    return File.ReadAllText("/etc/machine-id").Trim();
                }
                // Fallback to dbus machine-id
                if (File.Exists("/var/lib/dbus/machine-id"))
                {
                    return File.ReadAllText("/var/lib/dbus/machine-id").Trim();
                }
            }
        }
        catch { }

        // Reached on other platforms, on Linux when neither machine-id file exists, and whenever a
        // lookup throws.
        return Environment.MachineName;
    }

    /// <summary>
    /// Runs the program with no shell or window and returns its trimmed standard output, or an
    /// empty string if it cannot start or fails.
    /// </summary>
    private static string RunCommand(string fileName, string args)
    {
        try
        {
            using Process process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = args,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            process.Start();
            // Reading to the end before waiting keeps the child from blocking on a full output
            // pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit(2000);
            return output.Trim();
        }
        catch
        {
            return string.Empty;
        }
    }
}
