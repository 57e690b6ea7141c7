/*
 * Works out the per-user app data folder and a temp folder, each nested under a company folder and
 * then a product folder, and creates them on access. Before the app data path is first handed out,
 * a one-time migration copies license.key and the top-level .json and .config files from the older
 * single-folder location. The migration never overwrites files already in the new location. The
 * migration flag is checked outside the lock and again inside it, so concurrent first callers run
 * the copy only once.
 */
namespace BeldeRia.Core.Services;

public static class AppStoragePaths
{
    private static readonly object SyncRoot = new();
    private static bool _migrationChecked;

    private const string LegacyAppDataFolderName = "BeldeRia";
    private const string CompanyFolderName = "JalnorelCorp";
    private const string ProductFolderName = "BeldeRia";

    /// <summary>
    /// Every access runs the migration check and CreateDirectory, so callers can write into the
    /// returned path without creating it themselves.
    /// </summary>
    public static string AppDataDirectory
    {
        get
        {
            EnsureMigrated();

            var path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                CompanyFolderName,
                ProductFolderName);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static string LegacyAppDataDirectory =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), LegacyAppDataFolderName);

    public static string TempRootDirectory
    {
        get
        {
            var path = Path.Combine(Path.GetTempPath(), CompanyFolderName, ProductFolderName);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static string GetAppDataFilePath(string fileName) => Path.Combine(AppDataDirectory, fileName);

    public static string GetLegacyAppDataFilePath(string fileName) => Path.Combine(LegacyAppDataDirectory, fileName);

    /// <summary>
    /// Segments are combined in order beneath the temp root. For example, ("ocr", "job1") gives
    /// tempRoot\ocr\job1, and the whole chain of folders is created.
    /// </summary>
    public static string GetTempDirectory(params string[] segments)
    {
        var path = TempRootDirectory;
        foreach (var segment in segments)
        {
            path = Path.Combine(path, segment);
        }

        Directory.CreateDirectory(path);
        return path;
    }

    public static void EnsureMigrated()
    {
        if (_migrationChecked)
        {
            return;
        }

        lock (SyncRoot)
        {
            if (_migrationChecked)
            {
                return;
            }

            // The new root is built directly here instead of through AppDataDirectory. That
            // property calls back into this method and would re-enter it before the flag is set.
            var newRoot = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                CompanyFolderName,
                ProductFolderName);
            Directory.CreateDirectory(newRoot);

            var oldRoot = LegacyAppDataDirectory;
            if (Directory.Exists(oldRoot))
            {
                CopyIfMissing(Path.Combine(oldRoot, "license.key"), Path.Combine(newRoot, "license.key"));
                foreach (var file in Directory.GetFiles(oldRoot, "*.json", SearchOption.TopDirectoryOnly))
                {
                    var target = Path.Combine(newRoot, Path.GetFileName(file));
                    CopyIfMissing(file, target);
                }

                foreach (var file in Directory.GetFiles(oldRoot, "*.config", SearchOption.TopDirectoryOnly))
                {
                    var target = Path.Combine(newRoot, Path.GetFileName(file));
                    CopyIfMissing(file, target);
                }
            }

            // The flag is set only after all copies finish. If a copy throws, the flag stays false
            // and the next access tries the migration again.
            _migrationChecked = true;
        }
    }

    private static void CopyIfMissing(string sourcePath, string targetPath)
    {
        if (!File.Exists(sourcePath) || File.Exists(targetPath))
        {
            return;
        }

        var parent = Path.GetDirectoryName(targetPath);
        if (!string.IsNullOrWhiteSpace(parent))
        {
            Directory.CreateDirectory(parent);
        }

        File.Copy(sourcePath, targetPath, overwrite: false);
    }
}
