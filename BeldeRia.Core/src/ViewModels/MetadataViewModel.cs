/*
 * Lets the user load a PDF's document information, edit four text fields, and write a new copy
 * with those fields saved or with the metadata stripped. Selecting a file reads the page count and
 * metadata on a worker thread and fills the bound properties. Save, Strip, Retry and Choose Output
 * Location all check the inputs first, then pick or reuse an output path, then go through
 * RunMetadataActionAsync. That method records the last action and path for later retries, drives
 * the Idle/Processing/Success/Error workflow state, and refreshes command availability when it
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;
using BeldeRia.Core.Services;

namespace BeldeRia.Core.ViewModels;

public partial class MetadataViewModel : ViewModelBase
{
    /// <summary>
    /// Prepended to the input file name to suggest an output name; with input report.pdf, Save
    /// suggests metadata_report.pdf.
    /// </summary>
    private const string SaveMetadataOutputPrefix = "metadata_";
    private const string StripMetadataOutputPrefix = "stripped_metadata_";
    private readonly PdfService _pdfService;
    private readonly INotificationService _notifications;
    private readonly IFilePickerService _filePickerService;
    /// <summary>
    /// Reset to None on every new file load and set when an output path is used, so Retry stays
    /// disabled until a save or strip has run against the current file.
    /// </summary>
    private MetadataAction _lastAction;

    [ObservableProperty]
    private PdfFileInfo? _selectedFile;

    /// <summary>
    /// Busy changes re-evaluate the four gated commands, but not CanSaveMetadataFile or
    /// CanRetryLastMetadata as properties; NotifyActionStateChanged raises those.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveMetadataCommand))]
    [NotifyCanExecuteChangedFor(nameof(StripMetadataCommand))]
    [NotifyCanExecuteChangedFor(nameof(RetryMetadataCommand))]
    [NotifyCanExecuteChangedFor(nameof(ChooseOutputLocationCommand))]
    [NotifyPropertyChangedFor(nameof(CanEditInputs))]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isLoaded;

    /// <summary>
    /// Each Is...State flag is derived from this single value, so setting it notifies all four.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdleState))]
    [NotifyPropertyChangedFor(nameof(IsProcessingState))]
    [NotifyPropertyChangedFor(nameof(IsSuccessState))]
    [NotifyPropertyChangedFor(nameof(IsErrorState))]
    private ToolWorkflowState _workflowState = ToolWorkflowState.Idle;

    [ObservableProperty] 
    private string _inputPath = string.Empty;
    [ObservableProperty] 
    private string _title = string.Empty;
    [ObservableProperty] 
    private string _author = string.Empty;
    [ObservableProperty] 
    private string _subject = string.Empty;
    [ObservableProperty] 
    private string _keywords = string.Empty;
    [ObservableProperty] 
    private string _creator = string.Empty;
    [ObservableProperty] 
    private string _producer = string.Empty;
    [ObservableProperty] 
    private string _creationDate = string.Empty;
    [ObservableProperty] 
    private string _modificationDate = string.Empty;
    [ObservableProperty] 
    private string _completedOutputPath = string.Empty;
    [ObservableProperty] 
    private string _workflowTitle = string.Empty;
    [ObservableProperty] 
    private string _workflowMessage = string.Empty;
    /// <summary>
    /// Stored before the write starts, so a failed attempt can still be retried to the same path.
    /// </summary>
    private string _lastResolvedOutputPath = string.Empty;
    /// <summary>
    /// Starts as the input file's folder and later follows the last output folder; used only when
    /// no valid retry path exists.
    /// </summary>
    private string _suggestedOutputDirectory = string.Empty;

    public MetadataViewModel(PdfService pdfService, INotificationService notifications, IFilePickerService filePickerService)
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
    /// <summary>
    /// Depends on IsLoaded, which has no change attribute, so callers must call
    /// NotifyActionStateChanged after changing it.
    /// </summary>
    public bool CanSaveMetadataFile => !IsBusy && IsLoaded;
    /// <summary>
    /// Requires both a previous action and an output folder that still exists; the folder is
    /// checked on every evaluation.
    /// </summary>
    public bool CanRetryLastMetadata => !IsBusy && _lastAction != MetadataAction.None && HasValidRetryPath();
    public string FreePlanSummary => FreemiumPolicy.GetFreePlanSummary(FreemiumFeature.Metadata);
    public string SelectedFileDisplay => SelectedFile?.FileName ?? TL("Not selected");
    public string CreatorDisplay => string.IsNullOrWhiteSpace(Creator) ? "-" : Creator;
    public string ProducerDisplay => string.IsNullOrWhiteSpace(Producer) ? "-" : Producer;
    public string CreationDateDisplay => string.IsNullOrWhiteSpace(CreationDate) ? "-" : CreationDate;
    public string ModificationDateDisplay => string.IsNullOrWhiteSpace(ModificationDate) ? "-" : ModificationDate;

    /// <summary>
    /// The display properties are computed when read, so raising change notifications makes
    /// bindings fetch the newly translated text; the workflow title and message are stored strings
    /// and are reassigned through TT instead.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        OnPropertyChanged(nameof(FreePlanSummary));
        OnPropertyChanged(nameof(SelectedFileDisplay));
        OnPropertyChanged(nameof(CreatorDisplay));
        OnPropertyChanged(nameof(ProducerDisplay));
        OnPropertyChanged(nameof(CreationDateDisplay));
        OnPropertyChanged(nameof(ModificationDateDisplay));
        WorkflowTitle = TT(WorkflowTitle);
        WorkflowMessage = TT(WorkflowMessage);
    }

    partial void OnSelectedFileChanged(PdfFileInfo? value) => OnPropertyChanged(nameof(SelectedFileDisplay));

    /// <summary>
    /// Editing any of the four writable fields resets the outcome to Idle, so an old success or
    /// error banner never describes values that have changed since.
    /// </summary>
    partial void OnTitleChanged(string value) => ClearMetadataOutcome();

    partial void OnAuthorChanged(string value) => ClearMetadataOutcome();

    partial void OnSubjectChanged(string value) => ClearMetadataOutcome();

    partial void OnKeywordsChanged(string value) => ClearMetadataOutcome();

    partial void OnCreatorChanged(string value) => OnPropertyChanged(nameof(CreatorDisplay));

    partial void OnProducerChanged(string value) => OnPropertyChanged(nameof(ProducerDisplay));

    partial void OnCreationDateChanged(string value) => OnPropertyChanged(nameof(CreationDateDisplay));

    partial void OnModificationDateChanged(string value) => OnPropertyChanged(nameof(ModificationDateDisplay));

    /// <summary>
    /// A cancelled or empty pick leaves the current file and fields untouched.
    /// </summary>
    [RelayCommand]
    private async Task PickInputFileAsync()
    {
        var file = await _filePickerService.PickPdfFileAsync();
        if (!string.IsNullOrWhiteSpace(file)) await SelectFile(file);
    }

    [RelayCommand]
    public async Task SelectFile(string path)
    {
        // Set before reading, so after a failed read InputPath still names the bad file while
        // IsLoaded is false, and ValidateBaseInputs rejects it.
        InputPath = path;
        try
        {
            // Page count and metadata are read off the UI thread; any exception from either, or
            // from the metadata lookups below, ends in the catch block.
            var (pageCount, metadata) = await Task.Run(() =>
            {
                var pageCount = _pdfService.GetPageCount(path);
                var metadata = _pdfService.ReadMetadata(path);
                return (pageCount, metadata);
            });

            SelectedFile = new PdfFileInfo(path, pageCount);
            _suggestedOutputDirectory = Path.GetDirectoryName(path) ?? string.Empty;
            // Each assignment fires the field's change handler, and the four editable ones clear
            // the outcome; the explicit clear below also covers files whose values did not change.
            Title = metadata["Title"];
            Author = metadata["Author"];
            Subject = metadata["Subject"];
            Keywords = metadata["Keywords"];
            Creator = metadata["Creator"];
            Producer = metadata["Producer"];
            CreationDate = metadata["CreationDate"];
            ModificationDate = metadata["ModificationDate"];
            IsLoaded = true;
            // A newly loaded file starts with no retryable action even if an older output path is
            // still remembered.
            _lastAction = MetadataAction.None;
            ClearMetadataOutcome();
            NotifyActionStateChanged();
        }
        catch (Exception exception)
        {
            // Clearing the selection and IsLoaded keeps the save commands from acting on stale
            // fields left over from the previous file.
            SelectedFile = null;
            IsLoaded = false;
            NotifyActionStateChanged();
            var message = $"{TL("Could not read metadata:")} {exception.Message}";
            _notifications.Error(message);
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Open file failed"), message);
        }
    }

    [RelayCommand(CanExecute = nameof(CanSaveMetadataFile))]
    public async Task SaveMetadata()
    {
        if (!ValidateBaseInputs()) return;
        // A null path means the dialog was cancelled; the method then returns without touching
        // state.
        var outputPath = await PickOutputPathAsync(MetadataAction.Save, TL("Save Metadata"));
        if (string.IsNullOrWhiteSpace(outputPath)) return;

        await RunMetadataActionAsync(MetadataAction.Save, outputPath);
    }

    [RelayCommand(CanExecute = nameof(CanSaveMetadataFile))]
    public async Task StripMetadata()
    {
        if (!ValidateBaseInputs()) return;
        var outputPath = await PickOutputPathAsync(MetadataAction.Strip, TL("Save Metadata-Stripped PDF"));
        if (string.IsNullOrWhiteSpace(outputPath)) return;

        await RunMetadataActionAsync(MetadataAction.Strip, outputPath);
    }

    [RelayCommand(CanExecute = nameof(CanRetryLastMetadata))]
    public async Task RetryMetadata()
    {
        if (!ValidateBaseInputs()) return;
        // A valid path is part of CanExecute, but the folder can vanish after that was last
        // evaluated; in that case the user picks a new path instead of failing.
        if (!HasValidRetryPath())
        {
            var outputPath = await PickOutputPathAsync(_lastAction, GetRetryDialogTitle());
            if (string.IsNullOrWhiteSpace(outputPath)) return;

            await RunMetadataActionAsync(_lastAction, outputPath);
            return;
        }

        await RunMetadataActionAsync(_lastAction, _lastResolvedOutputPath);
    }

    [RelayCommand(CanExecute = nameof(CanSaveMetadataFile))]
    public async Task ChooseOutputLocation()
    {
        if (!ValidateBaseInputs()) return;
        // With no previous action, this defaults to Save, so the first use of Choose Output
        // Location writes the edited fields.
        var action = _lastAction == MetadataAction.None ? MetadataAction.Save : _lastAction;
        var title = action == MetadataAction.Save ? TL("Save Metadata") : TL("Save Metadata-Stripped PDF");
        var outputPath = await PickOutputPathAsync(action, title);
        if (string.IsNullOrWhiteSpace(outputPath)) return;

        await RunMetadataActionAsync(action, outputPath);
    }

    [RelayCommand]
    public void ResetMetadataState() => ClearMetadataOutcome();

    private enum MetadataAction
    {
        None = 0,
        Save = 1,
        Strip = 2
    }

    /// <summary>
    /// The file must still exist on disk at the moment of each action, not just when it was picked.
    /// </summary>
    private bool ValidateBaseInputs()
    {
        if (string.IsNullOrWhiteSpace(InputPath) || !System.IO.File.Exists(InputPath))
        {
            var message = TL("Please select a PDF file.");
            _notifications.Info(message);
            SetValidation(message);
            SetWorkflowState(
                ToolWorkflowState.Error, TL("Metadata update failed"), message);
            return false;
        }

        if (!IsLoaded)
        {
            var message = TL("The PDF metadata is not loaded yet.");
            _notifications.Info(message);
            SetValidation(message);
            SetWorkflowState(
                ToolWorkflowState.Error, TL("Metadata update failed"), message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// The dialog opens at the last output folder if it still exists, otherwise at the input's
    /// folder.
    /// </summary>
    private async Task<string?> PickOutputPathAsync(MetadataAction action, string title)
    {
        var suggestedFileName = GetSuggestedFileName(action);
        var selectedPath = await _filePickerService.PickSavePdfFileAsync(
            suggestedFileName,
            GetSuggestedOutputDirectory(),
            title);

        // Cancel maps to null, and a typed name without an extension gets .pdf appended.
        return string.IsNullOrWhiteSpace(selectedPath) ? null : EnsurePdfExtension(selectedPath);
    }

    private async Task RunMetadataActionAsync(MetadataAction action, string outputPath)
    {
        var outputDirectory = Path.GetDirectoryName(outputPath);
        // Rechecked here because retries reuse a stored path whose folder may have been removed
        // since.
        if (string.IsNullOrWhiteSpace(outputDirectory) || !Directory.Exists(outputDirectory))
        {
            var message = TL("The selected save location is no longer available.");
            _notifications.Info(message);
            SetValidation(message);
            SetWorkflowState(
                ToolWorkflowState.Error, TL("Metadata update failed"), message);
            return;
        }

        try
        {
            // Captured before writing and passed on, so the service is told whether the chosen
            // path already held a file.
            var overwriteExisting = File.Exists(outputPath);
            _lastResolvedOutputPath = outputPath;
            _suggestedOutputDirectory = outputDirectory;
            // Path, folder and action are recorded before the write, so Retry and the next dialog
            // reuse them whether or not it succeeds.
            _lastAction = action;
            IsBusy = true;
            // Clears earlier messages and output path first, so the Processing state is not shown
            // beside an old result.
            ClearMetadataOutcome();
            SetWorkflowState(
                ToolWorkflowState.Processing,
                GetProcessingTitle(action),
                TL("Writing a new PDF copy with the updated metadata."));
            // Hands control back once so the busy and Processing state can reach the UI before the
            // work is queued.
            await Task.Yield();

            if (action == MetadataAction.Save)
            {
                // Only the four editable fields are written; Creator, Producer and the dates are
                // shown read-only.
                var metadata = new Dictionary<string, string>
                {
                    ["Title"] = Title,
                    ["Author"] = Author,
                    ["Subject"] = Subject,
                    ["Keywords"] = Keywords
                };
                await Task.Run(() => _pdfService.SaveMetadataToPath(InputPath, outputPath, metadata, overwriteExisting));
            }
            else
            {
                await Task.Run(() => _pdfService.StripMetadataToPath(InputPath, outputPath, overwriteExisting));
                // Blanked only after the strip succeeds, and before the result is set, because
                // each assignment clears the outcome and would otherwise wipe the success state
                // set below.
                Title = string.Empty;
                Author = string.Empty;
                Subject = string.Empty;
                Keywords = string.Empty;
            }

            var result = $"{TL("Operation completed successfully.")}\n{TL("Saved to")} {outputPath}";
            // For free-trial users, a note from FreemiumPolicy is appended to the success text.
            if (IsFreeTrial)
            {
                result += $"\n{FreemiumPolicy.BuildResultNote(
                    FreemiumFeature.Metadata,
                    new FreemiumDecision { IsPremium = false, RequiresBranding = true })}";
            }
            CompletedOutputPath = outputPath;
            SetResult(result);
            SetWorkflowState(ToolWorkflowState.Success,
                action == MetadataAction.Save ? TL("Metadata saved") : TL("Metadata stripped"));
        }
        catch (Exception exception)
        {
            var message = action == MetadataAction.Save
                ? $"{TL("We couldn't save the metadata:")} {exception.Message}"
                : $"{TL("We couldn't strip the metadata:")} {exception.Message}";
            _notifications.Error(message);
            // Cleared so that no output link is offered for a write that failed.
            CompletedOutputPath = string.Empty;
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error,
                action == MetadataAction.Save ? TL("Metadata save failed") : TL("Metadata strip failed"),
                message);
        }
        finally
        {
            // Runs on every path through the try, so commands are always re-enabled, including
            // after a failure.
            IsBusy = false;
            NotifyActionStateChanged();
        }
    }

    private void ClearMetadataOutcome()
    {
        ClearMessages();
        CompletedOutputPath = string.Empty;
        WorkflowState = ToolWorkflowState.Idle;
        WorkflowTitle = string.Empty;
        WorkflowMessage = string.Empty;
    }

    /// <summary>
    /// Message defaults to empty, so a success shows only its title here and the details come from
    /// SetResult.
    /// </summary>
    private void SetWorkflowState(ToolWorkflowState state, string title, string message = "")
    {
        WorkflowState = state;
        WorkflowTitle = title;
        WorkflowMessage = message;
    }

    private void NotifyActionStateChanged()
    {
        OnPropertyChanged(nameof(HasSelectedFile));
        OnPropertyChanged(nameof(CanSaveMetadataFile));
        OnPropertyChanged(nameof(CanRetryLastMetadata));
        SaveMetadataCommand.NotifyCanExecuteChanged();
        StripMetadataCommand.NotifyCanExecuteChanged();
        RetryMetadataCommand.NotifyCanExecuteChanged();
        ChooseOutputLocationCommand.NotifyCanExecuteChanged();
    }

    private bool HasValidRetryPath()
    {
        // An empty path means nothing has been written yet for retry to reuse.
        if (string.IsNullOrWhiteSpace(_lastResolvedOutputPath)) return false;

        var retryDirectory = Path.GetDirectoryName(_lastResolvedOutputPath);
        // A root path has no parent directory, so GetDirectoryName returns null and retry is
        // treated as unavailable.
        return !string.IsNullOrWhiteSpace(retryDirectory) && Directory.Exists(retryDirectory);
    }

    private string? GetSuggestedOutputDirectory()
    {
        if (HasValidRetryPath()) return Path.GetDirectoryName(_lastResolvedOutputPath);
        // Directory.Exists is false for an empty string, so before any file is loaded the dialog
        // gets null as its starting folder.
        return Directory.Exists(_suggestedOutputDirectory)
            ? _suggestedOutputDirectory
            : null;
    }

    private string GetProcessingTitle(MetadataAction action) => action switch
    {
        MetadataAction.Save => TL("Saving metadata..."),
        _ => TL("Stripping metadata...")
    };

    private string GetRetryDialogTitle() =>
        _lastAction == MetadataAction.Strip
            ? TL("Save Metadata-Stripped PDF")
            : TL("Save Metadata");

    private string GetSuggestedFileName(MetadataAction action)
    {
        var prefix = action == MetadataAction.Strip
            ? StripMetadataOutputPrefix
            : SaveMetadataOutputPrefix;

        // Only the file name is kept; with a Strip action and input C:\docs\report.pdf, this
        // yields stripped_metadata_report.pdf.
        return prefix + Path.GetFileName(InputPath);
    }

    /// <summary>
    /// The check ignores case, so OUT.PDF is kept as it is, while out becomes out.pdf and out.txt
    /// becomes out.txt.pdf.
    /// </summary>
    private static string EnsurePdfExtension(string path) =>
        path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? path : path + ".pdf";
}
