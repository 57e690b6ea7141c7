/*
 * Drives a two-mode PDF conversion screen: the user picks a PDF, which is page-counted and becomes
 * SelectedFile, then a command either asks for a .docx save path or for a folder. Each run is
 * checked against FreemiumPolicy, then handed to ProcessWorkerService. The outcome is shown
 * through WorkflowState, its title and its message. Three private fields remember the last run's
 * target, so retries and later pickers can start from it. IsBusy and NotifyActionStateChanged keep
 * the three command buttons enabled only while no run is active and a file is loaded.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;
using BeldeRia.Core.Services;

namespace BeldeRia.Core.ViewModels;

public partial class ConvertViewModel : ViewModelBase
{
    private readonly PdfService _pdfService;
    private readonly INotificationService _notifications;
    private readonly IFilePickerService _filePickerService;
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Holds the full .docx file path after a Word run but the output folder after an image run, so
    /// every reader must check _lastRunWasWordMode first to know which it is.
    /// </summary>
    private string _lastResolvedOutputPath = string.Empty;
    /// <summary>
    /// Fallback folder for pickers, set to the input file's folder on selection and to the output
    /// folder on each run.
    /// </summary>
    private string _suggestedOutputDirectory = string.Empty;
    /// <summary>
    /// Starts true with an empty path, so before any run HasValidRetryLocation returns false and
    /// retry stays disabled.
    /// </summary>
    private bool _lastRunWasWordMode = true;

    [ObservableProperty] private string _inputPath = string.Empty;
    [ObservableProperty] private PdfFileInfo? _selectedFile;
    [ObservableProperty] private string _outputDir = string.Empty;
    [ObservableProperty] private string _selectedMode = "PDF to Word";
    public ObservableCollection<string> Modes { get; } = [];
    /// <summary>
    /// Changing this re-queries CanExecute on all three conversion commands, which disables them
    /// for the whole length of a run.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ExecuteConvertCommand))]
    [NotifyCanExecuteChangedFor(nameof(RetryConvertCommand))]
    [NotifyCanExecuteChangedFor(nameof(ChooseOutputLocationCommand))]
    [NotifyPropertyChangedFor(nameof(CanEditInputs))]
    private bool _isBusy;
    [ObservableProperty] private string _completedOutputPath = string.Empty;
    /// <summary>
    /// The four Is...State booleans are derived from this, so the view only has to bind to one of
    /// them per panel.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdleState))]
    [NotifyPropertyChangedFor(nameof(IsProcessingState))]
    [NotifyPropertyChangedFor(nameof(IsSuccessState))]
    [NotifyPropertyChangedFor(nameof(IsErrorState))]
    private ToolWorkflowState _workflowState;
    [ObservableProperty] private string _workflowTitle = string.Empty;
    [ObservableProperty] private string _workflowMessage = string.Empty;

    public ConvertViewModel(PdfService pdfService, INotificationService notifications, IFilePickerService filePickerService, IDialogService dialogs)
    {
        _pdfService = pdfService;
        _notifications = notifications;
        _filePickerService = filePickerService;
        _dialogs = dialogs;
        // Fills Modes and settles SelectedMode on one of the two labels before any binding reads
        // them.
        RefreshModes();
    }

    public bool CanEditInputs => !IsBusy;
    public bool IsIdleState => WorkflowState == ToolWorkflowState.Idle;
    public bool IsProcessingState => WorkflowState == ToolWorkflowState.Processing;
    public bool IsSuccessState => WorkflowState == ToolWorkflowState.Success;
    public bool IsErrorState => WorkflowState == ToolWorkflowState.Error;
    public bool HasSelectedFile => SelectedFile is not null;
    /// <summary>
    /// Any mode text that NormalizeMode does not recognize as images, including null, counts as
    /// Word mode.
    /// </summary>
    public bool IsWordMode => IsMode(SelectedMode, "PDF to Word");
    public bool IsImagesMode => !IsWordMode;
    /// <summary>
    /// Depends on SelectedFile, which carries no CanExecute attribute, so NotifyActionStateChanged
    /// must be called after SelectedFile changes.
    /// </summary>
    public bool CanRunConvert => !IsBusy && SelectedFile is not null;
    /// <summary>
    /// Checks the file system on every read, so its value can go stale until
    /// NotifyActionStateChanged raises it again.
    /// </summary>
    public bool CanRetryLastConvert => !IsBusy && SelectedFile is not null && HasValidRetryLocation();
    public string ModeSummary => IsWordMode
        ? TL("Export the PDF as a single .docx file.")
        : TL("Export every page as a PNG into one folder.");
    public string FreePlanSummary => FreemiumPolicy.GetFreePlanSummary(IsWordMode ? FreemiumFeature.ConvertToWord : FreemiumFeature.PdfToImages);
    public string SelectedFileDisplay => SelectedFile?.FileName ?? TL("Not selected");

    protected override void OnLanguageChanged()
    {
        // If the rebuilt mode label differs from the current one, assigning SelectedMode fires
        // OnSelectedModeChanged, which clears the outcome before the title and message lines below
        // run.
        RefreshModes();
        OnPropertyChanged(nameof(ModeSummary));
        OnPropertyChanged(nameof(FreePlanSummary));
        OnPropertyChanged(nameof(SelectedFileDisplay));
        WorkflowTitle = TT(WorkflowTitle);
        WorkflowMessage = TT(WorkflowMessage);
    }

    partial void OnSelectedFileChanged(PdfFileInfo? value)
    {
        OnPropertyChanged(nameof(SelectedFileDisplay));
    }

    partial void OnSelectedModeChanged(string value)
    {
        OnPropertyChanged(nameof(IsWordMode));
        OnPropertyChanged(nameof(IsImagesMode));
        OnPropertyChanged(nameof(ModeSummary));
        OnPropertyChanged(nameof(FreePlanSummary));
        NotifyActionStateChanged();
        // A result or error from the other mode would be misleading, so switching modes drops it
        // back to Idle.
        ClearConvertOutcome();
    }

    [RelayCommand]
    private async Task PickInputFileAsync()
    {
        // An empty or whitespace result from the picker is treated as a cancelled dialog, and
        // nothing changes.
        var inputFile = await _filePickerService.PickPdfFileAsync();
        if (!string.IsNullOrWhiteSpace(inputFile))
        {
            await SelectFile(inputFile);
        }
    }
    [RelayCommand]
    private async Task PickOutputFolderAsync()
    {
        var folder = await _filePickerService.PickFolderAsync(GetSuggestedOutputDirectory());
        if (!string.IsNullOrWhiteSpace(folder))
        {
            OutputDir = folder;
            ClearConvertOutcome();
        }
    }

    [RelayCommand]
    public async Task SelectFile(string path)
    {
        try
        {
            // InputPath is assigned before the page count is read, so it keeps the new path even
            // when loading fails and SelectedFile ends up null.
            InputPath = path;
            // The page count is read on the thread pool so a large PDF does not block the UI; an
            // exception from the read lands in the catch below.
            var pageCount = await Task.Run(() => _pdfService.GetPageCount(path));
            SelectedFile = new PdfFileInfo(path, pageCount);
            // Output suggestions restart from the new input file's folder.
            OutputDir = Path.GetDirectoryName(path) ?? string.Empty;
            _suggestedOutputDirectory = OutputDir;
            ClearConvertOutcome();
            NotifyActionStateChanged();
        }
        catch (Exception ex)
        {
            SelectedFile = null;
            NotifyActionStateChanged();
            var message = TL("We couldn't load that PDF:") + $" {ex.Message}";
            _notifications.Error(message, "Error");
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Open file failed"), message);
        }
    }

    [RelayCommand(CanExecute = nameof(CanRunConvert))]
    public async Task ExecuteConvert()
    {
        // A mode that fails the free-plan check is refused before any save dialog is shown.
        if (!ValidateBaseInputs())
        {
            return;
        }

        if (IsWordMode)
        {
            // Returns null when the dialog is cancelled, and the command then ends silently with
            // no state change.
            var outputPath = await PickWordOutputPathAsync();
            if (string.IsNullOrWhiteSpace(outputPath))
            {
                return;
            }

            await ConvertToWordAsync(outputPath);
            return;
        }

        var folder = await _filePickerService.PickFolderAsync(GetSuggestedOutputDirectory());
        if (string.IsNullOrWhiteSpace(folder))
        {
            return;
        }

        OutputDir = folder;
        // Re-checks the folder the picker returned, since it may have been removed since it was
        // chosen.
        if (!ValidateOutputFolder())
        {
            return;
        }

        await ConvertToImagesAsync(OutputDir);
    }

    [RelayCommand(CanExecute = nameof(CanRetryLastConvert))]
    public async Task RetryConvert()
    {
        if (!ValidateBaseInputs())
        {
            return;
        }

        // Only Word runs reuse the stored target without a dialog; image runs always go back
        // through ExecuteConvert, which opens the folder picker again.
        if (!_lastRunWasWordMode)
        {
            await ExecuteConvert();
            return;
        }

        // The saved .docx's folder has vanished, so this falls back to prompting for a new
        // location.
        if (!HasValidRetryLocation())
        {
            await ExecuteConvert();
            return;
        }

        await ConvertToWordAsync(_lastResolvedOutputPath);
    }

    /// <summary>
    /// Runs the same prompt-then-convert flow as ExecuteConvert, under the same CanExecute rule.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRunConvert))]
    public async Task ChooseOutputLocation()
    {
        if (!ValidateBaseInputs())
        {
            return;
        }

        if (IsWordMode)
        {
            var outputPath = await PickWordOutputPathAsync();
            if (string.IsNullOrWhiteSpace(outputPath))
            {
                return;
            }

            await ConvertToWordAsync(outputPath);
            return;
        }

        var folder = await _filePickerService.PickFolderAsync(GetSuggestedOutputDirectory());
        if (string.IsNullOrWhiteSpace(folder))
        {
            return;
        }

        OutputDir = folder;
        if (!ValidateOutputFolder())
        {
            return;
        }

        await ConvertToImagesAsync(OutputDir);
    }

    [RelayCommand]
    public void ResetConvertState()
    {
        ClearConvertOutcome();
    }

    private bool ValidateBaseInputs()
    {
        if (string.IsNullOrWhiteSpace(InputPath) || !File.Exists(InputPath))
        {
            var infoMessage = TL("Please select a PDF file to convert.");
            _notifications.Info(infoMessage, "Information");
            SetValidation(infoMessage);
            SetWorkflowState(ToolWorkflowState.Error, TL("Convert failed"), infoMessage);
            return false;
        }

        // The feature is taken from the current mode, not from the last run, so a retry is judged
        // by what is selected now.
        var feature = IsWordMode ? FreemiumFeature.ConvertToWord : FreemiumFeature.PdfToImages;
        // PageCount may be null here when no file was loaded successfully.
        var input = FreemiumPolicy.EvaluatePdfInput(feature, InputPath, SelectedFile?.PageCount);
        if (!input.IsAllowed)
        {
            _notifications.Info(input.UserMessage, "Information");
            SetValidation(input.UserMessage);
            SetWorkflowState(ToolWorkflowState.Error, TL("Trial limit reached"), input.UserMessage);
            return false;
        }

        return true;
    }

    private bool ValidateOutputFolder()
    {
        if (string.IsNullOrWhiteSpace(OutputDir) || !Directory.Exists(OutputDir))
        {
            var infoMessage = TL("Please choose a folder to save converted output.");
            _notifications.Info(infoMessage, "Information");
            SetValidation(infoMessage);
            SetWorkflowState(ToolWorkflowState.Error, TL("Convert failed"), infoMessage);
            return false;
        }

        return true;
    }

    private async Task<string?> PickWordOutputPathAsync()
    {
        // For example, an input of C:\docs\report.pdf suggests report.docx.
        var defaultFileName = Path.GetFileNameWithoutExtension(InputPath) + ".docx";
        var outputPath = await _filePickerService.PickSaveDocxFileAsync(defaultFileName, GetSuggestedOutputDirectory(), TL("Save Word Document"));
        if (string.IsNullOrWhiteSpace(outputPath))
        {
            return null;
        }

        // The picker can return a path without the extension: C:\out\report becomes
        // C:\out\report.docx, while REPORT.DOCX is kept as it is because the check ignores case.
        return outputPath.EndsWith(".docx", StringComparison.OrdinalIgnoreCase)
            ? outputPath
            : outputPath + ".docx";
    }

    private async Task ConvertToWordAsync(string outputPath)
    {
        // The folder is checked before the try block, so a missing location reports an error
        // without touching IsBusy or the retry fields.
        var outputDirectory = Path.GetDirectoryName(outputPath);
        if (string.IsNullOrWhiteSpace(outputDirectory) || !Directory.Exists(outputDirectory))
        {
            var infoMessage = TL("The selected save location is no longer available.");
            _notifications.Info(infoMessage, "Information");
            SetValidation(infoMessage);
            SetWorkflowState(ToolWorkflowState.Error, TL("Convert failed"), infoMessage);
            return;
        }

        try
        {
            // Retry state is stored before the work starts, so a failed run can still be retried
            // at the same path.
            _lastResolvedOutputPath = outputPath;
            _suggestedOutputDirectory = outputDirectory;
            _lastRunWasWordMode = true;
            // Captured before the run; a retry onto an existing file therefore passes true and
            // replaces it without asking.
            var overwriteExisting = File.Exists(outputPath);
            IsBusy = true;
            ClearConvertOutcome();
            SetWorkflowState(ToolWorkflowState.Processing, TL("Converting to Word..."), TL("Exporting the selected PDF to a .docx document."));
            // Yields once so the view can render the Processing state before the await on the
            // worker begins.
            await Task.Yield();

            var workerResult = await ProcessWorkerService.RunAsync("converttoword", InputPath, outputPath, overwriteExisting);
            if (!workerResult.Ok)
            {
                // Turns a worker failure into an exception so it shares the single error path in
                // the catch below.
                throw new InvalidOperationException(workerResult.Error);
            }

            var message = $"{TL("Operation completed successfully.")}\n{TL("Saved to")} {outputPath}";
            // The policy is evaluated again only to build the note appended to the success
            // message.
            var decision = FreemiumPolicy.EvaluatePdfInput(FreemiumFeature.ConvertToWord, InputPath, SelectedFile?.PageCount);
            var freeNote = FreemiumPolicy.BuildResultNote(FreemiumFeature.ConvertToWord, decision);
            if (!string.IsNullOrWhiteSpace(freeNote))
            {
                message += $"\n{freeNote}";
            }

            CompletedOutputPath = outputPath;
            SetResult(message);
            SetWorkflowState(ToolWorkflowState.Success, TL("Word export complete"), string.Empty);
        }
        catch (Exception ex)
        {
            var message = TL("Conversion failed:") + $" {ex.Message}";
            _notifications.Error(message, "Error");
            CompletedOutputPath = string.Empty;
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Convert failed"), message);
        }
        finally
        {
            IsBusy = false;
            NotifyActionStateChanged();
        }
    }

    private async Task ConvertToImagesAsync(string outputDirectory)
    {
        try
        {
            var baseName = Path.GetFileNameWithoutExtension(InputPath);
            var decision = FreemiumPolicy.EvaluatePdfInput(FreemiumFeature.PdfToImages, InputPath, SelectedFile?.PageCount);
            // Prefers the free-plan page cap, then the loaded count, and only then re-reads the
            // file: a 12-page PDF capped at 3 yields 3.
            var pageCount = decision.LimitedPages ?? SelectedFile?.PageCount ?? await Task.Run(() => _pdfService.GetPageCount(InputPath));
            // For example, report.pdf with 3 pages expects report_page1.png through
            // report_page3.png in the chosen folder.
            var expectedOutputPaths = Enumerable.Range(1, pageCount)
                .Select(pageNumber => Path.Combine(outputDirectory, $"{baseName}_page{pageNumber}.png"))
                .ToList();
            // Runs before IsBusy is set, so the commands are still enabled while the overwrite
            // dialog is open.
            var outputResolution = await OutputPathResolver.ResolveBatchAsync(_dialogs, expectedOutputPaths, outputDirectory);
            // The return below still runs the finally block, and cancelling leaves the previous
            // retry location untouched.
            if (outputResolution.IsCancelled)
            {
                var cancelledMessage = TL("Convert cancelled. Existing output files were left unchanged.");
                SetValidation(cancelledMessage);
                CompletedOutputPath = string.Empty;
                SetWorkflowState(ToolWorkflowState.Error, TL("Convert cancelled"), cancelledMessage);
                return;
            }

            _lastResolvedOutputPath = outputDirectory;
            _suggestedOutputDirectory = outputDirectory;
            _lastRunWasWordMode = false;
            IsBusy = true;
            ClearConvertOutcome();
            SetWorkflowState(ToolWorkflowState.Processing, TL("Converting to images..."), TL("Exporting every PDF page as a PNG."));
            await Task.Yield();

            // The overwrite flag comes from the resolver's dialog rather than from a
            // file-existence check.
            var workerResult = await ProcessWorkerService.RunAsync("pdftoimages", InputPath, outputDirectory, outputResolution.OverwriteExisting);
            if (!workerResult.Ok)
            {
                throw new InvalidOperationException(workerResult.Error);
            }

            var message = $"{TL("Operation completed successfully.")}\n{TL("Saved converted images to")} {outputDirectory}";
            var freeNote = FreemiumPolicy.BuildResultNote(FreemiumFeature.PdfToImages, decision);
            if (!string.IsNullOrWhiteSpace(freeNote))
            {
                message += $"\n{freeNote}";
            }

            CompletedOutputPath = outputDirectory;
            SetResult(message);
            SetWorkflowState(ToolWorkflowState.Success, TL("Image export complete"), string.Empty);
        }
        catch (Exception ex)
        {
            var message = TL("Conversion failed:") + $" {ex.Message}";
            _notifications.Error(message, "Error");
            CompletedOutputPath = string.Empty;
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Convert failed"), message);
        }
        finally
        {
            IsBusy = false;
            NotifyActionStateChanged();
        }
    }
    /// <summary>
    /// Returns to Idle with an empty output path, so no success or error panel stays visible.
    /// </summary>
    private void ClearConvertOutcome()
    {
        ClearMessages();
        CompletedOutputPath = string.Empty;
        WorkflowState = ToolWorkflowState.Idle;
        WorkflowTitle = string.Empty;
        WorkflowMessage = string.Empty;
    }

    /// <summary>
    /// Sets all three fields together, so the view never shows a state with a stale title or
    /// message.
    /// </summary>
    private void SetWorkflowState(ToolWorkflowState state, string title, string message)
    {
        WorkflowState = state;
        WorkflowTitle = title;
        WorkflowMessage = message;
    }

    private void NotifyActionStateChanged()
    {
        OnPropertyChanged(nameof(HasSelectedFile));
        OnPropertyChanged(nameof(CanRunConvert));
        OnPropertyChanged(nameof(CanRetryLastConvert));
        // The commands re-query CanRunConvert and CanRetryLastConvert only when told to, and both
        // depend on values that carry no change attributes.
        ExecuteConvertCommand.NotifyCanExecuteChanged();
        RetryConvertCommand.NotifyCanExecuteChanged();
        ChooseOutputLocationCommand.NotifyCanExecuteChanged();
    }

    private bool HasValidRetryLocation()
    {
        if (string.IsNullOrWhiteSpace(_lastResolvedOutputPath))
        {
            return false;
        }

        if (!_lastRunWasWordMode)
        {
            // For an image run the stored value is a folder, so only that folder has to exist.
            return Directory.Exists(_lastResolvedOutputPath);
        }

        // A .docx that has been deleted can still be retried as long as its folder exists, for
        // example C:\out\a.docx with only C:\out remaining.
        if (!File.Exists(_lastResolvedOutputPath))
        {
            return Directory.Exists(Path.GetDirectoryName(_lastResolvedOutputPath) ?? string.Empty);
        }

        return true;
    }

    /// <summary>
    /// Tries, in order, the folder of the last .docx, the last image folder, and then the
    /// remembered fallback; it returns null when none exists.
    /// </summary>
    private string? GetSuggestedOutputDirectory()
    {
        if (_lastRunWasWordMode && !string.IsNullOrWhiteSpace(_lastResolvedOutputPath))
        {
            var lastDirectory = Path.GetDirectoryName(_lastResolvedOutputPath);
            if (!string.IsNullOrWhiteSpace(lastDirectory) && Directory.Exists(lastDirectory))
            {
                return lastDirectory;
            }
        }

        if (!_lastRunWasWordMode && Directory.Exists(_lastResolvedOutputPath))
        {
            return _lastResolvedOutputPath;
        }

        return Directory.Exists(_suggestedOutputDirectory) ? _suggestedOutputDirectory : null;
    }

    private void RefreshModes()
    {
        // Read before Modes is cleared so the current selection can be mapped back to a stable key
        // and re-selected by its new label; TT first turns a label of the previous language into
        // the current one.
        var normalizedMode = NormalizeMode(TT(SelectedMode));
        var localizedModes = new[]
        {
            TL("PDF to Word"),
            TL("PDF to Images")
        };

        Modes.Clear();
        foreach (var mode in localizedModes)
        {
            Modes.Add(mode);
        }

        // Anything other than the images key, including an unrecognised label, ends up on the
        // first, Word, entry.
        SelectedMode = normalizedMode switch
        {
            "PDF to Images" => localizedModes[1],
            _ => localizedModes[0]
        };
    }

    private bool IsMode(string? value, string modeKey)
    {
        return string.Equals(NormalizeMode(value), modeKey, StringComparison.OrdinalIgnoreCase);
    }

    private string NormalizeMode(string? value)
    {
        // Accepts either the current display label or the English key, ignoring case, and always
        // returns one of the two English keys.
        if (string.Equals(value, TL("PDF to Images"), StringComparison.OrdinalIgnoreCase)
            || string.Equals(value, "PDF to Images", StringComparison.OrdinalIgnoreCase))
        {
            return "PDF to Images";
        }

        return "PDF to Word";
    }
}
