/*
 * Drives the split-PDF screen. A picked or supplied path is loaded in the background to read its
 * page count. A split then asks for an output folder, checks that the input and folder still
 * exist, asks the resolver about existing page files, and runs the split off the UI thread.
 * WorkflowState, WorkflowTitle and WorkflowMessage carry the visible outcome, and the inherited
 * Operation holds the validation or result text, while IsBusy and NotifyStateChanged keep the
 * split commands' enabled state current.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;
using BeldeRia.Core.Services;

namespace BeldeRia.Core.ViewModels;

public partial class SplitViewModel : ViewModelBase
{
    private readonly PdfService _pdfService;
    private readonly INotificationService _notifications;
    private readonly IFilePickerService _filePickerService;
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Folder of the last split that passed conflict resolution; it is the first suggestion for the
    /// folder picker and is required for retry to be enabled.
    /// </summary>
    private string _lastResolvedOutputDir = string.Empty;

    [ObservableProperty] private string _inputPath = string.Empty;
    [NotifyPropertyChangedFor(nameof(EstimatedOutputSummary))]
    [ObservableProperty] private PdfFileInfo? _selectedFile;
    /// <summary>
    /// Toggling IsBusy makes the view re-read CanEditInputs and the split commands re-query
    /// CanExecute, so their buttons disable while a split runs.
    /// </summary>
    [NotifyPropertyChangedFor(nameof(CanEditInputs))]
    [NotifyCanExecuteChangedFor(nameof(ExecuteSplitCommand))]
    [NotifyCanExecuteChangedFor(nameof(RetrySplitCommand))]
    [NotifyCanExecuteChangedFor(nameof(ChooseOutputLocationCommand))]
    [ObservableProperty] private bool _isBusy;
    /// <summary>
    /// Each workflow state change raises notices for all four Is...State flags, so exactly one of
    /// them reads true in the view.
    /// </summary>
    [NotifyPropertyChangedFor(nameof(IsIdleState))]
    [NotifyPropertyChangedFor(nameof(IsProcessingState))]
    [NotifyPropertyChangedFor(nameof(IsSuccessState))]
    [NotifyPropertyChangedFor(nameof(IsErrorState))]
    [ObservableProperty] private SplitWorkflowState _workflowState = SplitWorkflowState.Idle;
    /// <summary>
    /// Taken from the first loaded file's folder and afterwards from each accepted output folder;
    /// it is never cleared, so later files do not replace it.
    /// </summary>
    private string _suggestedOutputDirectory = string.Empty;
    [ObservableProperty] private string _completedOutputPath = string.Empty;
    [ObservableProperty] private string _workflowTitle = string.Empty;
    [ObservableProperty] private string _workflowMessage = string.Empty;

    public SplitViewModel(
        PdfService pdfService,
        INotificationService notifications,
        IFilePickerService filePickerService,
        IDialogService dialogs)
    {
        _pdfService = pdfService;
        _notifications = notifications;
        _filePickerService = filePickerService;
        _dialogs = dialogs;
    }

    public bool CanEditInputs => !IsBusy;
    public bool IsIdleState => WorkflowState == SplitWorkflowState.Idle;
    public bool IsProcessingState => WorkflowState == SplitWorkflowState.Processing;
    public bool IsSuccessState => WorkflowState == SplitWorkflowState.Success;
    public bool IsErrorState => WorkflowState == SplitWorkflowState.Error;
    /// <summary>
    /// Retry needs an idle view model, a loaded file and a remembered folder that still exists;
    /// because this reads the disk, it only refreshes when NotifyStateChanged raises it.
    /// </summary>
    public bool CanRetryLastSplit => !IsBusy && HasValidOutputDirectory(_lastResolvedOutputDir) && SelectedFile != null;
    public bool CanSplit => !IsBusy && SelectedFile != null;
    public string FreePlanSummary => FreemiumPolicy.GetFreePlanSummary(FreemiumFeature.Split);
    /// <summary>
    /// For a 12-page file the placeholder becomes 12; the summary is empty when nothing is loaded.
    /// </summary>
    public string EstimatedOutputSummary => SelectedFile is null
        ? string.Empty
        : string.Format(TL("{0} single-page PDF file(s) will be generated in the folder you choose."), SelectedFile.PageCount);

    /// <summary>
    /// Computed summaries are only re-raised so bindings fetch them in the new language, while the
    /// stored title and message are passed back through text translation.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        OnPropertyChanged(nameof(FreePlanSummary));
        OnPropertyChanged(nameof(EstimatedOutputSummary));
        WorkflowTitle = TT(WorkflowTitle);
        WorkflowMessage = TT(WorkflowMessage);
    }

    private bool IsNotBusy => !IsBusy;

    /// <summary>
    /// Returns to Idle and empties the shared messages and the completed folder, so no earlier
    /// success or error stays on screen.
    /// </summary>
    private void ClearSplitOutcome()
    {
        ClearMessages();
        CompletedOutputPath = string.Empty;
        WorkflowState = SplitWorkflowState.Idle;
        WorkflowTitle = string.Empty;
        WorkflowMessage = string.Empty;
    }

    private void SetWorkflowState(SplitWorkflowState state, string title, string message)
    {
        WorkflowState = state;
        WorkflowTitle = title;
        WorkflowMessage = message;
    }

    [RelayCommand]
    private async Task PickInputFileAsync()
    {
        // A cancelled picker yields an empty or whitespace path, which leaves the current
        // selection untouched.
        var path = await _filePickerService.PickPdfFileAsync();
        if (!string.IsNullOrWhiteSpace(path))
            await SelectFile(path);
    }

    [RelayCommand]
    public async Task SelectFile(string path)
    {
        try
        {
            // InputPath is set before the page count is read, so after a failed load it still
            // holds that path while SelectedFile is null.
            InputPath = path;
            // The page count is read on the thread pool to keep the UI responsive on large
            // documents.
            var pageCount = await Task.Run(() => _pdfService.GetPageCount(path));
            SelectedFile = new PdfFileInfo(path, pageCount);
            if (string.IsNullOrEmpty(_suggestedOutputDirectory))
                _suggestedOutputDirectory = Path.GetDirectoryName(path) ?? string.Empty;
            // A newly loaded file discards any previous outcome and resets the state to Idle.
            ClearSplitOutcome();
            NotifyStateChanged();
        }
        catch (Exception ex)
        {
            var message = TL("We couldn't load the PDF:") + $" {ex.Message}";
            _notifications.Error(message, "Error");
            SetValidation(message);
            SelectedFile = null;
            SetWorkflowState(SplitWorkflowState.Error, TL("Open file failed"), message);
            NotifyStateChanged();
        }
    }

    [RelayCommand(CanExecute = nameof(CanSplit))]
    public async Task ExecuteSplit()
    {
        // The picker opens at the remembered or suggested folder, or with no start folder when
        // neither exists; an empty choice ends the command without changing state.
        var chosenDir = await _filePickerService.PickFolderAsync(GetSuggestedOutputDirectory());
        if (string.IsNullOrWhiteSpace(chosenDir))
            return;

        await SplitToOutputDirectoryAsync(chosenDir);
    }

    [RelayCommand(CanExecute = nameof(CanRetryLastSplit))]
    public async Task RetrySplit()
    {
        // Retry and ChooseOutputLocation differ only in their CanExecute rule; both go through the
        // folder picker again.
        await ExecuteSplit();
    }

    [RelayCommand(CanExecute = nameof(CanSplit))]
    public async Task ChooseOutputLocation()
    {
        await ExecuteSplit();
    }

    private async Task SplitToOutputDirectoryAsync(string outputDir)
    {
        // Checked again here because the file may have been moved or deleted since it was loaded.
        if (string.IsNullOrEmpty(InputPath) || !File.Exists(InputPath))
        {
            var message = TL("Please select a PDF file to split.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(SplitWorkflowState.Error, TL("Split failed"), message);
            return;
        }

        if (!Directory.Exists(outputDir))
        {
            var message = TL("The selected folder is no longer available.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(SplitWorkflowState.Error, TL("Split failed"), message);
            return;
        }

        try
        {
            var baseName = Path.GetFileNameWithoutExtension(InputPath);
            var fileExt = Path.GetExtension(InputPath); // e.g. ".pdf"
            // Uses the page count read at load time and reads it from disk again only when no file
            // info is held.
            var pageCount = SelectedFile?.PageCount ?? await Task.Run(() => _pdfService.GetPageCount(InputPath));

            // Builds the expected name for every page, so report.pdf with 3 pages gives
            // report_page1.pdf to report_page3.pdf in the chosen folder, and hands them to the
            // resolver to detect files that already exist.
            var outputPaths = Enumerable.Range(1, pageCount)
                .Select(pageNumber => Path.Combine(outputDir, $"{baseName}_page{pageNumber}{fileExt}"))
                .ToList();

            var outputResolution = await OutputPathResolver.ResolveBatchAsync(_dialogs, outputPaths, outputDir);
            // Cancelling at the overwrite prompt shows an error state but leaves the remembered
            // folders unchanged, since nothing has been written.
            if (outputResolution.IsCancelled)
            {
                var cancelMessage = TL("Split cancelled. Existing output files were left unchanged.");
                SetValidation(cancelMessage);
                CompletedOutputPath = string.Empty;
                SetWorkflowState(SplitWorkflowState.Error, TL("Split cancelled"), cancelMessage);
                return;
            }

            // Folders are remembered only after the user accepts the conflict outcome, so a
            // cancelled attempt never becomes the next suggestion.
            _lastResolvedOutputDir = outputDir;
            _suggestedOutputDirectory = outputDir;
            IsBusy = true;
            ClearSplitOutcome();
            SetWorkflowState(SplitWorkflowState.Processing, TL("Splitting PDF..."), TL("Exporting each page into a separate PDF file."));
            // Yields once so the Processing state and the disabled commands can be shown before
            // the split work is queued.
            await Task.Yield();

            await Task.Run(() =>
            {
                // Whether existing page files are replaced comes from the user's answer in the
                // conflict dialog.
                _pdfService.SplitPdf(InputPath, outputDir, outputResolution.OverwriteExisting);
            });

            var message = $"{TL("Operation completed successfully.")}\n{TL("Saved split files to")} {outputDir}";
            // Free-trial users get a note from the freemium policy appended to the result, built
            // for a non-premium decision that requires branding.
            if (IsFreeTrial)
                message += "\n" + FreemiumPolicy.BuildResultNote(FreemiumFeature.Split,
                    new FreemiumDecision { IsPremium = false, RequiresBranding = true });
            CompletedOutputPath = outputDir;
            SetResult(message);
            // On success the folder is shown through CompletedOutputPath and the detailed text
            // through the shared result summary, so the workflow message stays empty.
            SetWorkflowState(SplitWorkflowState.Success, TL("Split complete"), string.Empty);
        }
        catch (Exception ex)
        {
            var message = TL("We couldn't split the PDF:") + $" {ex.Message}";
            _notifications.Error(message, "Error");
            SetValidation(message);
            CompletedOutputPath = string.Empty;
            SetWorkflowState(SplitWorkflowState.Error, TL("Split failed"), message);
        }
        finally
        {
            // Runs on every path that passed the input checks, including cancellation, so IsBusy
            // is always released and command availability refreshed.
            IsBusy = false;
            NotifyStateChanged();
        }
    }

    /// <summary>
    /// CanSplit and CanRetryLastSplit are plain computed properties, so their change notices and
    /// the commands' CanExecute re-query must be raised by hand after the state they read changes.
    /// </summary>
    private void NotifyStateChanged()
    {
        OnPropertyChanged(nameof(CanSplit));
        OnPropertyChanged(nameof(CanRetryLastSplit));
        ExecuteSplitCommand.NotifyCanExecuteChanged();
        RetrySplitCommand.NotifyCanExecuteChanged();
        ChooseOutputLocationCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand]
    public void ResetSplitState()
    {
        ClearSplitOutcome();
    }

    /// <summary>
    /// Prefers the last used folder, then the folder suggested from the input file, and returns
    /// null when neither exists.
    /// </summary>
    private string? GetSuggestedOutputDirectory()
    {
        if (HasValidOutputDirectory(_lastResolvedOutputDir))
            return _lastResolvedOutputDir;
        if (!Directory.Exists(_suggestedOutputDirectory))
            return null;
        return _suggestedOutputDirectory;
    }

    private static bool HasValidOutputDirectory(string? path)
        => !string.IsNullOrWhiteSpace(path) && Directory.Exists(path);
}
