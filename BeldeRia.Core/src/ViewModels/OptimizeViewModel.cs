/*
 * Runs the PDF optimization tool: it checks whether Ghostscript is installed, lets the user pick a
 * PDF and a compression profile, and has Ghostscript write an optimized copy to a chosen save
 * path. A picked file goes through SelectFile, which reads its page count and clears any earlier
 * outcome. Each optimize command passes through ValidateInputs, a save dialog and
 * OptimizeToOutputPathAsync, which drives IsBusy and the WorkflowState, WorkflowTitle and
 * WorkflowMessage trio the view binds to. When Ghostscript is missing, DownloadGhostscriptAsync
 * fetches and launches an installer, and a background watcher polls for the install until a
 * timeout. SelectedLevel and CompressionPercent mirror each other, and a guard flag stops their
 * change handlers from feeding back into each other.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;
using BeldeRia.Core.Services;

namespace BeldeRia.Core.ViewModels;

public partial class OptimizeViewModel : ViewModelBase
{
    /// <summary>
    /// Prepended to the input file name to build the suggested save name, so "report.pdf" is
    /// offered as "optimized_report.pdf".
    /// </summary>
    private const string DefaultOutputPrefix = "optimized_";

    private readonly PdfService _pdfService;
    private readonly IGhostscriptService _gsService;
    private readonly INotificationService _notifications;
    private readonly IFilePickerService _filePickerService;
    /// <summary>
    /// After the installer exits, Ghostscript detection is retried every 2 seconds until 10 minutes
    /// have passed.
    /// </summary>
    private static readonly TimeSpan GhostscriptPollInterval = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan GhostscriptPollTimeout = TimeSpan.FromMinutes(10);
    /// <summary>
    /// Belongs to the current install watcher; a new installer launch cancels it, so the earlier
    /// watcher stops polling.
    /// </summary>
    private CancellationTokenSource? _ghostscriptWatchCts;
    /// <summary>
    /// Set while UpdateCompressionPercentFromLevel writes CompressionPercent, so
    /// OnCompressionPercentChanged skips mapping the value back to a level and skips the outcome
    /// reset.
    /// </summary>
    private bool _isUpdatingCompressionPercent;

    // Form state
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ExecuteOptimizeCommand))]
    [NotifyCanExecuteChangedFor(nameof(RetryOptimizeCommand))]
    [NotifyCanExecuteChangedFor(nameof(ChooseOutputLocationCommand))]
    [NotifyPropertyChangedFor(nameof(CanEditInputs))]
    private bool _isBusy;
    /// <summary>
    /// Executable path reported by the Ghostscript service; ValidateInputs refuses to optimize
    /// while it is blank, even if IsGhostscriptReady is true.
    /// </summary>
    private string _gsPath = string.Empty;
    /// <summary>
    /// Save path of the most recent optimize attempt. It is recorded before Ghostscript runs, so a
    /// failed run can be retried to the same target while that folder still exists.
    /// </summary>
    private string _lastResolvedOutputPath = string.Empty;
    /// <summary>
    /// Folder offered to the save dialog when no usable retry path exists; seeded from the first
    /// selected file's folder, then replaced by each chosen output folder.
    /// </summary>
    private string _suggestedOutputDirectory = string.Empty;

    /// <summary>
    /// Besides CanEditInputs, this flag decides whether ClearOptimizeOutcome and
    /// ClearGhostscriptPromptState may reset the banner, so an install prompt survives while
    /// Ghostscript is missing.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanEditInputs))]
    private bool _isGhostscriptReady;

    /// <summary>
    /// True from the start of an installer download until it ends or fails; together with
    /// IsWatchingInstallation it blocks a second download.
    /// </summary>
    [ObservableProperty]
    private bool _isDownloading;

    [ObservableProperty]
    private bool _isWatchingInstallation;

    /// <summary>
    /// Written through a Progress&lt;double&gt;, which raises its reports on the synchronization
    /// context it was created on.
    /// </summary>
    [ObservableProperty]
    private double _downloadProgress;

    [ObservableProperty]
    private PdfFileInfo? _selectedFile;
    
    [ObservableProperty]
    private string _inputPath = string.Empty;
    
    /// <summary>
    /// Starts at High, which pairs with the starting CompressionPercent of 45.
    /// </summary>
    [ObservableProperty]
    private OptimizationLevel _selectedLevel = OptimizationLevel.High;

    /// <summary>
    /// Preset per level: Low 15, Medium 30, High 45, Extreme 75. Moving it to another value maps
    /// its range back to a level.
    /// </summary>
    [ObservableProperty]
    private double _compressionPercent = 45;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdleState))]
    [NotifyPropertyChangedFor(nameof(IsProcessingState))]
    [NotifyPropertyChangedFor(nameof(IsSuccessState))]
    [NotifyPropertyChangedFor(nameof(IsErrorState))]
    private ToolWorkflowState _workflowState = ToolWorkflowState.Idle;

    [ObservableProperty]
    private string _workflowTitle = string.Empty;

    [ObservableProperty]
    private string _workflowMessage = string.Empty;

    /// <summary>
    /// Set only after a successful run; cleared when an outcome is reset and when a run fails.
    /// </summary>
    [ObservableProperty]
    private string _completedOutputPath = string.Empty;

    public OptimizeViewModel(
        PdfService pdfService, 
        IGhostscriptService gsService, 
        INotificationService notifications,
        IFilePickerService filePickerService)
    {
        _pdfService = pdfService;
        _gsService = gsService;
        _notifications = notifications;
        _filePickerService = filePickerService;

        // Ghostscript is probed synchronously while the object is built, so the first binding
        // already sees the ready flag. When it is missing, the prompt texts are shown while
        // WorkflowState stays Idle.
        CheckGhostscriptStatus();
        if (!IsGhostscriptReady)
        {
            WorkflowTitle = TL("Ghostscript required");
            WorkflowMessage = TL("Install Ghostscript to unlock PDF optimization.");
        }
        // Writes CompressionPercent for the starting level under the guard flag and raises
        // CompressionPercentText, so the level-to-percent mapping holds from the start.
        UpdateCompressionPercentFromLevel();
    }

    public bool CanEditInputs => !IsBusy && IsGhostscriptReady;

    public bool IsIdleState => WorkflowState == ToolWorkflowState.Idle;
    public bool IsProcessingState => WorkflowState == ToolWorkflowState.Processing;
    public bool IsSuccessState => WorkflowState == ToolWorkflowState.Success;
    public bool IsErrorState => WorkflowState == ToolWorkflowState.Error;
    /// <summary>
    /// True while Ghostscript is absent but a download or install watch is still in progress.
    /// </summary>
    public bool IsGhostscriptPending => !IsGhostscriptReady && (IsDownloading || IsWatchingInstallation);
    public bool HasSelectedFile => SelectedFile is not null;
    /// <summary>
    /// CanExecute for both ExecuteOptimize and ChooseOutputLocation; it is re-queried when IsBusy
    /// changes and in NotifyActionStateChanged.
    /// </summary>
    public bool CanOptimize => !IsBusy && IsGhostscriptReady && SelectedFile is not null;
    /// <summary>
    /// CanExecute for RetryOptimize. The folder check in HasValidRetryPath runs on each query, so a
    /// save folder deleted later disables retry at the next refresh.
    /// </summary>
    public bool CanRetryLastOptimize => !IsBusy && SelectedFile is not null && HasValidRetryPath();
    public string FreePlanSummary => FreemiumPolicy.GetFreePlanSummary(FreemiumFeature.Optimize);
    /// <summary>
    /// The default arm maps any other enum value to the same label as High.
    /// </summary>
    public string SelectedProfileLabel => SelectedLevel switch
    {
        OptimizationLevel.Low => TL("Quality First"),
        OptimizationLevel.Medium => TL("Standard"),
        OptimizationLevel.High => TL("Balanced"),
        OptimizationLevel.Extreme => TL("Maximum Compression"),
        _ => TL("Balanced")
    };
    public string OptimizationSummary => TL("Profile:") + " " + SelectedProfileLabel;
    /// <summary>
    /// Shows the profile label rather than a number, so it changes only when the level changes.
    /// </summary>
    public string CompressionPercentText => SelectedProfileLabel;
    public string SelectedFileDisplay => SelectedFile?.FileName ?? TL("Not selected");
    public string EstimatedOutputText => BuildEstimatedOutputText();
    public string CompressionGuidanceText => BuildCompressionGuidanceText();

    /// <summary>
    /// Re-raises every text-bearing computed property so bindings read them again. The install
    /// prompt is restored first, but only when both banner texts are empty, and then the current
    /// banner texts pass through TT.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        if (!IsGhostscriptReady && string.IsNullOrEmpty(WorkflowTitle) && string.IsNullOrEmpty(WorkflowMessage))
        {
            WorkflowTitle = TL("Ghostscript required");
            WorkflowMessage = TL("Install Ghostscript to unlock PDF optimization.");
        }
        OnPropertyChanged(nameof(FreePlanSummary));
        OnPropertyChanged(nameof(SelectedProfileLabel));
        OnPropertyChanged(nameof(OptimizationSummary));
        OnPropertyChanged(nameof(CompressionPercentText));
        OnPropertyChanged(nameof(SelectedFileDisplay));
        OnPropertyChanged(nameof(EstimatedOutputText));
        OnPropertyChanged(nameof(CompressionGuidanceText));
        WorkflowTitle = TT(WorkflowTitle);
        WorkflowMessage = TT(WorkflowMessage);
    }

    private void CheckGhostscriptStatus()
    {
        // Refreshes both the path and the ready flag; a null path becomes empty, which
        // ValidateInputs then treats as not ready.
        var isInstalled = _gsService.IsGhostscriptInstalled(out string path);
        _gsPath = path ?? string.Empty;
        IsGhostscriptReady = isInstalled;
    }

    [RelayCommand]
    private async Task DownloadGhostscriptAsync()
    {
        if (IsDownloading || IsWatchingInstallation)
            return;

        try
        {
            IsDownloading = true;
            DownloadProgress = 0;
            SetWorkflowState(ToolWorkflowState.Processing, TL("Downloading Ghostscript..."), TL("Downloading the official Ghostscript installer."));

            // Each download gets its own uniquely named temp subdirectory, so repeated downloads
            // never write over the same installer file.
            var installerDirectory = Directory.CreateTempSubdirectory("gs_installer_");
            var tempPath = Path.Combine(installerDirectory.FullName, "gs_installer_w64.exe");
            // Created here so progress reports are raised back on this method's calling context.
            var progress = new Progress<double>(p => DownloadProgress = p);
            
            // Passing CancellationToken.None means the download cannot be cancelled from here.
            await _gsService.DownloadInstallerAsync(tempPath, progress, CancellationToken.None);

            // Run installer
            var process = Process.Start(new ProcessStartInfo
            {
                FileName = tempPath,
                UseShellExecute = true
            });

            // Without a process handle the install cannot be watched, so the user is asked to
            // click Refresh by hand.
            if (process is null)
            {
                SetWorkflowState(
                    ToolWorkflowState.Error,
                    TL("Installer launched"),
                    TL("Complete the installation, then click Refresh if Ghostscript is not detected automatically."));
                return;
            }

            // Cancels the previous watcher before starting a new one; that watcher swallows the
            // resulting OperationCanceledException.
            _ghostscriptWatchCts?.Cancel();
            _ghostscriptWatchCts?.Dispose();
            _ghostscriptWatchCts = new CancellationTokenSource();
            // Not awaited, so the command returns while the watcher keeps running. The watcher
            // sets IsWatchingInstallation before its first await, so there is no gap in which
            // another download could start.
            _ = WatchGhostscriptInstallationAsync(process, _ghostscriptWatchCts.Token);
        }
        catch (Exception ex)
        {
            // Failures to create the folder, download or launch all end up here, with the raw
            // exception message in the banner.
            SetWorkflowState(ToolWorkflowState.Error, TL("Download failed"), ex.Message);
        }
        finally
        {
            IsDownloading = false;
        }
    }

    [RelayCommand]
    private void RefreshStatus()
    {
        RefreshGhostscriptStatus(showNotification: true);
    }

    /// <summary>
    /// On success it drops the watching flag and clears the install prompt; otherwise it shows a
    /// not-detected error. Either way command states are refreshed.
    /// </summary>
    public void RefreshGhostscriptStatus(bool showNotification)
    {
        CheckGhostscriptStatus();
        if (IsGhostscriptReady)
        {
            IsWatchingInstallation = false;
            ClearGhostscriptPromptState();
        }
        else
        {
            SetWorkflowState(
                ToolWorkflowState.Error,
                TL("Ghostscript not detected"),
                TL("Install Ghostscript, then this tool will unlock automatically once it is found."));
        }

        NotifyActionStateChanged();
    }

    [RelayCommand]
    private async Task PickInputFileAsync()
    {
        var file = await _filePickerService.PickPdfFileAsync();
        // A cancelled picker returns blank, and the current selection is left unchanged.
        if (!string.IsNullOrWhiteSpace(file))
            await SelectFile(file);
    }

    [RelayCommand]
    public async Task SelectFile(string path)
    {
        try
        {
            InputPath = path;
            // The page count is read on a pool thread so the PDF parse does not block the caller's
            // thread.
            var pageCount = await Task.Run(() => _pdfService.GetPageCount(path));
            SelectedFile = new PdfFileInfo(path, pageCount);
            // Only the first loaded file seeds the folder; later files do not replace a folder
            // that is already set.
            if (string.IsNullOrWhiteSpace(_suggestedOutputDirectory))
                _suggestedOutputDirectory = Path.GetDirectoryName(path) ?? string.Empty;
            // Loading a new file discards the previous success or error result.
            ClearOptimizeOutcome();
            NotifyActionStateChanged();
        }
        catch (Exception ex)
        {
            SelectedFile = null;
            var message = TL("Could not load PDF:") + " " + ex.Message;
            _notifications.Error(message, "Error");
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Open file failed"), message);
            NotifyActionStateChanged();
        }
    }

    [RelayCommand(CanExecute = nameof(CanOptimize))]
    public async Task ExecuteOptimize()
    {
        if (!ValidateInputs())
            return;

        var outputPath = await PickOptimizeOutputPathAsync();
        if (string.IsNullOrWhiteSpace(outputPath))
            return;

        await OptimizeToOutputPathAsync(outputPath);
    }

    [RelayCommand(CanExecute = nameof(CanRetryLastOptimize))]
    public async Task RetryOptimize()
    {
        if (!ValidateInputs())
            return;

        if (!HasValidRetryPath())
        {
            var outputPath = await PickOptimizeOutputPathAsync();
            if (string.IsNullOrWhiteSpace(outputPath))
                return;

            await OptimizeToOutputPathAsync(outputPath);
            return;
        }

        await OptimizeToOutputPathAsync(_lastResolvedOutputPath);
    }

    [RelayCommand(CanExecute = nameof(CanOptimize))]
    public async Task ChooseOutputLocation()
    {
        if (!ValidateInputs())
            return;

        var outputPath = await PickOptimizeOutputPathAsync();
        if (string.IsNullOrWhiteSpace(outputPath))
            return;

        await OptimizeToOutputPathAsync(outputPath);
    }

    [RelayCommand]
    private void ResetState()
    {
        ClearOptimizeOutcome();
    }

    /// <summary>
    /// Checks Ghostscript, then the input file, then the freemium policy. The first failure is
    /// reported through a notification, the validation text and an error banner, and the method
    /// returns false.
    /// </summary>
    private bool ValidateInputs()
    {
        if (!IsGhostscriptReady || string.IsNullOrWhiteSpace(_gsPath))
        {
            var message = TL("Ghostscript is not ready yet.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Optimize failed"), message);
            return false;
        }

        if (string.IsNullOrWhiteSpace(InputPath) || !File.Exists(InputPath))
        {
            var message = TL("Please select a PDF file to optimize.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Optimize failed"), message);
            return false;
        }

        // Only Extreme maps to the Extreme profile; Low, Medium and High are all evaluated as
        // Standard.
        var profile = SelectedLevel == OptimizationLevel.Extreme
            ? FreemiumOptimizationProfile.Extreme
            : FreemiumOptimizationProfile.Standard;
        var decision = FreemiumPolicy.EvaluateOptimize(InputPath, SelectedFile?.PageCount, profile);
        if (!decision.IsAllowed)
        {
            _notifications.Info(decision.UserMessage, "Information");
            SetValidation(decision.UserMessage);
            SetWorkflowState(ToolWorkflowState.Error, TL("Trial limit reached"), decision.UserMessage);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns null when the dialog is cancelled; otherwise the chosen path is forced to end in
    /// .pdf.
    /// </summary>
    private async Task<string?> PickOptimizeOutputPathAsync()
    {
        var suggestedFileName = DefaultOutputPrefix + Path.GetFileName(InputPath);
        var outputPath = await _filePickerService.PickSavePdfFileAsync(
            suggestedFileName,
            GetSuggestedOutputDirectory(),
            TL("Save Optimized PDF"));

        if (string.IsNullOrWhiteSpace(outputPath))
            return null;

        return EnsurePdfExtension(outputPath);
    }

    private async Task OptimizeToOutputPathAsync(string outputPath)
    {
        var directory = Path.GetDirectoryName(outputPath);
        if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
        {
            var invalidOutputMessage = TL("The selected save location is no longer available.");
            _notifications.Info(invalidOutputMessage, "Information");
            SetValidation(invalidOutputMessage);
            SetWorkflowState(ToolWorkflowState.Error, TL("Optimize failed"), invalidOutputMessage);
            return;
        }

        try
        {
            // Recorded before the run, so even a failed attempt leaves a retry target and a
            // suggested folder.
            _lastResolvedOutputPath = outputPath;
            _suggestedOutputDirectory = directory;
            IsBusy = true;
            ClearOptimizeOutcome();
            SetWorkflowState(ToolWorkflowState.Processing, TL("Optimizing PDF..."), OptimizationSummary);
            // Yields once so pending bindings can show the Processing banner and the disabled
            // commands before the Ghostscript call starts.
            await Task.Yield();

            await _gsService.OptimizeAsync(_gsPath, InputPath, outputPath, SelectedLevel);
            // Runs on the output file after Ghostscript has written it; an exception here is
            // handled by the same catch as an optimize failure.
            _pdfService.ApplyFreePlanBrandingToPdf(outputPath);
            CompletedOutputPath = outputPath;

            var message = $"{TL("Operation completed successfully.")}\n{TL("Saved to")} {outputPath}";
            var outputInfo = new FileInfo(outputPath);
            // A note is added when the output is not smaller: a 2 MB input that yields a 2.1 MB
            // file gets it. The input size comes from SelectedFile, not from a fresh read of the
            // file.
            if (SelectedFile is not null && outputInfo.Exists && outputInfo.Length >= SelectedFile.FileSizeBytes)
            {
                message += $"\n{string.Format(TL("Compressed output is {0} from {1}. Some PDFs grow after rewrite when the original file is already efficient."), PdfFileInfo.FormatFileSize(outputInfo.Length), SelectedFile.FileSizeFormatted)}";
            }

            // The policy is evaluated again after the run, and any non-blank note from
            // BuildResultNote is appended.
            var optimizeDecision = FreemiumPolicy.EvaluateOptimize(
                InputPath,
                SelectedFile?.PageCount,
                SelectedLevel == OptimizationLevel.Extreme
                    ? FreemiumOptimizationProfile.Extreme
                    : FreemiumOptimizationProfile.Standard);
            var resultNote = FreemiumPolicy.BuildResultNote(FreemiumFeature.Optimize, optimizeDecision);
            if (!string.IsNullOrWhiteSpace(resultNote))
                message += $"\n{resultNote}";

            SetResult(message);
            // The full message goes through SetResult, while the success banner's own message is
            // left empty.
            SetWorkflowState(ToolWorkflowState.Success, TL("Optimization complete"), string.Empty);
        }
        catch (Exception ex)
        {
            var message = ex.Message;
            CompletedOutputPath = string.Empty;
            _notifications.Error(message, "Error");
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Optimization failed"), message);
        }
        finally
        {
            // Runs on success and failure alike, so commands are re-enabled and their states
            // refreshed.
            IsBusy = false;
            NotifyActionStateChanged();
        }
    }

    /// <summary>
    /// Messages and the completed path are cleared in every case. The banner is reset to Idle only
    /// when Ghostscript is ready, so an install prompt or error survives file and level changes.
    /// </summary>
    private void ClearOptimizeOutcome()
    {
        ClearMessages();
        CompletedOutputPath = string.Empty;
        if (IsGhostscriptReady)
        {
            WorkflowState = ToolWorkflowState.Idle;
            WorkflowTitle = string.Empty;
            WorkflowMessage = string.Empty;
        }
    }

    /// <summary>
    /// Resets the banner only; messages and the completed path are untouched.
    /// </summary>
    private void ClearGhostscriptPromptState()
    {
        if (!IsGhostscriptReady)
            return;

        WorkflowState = ToolWorkflowState.Idle;
        WorkflowTitle = string.Empty;
        WorkflowMessage = string.Empty;
    }

    private void SetWorkflowState(ToolWorkflowState state, string title, string message)
    {
        WorkflowState = state;
        WorkflowTitle = title;
        WorkflowMessage = message;
    }

    /// <summary>
    /// SelectedFile and _lastResolvedOutputPath carry no automatic notifications for the properties
    /// derived from them, so these are raised by hand along with the three commands' CanExecute.
    /// </summary>
    private void NotifyActionStateChanged()
    {
        OnPropertyChanged(nameof(HasSelectedFile));
        OnPropertyChanged(nameof(CanOptimize));
        OnPropertyChanged(nameof(CanRetryLastOptimize));
        OnPropertyChanged(nameof(SelectedFileDisplay));
        OnPropertyChanged(nameof(SelectedProfileLabel));
        OnPropertyChanged(nameof(OptimizationSummary));
        OnPropertyChanged(nameof(EstimatedOutputText));
        ExecuteOptimizeCommand.NotifyCanExecuteChanged();
        RetryOptimizeCommand.NotifyCanExecuteChanged();
        ChooseOutputLocationCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Only the folder must exist, not the file; "C:\out\a.pdf" counts as valid while C:\out
    /// exists.
    /// </summary>
    private bool HasValidRetryPath()
    {
        if (string.IsNullOrWhiteSpace(_lastResolvedOutputPath))
            return false;

        var directory = Path.GetDirectoryName(_lastResolvedOutputPath);
        return !string.IsNullOrWhiteSpace(directory) && Directory.Exists(directory);
    }

    /// <summary>
    /// Prefers the retry folder, then the suggested folder. It returns null when neither exists,
    /// including when the suggested folder is still empty, leaving the dialog's default in place.
    /// </summary>
    private string? GetSuggestedOutputDirectory()
    {
        if (HasValidRetryPath())
            return Path.GetDirectoryName(_lastResolvedOutputPath);

        if (!Directory.Exists(_suggestedOutputDirectory))
            return null;

        return _suggestedOutputDirectory;
    }

    /// <summary>
    /// Case-insensitive: "scan.PDF" is kept, "scan" becomes "scan.pdf", and "scan.txt" becomes
    /// "scan.txt.pdf".
    /// </summary>
    private static string EnsurePdfExtension(string path)
    {
        return path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)
            ? path
            : $"{path}.pdf";
    }

    private void UpdateCompressionPercentFromLevel()
    {
        _isUpdatingCompressionPercent = true;
        CompressionPercent = SelectedLevel switch
        {
            OptimizationLevel.Low => 15,
            OptimizationLevel.Medium => 30,
            OptimizationLevel.High => 45,
            OptimizationLevel.Extreme => 75,
            _ => 45
        };
        _isUpdatingCompressionPercent = false;
        OnPropertyChanged(nameof(CompressionPercentText));
    }

    /// <summary>
    /// When reached from the percent handler, this snaps the percent to the level's preset. Setting
    /// 52 while Medium gives High, then CompressionPercent is reset to 45 under the guard, whose
    /// nested change call returns early.
    /// </summary>
    partial void OnSelectedLevelChanged(OptimizationLevel value)
    {
        UpdateCompressionPercentFromLevel();
        OnPropertyChanged(nameof(SelectedProfileLabel));
        OnPropertyChanged(nameof(OptimizationSummary));
        OnPropertyChanged(nameof(EstimatedOutputText));
        OnPropertyChanged(nameof(CompressionGuidanceText));
        ClearOptimizeOutcome();
    }

    /// <summary>
    /// Below 20 gives Low, 20 to under 40 Medium, 40 to under 60 High, and 60 and above Extreme. A
    /// value inside the current level's range, such as 52 while High, is kept as set.
    /// </summary>
    partial void OnCompressionPercentChanged(double value)
    {
        if (_isUpdatingCompressionPercent)
            return;

        var level = value switch
        {
            < 20 => OptimizationLevel.Low,
            < 40 => OptimizationLevel.Medium,
            < 60 => OptimizationLevel.High,
            _ => OptimizationLevel.Extreme
        };
        if (SelectedLevel != level)
            SelectedLevel = level;

        OnPropertyChanged(nameof(CompressionPercentText));
        OnPropertyChanged(nameof(EstimatedOutputText));
        OnPropertyChanged(nameof(CompressionGuidanceText));
        ClearOptimizeOutcome();
    }

    /// <summary>
    /// Shows a placeholder when no file is selected or its size is not positive; otherwise it pairs
    /// the input size with a per-level description and makes no numeric prediction.
    /// </summary>
    private string BuildEstimatedOutputText()
    {
        if (SelectedFile is null || SelectedFile.FileSizeBytes <= 0)
            return TL("Select a PDF first to see how this profile usually behaves.");

        var targetText = SelectedLevel switch
        {
            OptimizationLevel.Low => TL("minimal rewriting and best visual fidelity"),
            OptimizationLevel.Medium => TL("light size reduction for print-friendly PDFs"),
            OptimizationLevel.High => TL("balanced size reduction for screen sharing"),
            OptimizationLevel.Extreme => TL("the smallest output with the highest chance of visible quality loss"),
            _ => TL("balanced size reduction")
        };

        return string.Format(
            TL("Input size: {0}. This profile targets {1}, but actual size can still increase depending on the original PDF structure."),
            SelectedFile.FileSizeFormatted,
            targetText);
    }

    private string BuildCompressionGuidanceText()
    {
        return SelectedLevel switch
        {
            OptimizationLevel.Low => TL("Quality-first profile for documents that are already compact or destined for print."),
            OptimizationLevel.Medium => TL("Moderate compression for print-friendly sharing with limited quality loss."),
            OptimizationLevel.High => TL("Balanced compression for everyday screen viewing and email sharing."),
            OptimizationLevel.Extreme => TL("Maximum compression with the strongest quality tradeoff, limited on Free trial."),
            _ => TL("Balanced compression for everyday screen viewing and email sharing.")
        };
    }

    /// <summary>
    /// Waits for the installer to exit, then polls until Ghostscript is found, the token is
    /// cancelled or the timeout passes. Cancellation ends through the OperationCanceledException
    /// catch with no banner change, and the finally block disposes the Process in every case.
    /// </summary>
    private async Task WatchGhostscriptInstallationAsync(Process installerProcess, CancellationToken cancellationToken)
    {
        try
        {
            IsWatchingInstallation = true;
            SetWorkflowState(
                ToolWorkflowState.Processing,
                TL("Waiting for installation..."),
                TL("Finish the Ghostscript installer. This tool will detect it automatically."));

            try
            {
                await installerProcess.WaitForExitAsync(cancellationToken);
            }
            catch (InvalidOperationException)
            {
                // The installer may hand off to another process after elevation.
                // We continue polling Ghostscript itself until the timeout elapses.
            }

            // The deadline starts when the installer exits, not at launch, so the total wait
            // includes the time the installer was running.
            var deadline = DateTime.UtcNow + GhostscriptPollTimeout;
            while (!cancellationToken.IsCancellationRequested && DateTime.UtcNow < deadline)
            {
                CheckGhostscriptStatus();
                if (IsGhostscriptReady)
                {
                    ClearGhostscriptPromptState();
                    NotifyActionStateChanged();
                    return;
                }

                // The Processing banner is rewritten after each failed poll.
                SetWorkflowState(
                    ToolWorkflowState.Processing,
                    TL("Detecting Ghostscript..."),
                    TL("Installation finished. Waiting for Ghostscript to become available on this machine."));

                await Task.Delay(GhostscriptPollInterval, cancellationToken);
            }

            // The timeout banner appears only when polling ran out of time, not when it was
            // cancelled.
            if (!IsGhostscriptReady && !cancellationToken.IsCancellationRequested)
            {
                SetWorkflowState(
                    ToolWorkflowState.Error,
                    TL("Ghostscript not detected yet"),
                    TL("If the installation just finished, wait a moment or click Refresh to check again."));
            }
        }
        catch (OperationCanceledException)
        {
            // Replaced by a later installer launch.
        }
        finally
        {
            IsWatchingInstallation = false;
            installerProcess.Dispose();
        }
    }
}
