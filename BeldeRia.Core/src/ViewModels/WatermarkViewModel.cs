/*
 * Drives the watermark screen. A PDF is chosen and its page count is read off the UI thread. Each
 * apply path then runs the same sequence: input checks, choosing a save path and writing the
 * watermark. ValidateInputs gates every run, and PickOutputPathAsync returns a path ending in
 * .pdf. ApplyWatermarkAsync writes the file, records the path for retries and moves WorkflowState
 * through Processing to Success or Error. Several computed properties depend on IsBusy,
 * WatermarkText and SelectedFile, so change handlers raise their notifications and re-query
 * command availability by hand.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;
using BeldeRia.Core.Services;
using BeldeRia.Core.State;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace BeldeRia.Core.ViewModels;

public partial class WatermarkViewModel : ViewModelBase
{
    private const string DefaultOutputPrefix = "watermarked_";
    private readonly PdfService _pdfService;
    private readonly INotificationService _notifications;
    private readonly IFilePickerService _filePickerService;
    /// <summary>
    /// Set when ApplyWatermarkAsync starts a write, before the write runs, so retry targets the
    /// most recent attempted path even if that write failed.
    /// </summary>
    private string _lastResolvedOutputPath = string.Empty;
    /// <summary>
    /// Holds the opened PDF's folder or the last save folder, and is offered to the save dialog
    /// only while it still exists.
    /// </summary>
    private string _suggestedOutputDirectory = string.Empty;

    [ObservableProperty]
    private string _inputPath = string.Empty;

    [ObservableProperty]
    private PdfFileInfo? _selectedFile;

    [ObservableProperty]
    private string _watermarkText = "CONFIDENTIAL";

    /// <summary>
    /// Toggling this re-queries all three apply commands and CanEditInputs, so the buttons stay
    /// disabled for the whole write.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ExecuteWatermarkCommand))]
    [NotifyCanExecuteChangedFor(nameof(RetryWatermarkCommand))]
    [NotifyCanExecuteChangedFor(nameof(ChooseOutputLocationCommand))]
    [NotifyPropertyChangedFor(nameof(CanEditInputs))]
    private bool _isBusy;

    [ObservableProperty]
    private string _completedOutputPath = string.Empty;

    /// <summary>
    /// The four Is...State flags are derived from this field, so every change raises all four for
    /// bindings.
    /// </summary>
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

    public WatermarkViewModel(PdfService pdfService, INotificationService notifications, IFilePickerService filePickerService)
    {
        _pdfService = pdfService;
        _notifications = notifications;
        _filePickerService = filePickerService;
    }

    public bool CanEditInputs => !IsBusy;

    public bool IsIdleState => WorkflowState == ToolWorkflowState.Idle;

    public bool IsProcessingState => WorkflowState == ToolWorkflowState.Processing;

    public bool IsSuccessState => WorkflowState == ToolWorkflowState.Success;

    public bool IsErrorState => WorkflowState == ToolWorkflowState.Error;

    public bool HasSelectedFile => SelectedFile is not null;

    public bool CanApplyWatermark => !IsBusy && SelectedFile is not null && !string.IsNullOrWhiteSpace(WatermarkText);

    /// <summary>
    /// Retry needs a loaded file and a recorded path whose folder still exists. The folder check runs on every
    /// evaluation, so a deleted folder disables retry the next time availability is re-queried.
    /// </summary>
    public bool CanRetryLastWatermark => !IsBusy
                                         && SelectedFile is not null
                                         && HasValidRetryPath()
                                         && !string.IsNullOrWhiteSpace(WatermarkText);

    public string WatermarkSummary =>
        !string.IsNullOrWhiteSpace(WatermarkText)
            ? $"{TL("Text:")} {WatermarkText.Trim()}"
            : TL("Enter text to apply across every page.");

    public string FreePlanSummary => FreemiumPolicy.GetFreePlanSummary(FreemiumFeature.Watermark);

    public string SelectedFileDisplay => SelectedFile?.FileName ?? TL("Not selected");

    /// <summary>
    /// Computed strings are re-raised so bindings read them again. The workflow title and message
    /// are stored strings, so they are passed through TT and reassigned.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        OnPropertyChanged(nameof(WatermarkSummary));
        OnPropertyChanged(nameof(FreePlanSummary));
        OnPropertyChanged(nameof(SelectedFileDisplay));
        WorkflowTitle = TT(WorkflowTitle);
        WorkflowMessage = TT(WorkflowMessage);
    }

    [RelayCommand]
    private async Task PickInputFileAsync()
    {
        var filePath = await _filePickerService.PickPdfFileAsync();
        // A cancelled picker returns null or blank, which leaves the current selection untouched.
        if (!string.IsNullOrWhiteSpace(filePath))
        {
            await SelectFile(filePath);
        }
    }

    partial void OnSelectedFileChanged(PdfFileInfo? value)
    {
        OnPropertyChanged(nameof(SelectedFileDisplay));
    }

    /// <summary>
    /// Editing the text changes both can-execute conditions, and any earlier success or error panel
    /// is cleared because it no longer matches the text.
    /// </summary>
    partial void OnWatermarkTextChanged(string value)
    {
        OnPropertyChanged(nameof(CanApplyWatermark));
        OnPropertyChanged(nameof(CanRetryLastWatermark));
        OnPropertyChanged(nameof(WatermarkSummary));
        ExecuteWatermarkCommand.NotifyCanExecuteChanged();
        RetryWatermarkCommand.NotifyCanExecuteChanged();
        ChooseOutputLocationCommand.NotifyCanExecuteChanged();
        ClearWatermarkOutcome();
    }

    [RelayCommand]
    public async Task SelectFile(string path)
    {
        try
        {
            InputPath = path;
            // Page counting runs on the thread pool so a large PDF does not hold the calling
            // thread. If it throws, the catch below clears the selection.
            int pageCount = await Task.Run(() => _pdfService.GetPageCount(path));
            SelectedFile = new PdfFileInfo(path, pageCount);

            // The source PDF's folder becomes the default save folder until a later save records a
            // different one.
            _suggestedOutputDirectory = Path.GetDirectoryName(path) ?? string.Empty;
            ClearWatermarkOutcome();
            NotifyActionStateChanged();
        }
        catch (Exception ex)
        {
            // The failure is reported three ways: as a notification, as the validation message and
            // as the Error workflow panel.
            SelectedFile = null;
            NotifyActionStateChanged();
            string message = TL("We couldn't load that PDF:") + " " + ex.Message;
            _notifications.Error(message);
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Open file failed"), message);
        }
    }

    [RelayCommand(CanExecute = nameof(CanApplyWatermark))]
    public async Task ExecuteWatermark()
    {
        // Checks run before the save dialog opens, so invalid or plan-blocked input never prompts
        // for a path.
        if (!ValidateInputs())
        {
            return;
        }

        string? outputPath = await PickOutputPathAsync();
        if (string.IsNullOrWhiteSpace(outputPath))
        {
            return;
        }

        await ApplyWatermarkAsync(outputPath);
    }

    [RelayCommand(CanExecute = nameof(CanRetryLastWatermark))]
    public async Task RetryWatermark()
    {
        if (!ValidateInputs())
        {
            return;
        }

        // The folder may have been removed after CanExecute was last evaluated, so the path is
        // checked again here. If it is no longer valid, retry falls back to asking for a new path.
        if (!HasValidRetryPath())
        {
            string? outputPath = await PickOutputPathAsync();
            if (string.IsNullOrWhiteSpace(outputPath))
            {
                return;
            }

            await ApplyWatermarkAsync(outputPath);
            return;
        }

        // Reusing the last path targets the previous output file; ApplyWatermarkAsync sees that
        // the file exists and passes the overwrite flag as true.
        await ApplyWatermarkAsync(_lastResolvedOutputPath);
    }

    [RelayCommand(CanExecute = nameof(CanApplyWatermark))]
    public async Task ChooseOutputLocation()
    {
        if (!ValidateInputs())
        {
            return;
        }

        string? outputPath = await PickOutputPathAsync();
        if (string.IsNullOrWhiteSpace(outputPath))
        {
            return;
        }

        await ApplyWatermarkAsync(outputPath);
    }

    [RelayCommand]
    public void ResetWatermarkState()
    {
        ClearWatermarkOutcome();
    }

    /// <summary>
    /// Checks run in order: the file exists, then the text is present, then the free-plan check,
    /// which uses the path and SelectedFile's page count (null when no file info is loaded). The
    /// first failure sets the Error state and returns false.
    /// </summary>
    private bool ValidateInputs()
    {
        if (string.IsNullOrWhiteSpace(InputPath) || !File.Exists(InputPath))
        {
            string message = TL("Please select a PDF file to watermark.");
            _notifications.Info(message);
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Watermark failed"), message);
            return false;
        }

        if (string.IsNullOrWhiteSpace(WatermarkText))
        {
            string message = TL("Please provide watermark text.");
            _notifications.Info(message);
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Watermark failed"), message);
            return false;
        }

        var decision = FreemiumPolicy.EvaluatePdfInput(FreemiumFeature.Watermark, InputPath, SelectedFile?.PageCount);
        if (!decision.IsAllowed)
        {
            _notifications.Info(decision.UserMessage);
            SetValidation(decision.UserMessage);
            SetWorkflowState(ToolWorkflowState.Error, TL("Trial limit reached"), decision.UserMessage);
            return false;
        }

        return true;
    }

    private async Task<string?> PickOutputPathAsync()
    {
        // Example: for input C:\docs\report.pdf the dialog suggests watermarked_report.pdf,
        // opening in the folder from GetSuggestedOutputDirectory.
        string suggestedFileName = DefaultOutputPrefix + Path.GetFileName(InputPath);
        string? selectedPath = await _filePickerService.PickSavePdfFileAsync(
            suggestedFileName,
            GetSuggestedOutputDirectory(),
            TL("Save Watermarked PDF"));

        if (string.IsNullOrWhiteSpace(selectedPath))
        {
            return null;
        }

        return EnsurePdfExtension(selectedPath);
    }

    private async Task ApplyWatermarkAsync(string outputPath)
    {
        // The folder is checked again because a retry path may point to a folder that was removed
        // after it was chosen.
        string? outputDirectory = Path.GetDirectoryName(outputPath);
        if (string.IsNullOrWhiteSpace(outputDirectory) || !Directory.Exists(outputDirectory))
        {
            const string message = "The selected save location is no longer available.";
            _notifications.Info(TL(message));
            SetValidation(TL(message));
            SetWorkflowState(ToolWorkflowState.Error, TL("Watermark failed"), TL(message));
            return;
        }

        try
        {
            // Whether the target already exists is captured before writing and passed to
            // WatermarkPdf as the overwrite flag.
            bool overwriteExisting = File.Exists(outputPath);
            _lastResolvedOutputPath = outputPath;
            _suggestedOutputDirectory = outputDirectory;

            IsBusy = true;
            // Clearing sets WorkflowState to Idle, which is immediately replaced by Processing on
            // the next line.
            ClearWatermarkOutcome();
            SetWorkflowState(ToolWorkflowState.Processing, TL("Applying watermark..."), TL("Writing a new PDF copy with the watermark text applied."));

            // Yielding lets the caller's context handle pending work, such as showing the busy and
            // Processing state, before the write is queued.
            await Task.Yield();
            // The text is trimmed, so " DRAFT " stamps "DRAFT". WatermarkText is read inside the
            // lambda on the pool thread.
            await Task.Run(() => _pdfService.WatermarkPdf(InputPath, outputPath, WatermarkText.Trim(), overwriteExisting));

            string summary = $"{TL("Operation completed successfully.")}\n{TL("Saved to")} {outputPath}";
            // The free-plan decision is evaluated again to build an optional note; an empty note
            // adds nothing to the summary.
            string freeNote = FreemiumPolicy.BuildResultNote(
                FreemiumFeature.Watermark,
                FreemiumPolicy.EvaluatePdfInput(FreemiumFeature.Watermark, InputPath, SelectedFile?.PageCount));

            if (!string.IsNullOrWhiteSpace(freeNote))
            {
                summary += "\n" + freeNote;
            }

            CompletedOutputPath = outputPath;
            SetResult(summary);
            // The success panel gets an empty message because the summary text goes through
            // SetResult instead.
            SetWorkflowState(ToolWorkflowState.Success, TL("Watermark complete"), string.Empty);
        }
        catch (Exception ex)
        {
            string message = TL("We couldn't watermark the PDF:") + " " + ex.Message;
            _notifications.Error(message);
            CompletedOutputPath = string.Empty;
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Watermark failed"), message);
        }
        finally
        {
            // This always runs, clearing IsBusy and re-querying availability, because
            // CanRetryLastWatermark also depends on the newly recorded path.
            IsBusy = false;
            NotifyActionStateChanged();
        }
    }

    /// <summary>
    /// Resets the outcome fields to an empty Idle state; the retry path and the suggested folder
    /// are kept.
    /// </summary>
    private void ClearWatermarkOutcome()
    {
        ClearMessages();
        CompletedOutputPath = string.Empty;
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
    /// The commands' CanExecute does not track SelectedFile or the retry path by itself, so this
    /// raises the derived flags and re-queries all three commands.
    /// </summary>
    private void NotifyActionStateChanged()
    {
        OnPropertyChanged(nameof(HasSelectedFile));
        OnPropertyChanged(nameof(CanApplyWatermark));
        OnPropertyChanged(nameof(CanRetryLastWatermark));
        ExecuteWatermarkCommand.NotifyCanExecuteChanged();
        RetryWatermarkCommand.NotifyCanExecuteChanged();
        ChooseOutputLocationCommand.NotifyCanExecuteChanged();
    }

    private bool HasValidRetryPath()
    {
        if (string.IsNullOrWhiteSpace(_lastResolvedOutputPath))
        {
            return false;
        }

        string? directory = Path.GetDirectoryName(_lastResolvedOutputPath);
        return !string.IsNullOrWhiteSpace(directory) && Directory.Exists(directory);
    }

    /// <summary>
    /// Prefers the last save folder over the source PDF's folder, and returns null when neither
    /// folder exists.
    /// </summary>
    private string? GetSuggestedOutputDirectory()
    {
        if (HasValidRetryPath())
        {
            return Path.GetDirectoryName(_lastResolvedOutputPath);
        }

        return Directory.Exists(_suggestedOutputDirectory) ? _suggestedOutputDirectory : null;
    }

    private static string EnsurePdfExtension(string path)
    {
        // Example: "copy" becomes "copy.pdf", while "copy.PDF" stays as it is because the
        // comparison ignores case.
        return path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? path : path + ".pdf";
    }

}
