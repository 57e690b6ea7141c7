/*
 * Drives the image-export screen: a chosen PDF is loaded to read its page count and checked
 * against the free-plan input rules. It is then exported by a worker run into a folder the user
 * picks, or into the last folder a run used. Before each run, existing output files in that folder
 * are collected so an overwrite prompt can decide whether to go on and whether to overwrite.
 * WorkflowState, title and message drive the status panel, and IsBusy gates the commands.
 * NotifyActionStateChanged must follow any change to the selected file or remembered folder,
 * because the derived Can flags are not raised on their own.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;
using BeldeRia.Core.Services;

namespace BeldeRia.Core.ViewModels;

public partial class ExtractImagesViewModel : ViewModelBase
{
    private readonly PdfService _pdfService;
    private readonly INotificationService _notifications;
    private readonly IFilePickerService _filePickerService;
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Set only once the overwrite prompt has been passed, so Retry targets the last folder a run
    /// actually started in.
    /// </summary>
    private string _lastResolvedOutputPath = string.Empty;
    /// <summary>
    /// Starts as the input PDF's folder and later follows the last output folder; it is used only
    /// as the folder picker's starting point.
    /// </summary>
    private string _suggestedOutputDirectory = string.Empty;

    public ExtractImagesViewModel(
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

    [ObservableProperty]
    private string _inputPath = string.Empty;

    [ObservableProperty]
    private PdfFileInfo? _selectedFile;

    /// <summary>
    /// Changing IsBusy refreshes the three commands' CanExecute, but the CanExtractImages and
    /// CanRetryLastExtract properties are raised only through NotifyActionStateChanged.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanEditInputs))]
    [NotifyCanExecuteChangedFor(nameof(ExecuteExtractCommand))]
    [NotifyCanExecuteChangedFor(nameof(RetryExtractCommand))]
    [NotifyCanExecuteChangedFor(nameof(ChooseOutputLocationCommand))]
    private bool _isBusy;

    [ObservableProperty]
    private string _completedOutputPath = string.Empty;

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

    public bool CanEditInputs => !IsBusy;
    public bool IsIdleState => WorkflowState == ToolWorkflowState.Idle;
    public bool IsProcessingState => WorkflowState == ToolWorkflowState.Processing;
    public bool IsSuccessState => WorkflowState == ToolWorkflowState.Success;
    public bool IsErrorState => WorkflowState == ToolWorkflowState.Error;
    public bool HasSelectedFile => SelectedFile is not null;
    public bool CanExtractImages => !IsBusy && SelectedFile is not null;
    /// <summary>
    /// Checks the disk each time it is read, so a deleted retry folder disables the command only
    /// once CanExecute is next re-queried.
    /// </summary>
    public bool CanRetryLastExtract => !IsBusy && HasValidRetryPath();
    public string FreePlanSummary => FreemiumPolicy.GetFreePlanSummary(FreemiumFeature.ExtractImages);
    public string SelectedFileDisplay => SelectedFile?.FileName ?? TL("Not selected");

    partial void OnSelectedFileChanged(PdfFileInfo? value)
    {
        OnPropertyChanged(nameof(SelectedFileDisplay));
    }

    /// <summary>
    /// Raises the computed texts again and passes the current status title and message through TT,
    /// so status text that is already shown follows the new language.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        OnPropertyChanged(nameof(FreePlanSummary));
        OnPropertyChanged(nameof(SelectedFileDisplay));
        WorkflowTitle = TT(WorkflowTitle);
        WorkflowMessage = TT(WorkflowMessage);
    }

    [RelayCommand]
    private async Task PickInputFileAsync()
    {
        // A null or blank path means the picker was dismissed, and nothing changes.
        var path = await _filePickerService.PickPdfFileAsync();
        if (!string.IsNullOrWhiteSpace(path))
        {
            await SelectFile(path);
        }
    }

    [RelayCommand]
    public async Task SelectFile(string path)
    {
        try
        {
            InputPath = path;
            // The page count is read on a worker thread; if it throws, the catch clears
            // SelectedFile, while InputPath keeps the attempted path.
            var pageCount = await Task.Run(() => _pdfService.GetPageCount(path));
            SelectedFile = new PdfFileInfo(path, pageCount);
            // The PDF's own folder becomes the picker default until a run sets another folder.
            _suggestedOutputDirectory = Path.GetDirectoryName(path) ?? string.Empty;
            // Loading a file discards the previous run's result and status.
            ClearExtractOutcome();
            NotifyActionStateChanged();
        }
        catch (Exception ex)
        {
            SelectedFile = null;
            NotifyActionStateChanged();
            var message = TL("We couldn't load that PDF:") + " " + ex.Message;
            _notifications.Error(message, "Error");
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Open file failed"), message);
        }
    }

    [RelayCommand(CanExecute = nameof(CanExtractImages))]
    public async Task ExecuteExtract()
    {
        // Validation comes before the folder dialog, so a missing file or a plan limit is reported
        // without asking for a folder.
        if (!ValidateInputFile())
        {
            return;
        }

        // Opens at the last output folder if it still exists, otherwise at the suggested folder,
        // otherwise with no start folder.
        var outputDirectory = await _filePickerService.PickFolderAsync(GetSuggestedOutputDirectory());
        if (string.IsNullOrWhiteSpace(outputDirectory))
        {
            return;
        }

        await ExtractToFolderAsync(outputDirectory);
    }

    [RelayCommand(CanExecute = nameof(CanRetryLastExtract))]
    public async Task RetryExtract()
    {
        if (!ValidateInputFile())
        {
            return;
        }

        // The folder may have vanished since the command was enabled; in that case this falls back
        // to asking for a new folder.
        if (!HasValidRetryPath())
        {
            await ExecuteExtract();
            return;
        }

        await ExtractToFolderAsync(_lastResolvedOutputPath);
    }

    [RelayCommand(CanExecute = nameof(CanExtractImages))]
    public async Task ChooseOutputLocation()
    {
        await ExecuteExtract();
    }

    [RelayCommand]
    public void ResetExtractState()
    {
        ClearExtractOutcome();
    }

    /// <summary>
    /// On failure the reason goes to a notification, the validation text and the Error state. File
    /// existence is checked at call time, not only when the file was loaded.
    /// </summary>
    private bool ValidateInputFile()
    {
        if (string.IsNullOrWhiteSpace(InputPath) || !File.Exists(InputPath))
        {
            var error = TL("Please select a PDF file.");
            _notifications.Info(error, "Information");
            SetValidation(error);
            SetWorkflowState(ToolWorkflowState.Error, TL("Extract failed"), error);
            return false;
        }

        // Passes the page count read at load time, or null if no file is loaded.
        var inputDecision = FreemiumPolicy.EvaluatePdfInput(FreemiumFeature.ExtractImages, InputPath, SelectedFile?.PageCount);
        if (!inputDecision.IsAllowed)
        {
            _notifications.Info(inputDecision.UserMessage, "Information");
            SetValidation(inputDecision.UserMessage);
            SetWorkflowState(ToolWorkflowState.Error, TL("Trial limit reached"), inputDecision.UserMessage);
            return false;
        }

        return true;
    }

    private async Task ExtractToFolderAsync(string outputDirectory)
    {
        // The folder may have been removed after it was chosen or remembered.
        if (!Directory.Exists(outputDirectory))
        {
            var error = TL("The selected folder is no longer available.");
            _notifications.Info(error, "Information");
            SetValidation(error);
            SetWorkflowState(ToolWorkflowState.Error, TL("Extract failed"), error);
            return;
        }

        try
        {
            // Only top-level files matching these three name patterns count as existing output; a
            // folder with none of them yields an empty list.
            var existingArtifacts = Directory.EnumerateFiles(outputDirectory, "extracted_image_*.png", SearchOption.TopDirectoryOnly)
                .Concat(Directory.EnumerateFiles(outputDirectory, "extraction_errors*.txt", SearchOption.TopDirectoryOnly))
                .Concat(Directory.EnumerateFiles(outputDirectory, "extraction_fatal_error*.txt", SearchOption.TopDirectoryOnly))
                .ToList();

            // The resolver is given the dialog service and the found files; its OverwriteExisting
            // flag is passed on to the worker below.
            var outputResolution = await OutputPathResolver.ResolveBatchAsync(_dialogs, existingArtifacts, outputDirectory);

            // This return still passes through the finally block. The remembered folders stay
            // unchanged, so Retry keeps its earlier target.
            if (outputResolution.IsCancelled)
            {
                var cancelMessage = TL("Extract cancelled. Existing output files were left unchanged.");
                SetValidation(cancelMessage);
                CompletedOutputPath = string.Empty;
                SetWorkflowState(ToolWorkflowState.Error, TL("Extract cancelled"), cancelMessage);
                return;
            }

            // Stored before the run, so even a failed run makes this folder the retry target.
            _lastResolvedOutputPath = outputDirectory;
            _suggestedOutputDirectory = outputDirectory;
            IsBusy = true;
            // The previous outcome is cleared before Processing is shown, so old messages do not
            // linger beside the progress text.
            ClearExtractOutcome();
            SetWorkflowState(ToolWorkflowState.Processing, TL("Extracting images..."), TL("Reading the PDF and exporting embedded images into the selected folder."));
            // Returns control once, so the Processing state can be displayed before the worker
            // call starts.
            await Task.Yield();

            // A false result turns the worker's error output into an exception, so the catch below
            // reports it like any other failure.
            var (success, errOut) = await ProcessWorkerService.RunAsync("extractimages", InputPath, outputDirectory, outputResolution.OverwriteExisting);
            if (!success)
            {
                throw new InvalidOperationException(errOut);
            }
                
            var successMessage = $"{TL("Operation completed successfully.")}\n{TL("Saved extracted images to")} {outputDirectory}";
            // The input decision is evaluated again here rather than reused from
            // ValidateInputFile, so the note reflects the file as it is now.
            var resultNote = FreemiumPolicy.BuildResultNote(
                FreemiumFeature.ExtractImages,
                FreemiumPolicy.EvaluatePdfInput(FreemiumFeature.ExtractImages, InputPath, SelectedFile?.PageCount));

            if (!string.IsNullOrWhiteSpace(resultNote))
            {
                successMessage += "\n" + resultNote;
            }
                
            CompletedOutputPath = outputDirectory;
            SetResult(successMessage);
            // The workflow message is left empty on success; the full text goes through SetResult
            // instead.
            SetWorkflowState(ToolWorkflowState.Success, TL("Extraction complete"), string.Empty);
        }
        catch (Exception ex)
        {
            var message = TL("We couldn't extract images:") + " " + ex.Message;
            _notifications.Error(message, "Error");
            CompletedOutputPath = string.Empty;
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Extract failed"), message);
        }
        finally
        {
            // Runs after success, failure and the cancel return alike, so the commands are always
            // re-enabled and the Can flags refreshed.
            IsBusy = false;
            NotifyActionStateChanged();
        }
    }

    /// <summary>
    /// Returns the panel to Idle with no title, message or output path, and calls the base
    /// ClearMessages.
    /// </summary>
    private void ClearExtractOutcome()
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

    private void NotifyActionStateChanged()
    {
        OnPropertyChanged(nameof(HasSelectedFile));
        OnPropertyChanged(nameof(CanExtractImages));
        OnPropertyChanged(nameof(CanRetryLastExtract));
        ExecuteExtractCommand.NotifyCanExecuteChanged();
        RetryExtractCommand.NotifyCanExecuteChanged();
        ChooseOutputLocationCommand.NotifyCanExecuteChanged();
    }

    private bool HasValidRetryPath() =>
        !string.IsNullOrWhiteSpace(_lastResolvedOutputPath) &&
        Directory.Exists(_lastResolvedOutputPath);

    /// <summary>
    /// Example: after a run into folder B, loading a PDF from folder A sets the suggestion to A,
    /// but the picker still opens at B while B exists.
    /// </summary>
    private string? GetSuggestedOutputDirectory()
    {
        if (HasValidRetryPath())
        {
            return _lastResolvedOutputPath;
        }

        return Directory.Exists(_suggestedOutputDirectory) ? _suggestedOutputDirectory : null;
    }
}
