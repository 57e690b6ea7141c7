/*
 * Holds the state behind a page-rotation screen: loading a PDF builds one queue item per page,
 * rotate and reset commands change each item's angle, and a save step sends the angles, in page
 * order, to PdfService to write a copy. Every queue change ends by calling NotifyQueueStateChanged
 * so that computed counts, summaries and command availability refresh, and then by clearing any
 * earlier outcome. Saving always goes through RotateToOutputPathAsync, which switches IsBusy and
 * the workflow state between Processing, Success and Error. That method also remembers the
 * destination, so a retry can reuse it and later save dialogs can suggest its folder.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;
using BeldeRia.Core.Services;

namespace BeldeRia.Core.ViewModels;
public partial class RotateViewModel : ViewModelBase
{
    private const string DefaultOutputPrefix = "rotated_";
    private readonly PdfService _pdfService;
    private readonly INotificationService _notifications;
    private readonly IFilePickerService _filePickerService;
    private readonly IDialogService _dialogs;
    private RotatePageItem? _selectedPage;
    /// <summary>
    /// The destination of the most recent save attempt, recorded before the work starts, so it is
    /// kept even when that attempt fails; RetryRotate reuses it while its folder still exists.
    /// </summary>
    private string _lastResolvedOutputPath = string.Empty;
    /// <summary>
    /// Folder offered in the save dialog when no usable last destination exists; it is seeded only
    /// once, from the folder of the first PDF loaded.
    /// </summary>
    private string _suggestedOutputDirectory = string.Empty;

    [ObservableProperty]
    private string _inputPath = string.Empty;

    [ObservableProperty]
    private PdfFileInfo? _selectedFile;

    /// <summary>
    /// Besides flagging work in progress, a change here re-evaluates three commands' CanExecute and
    /// raises CanEditInputs, so inputs lock while a save runs.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ExecuteRotateCommand))]
    [NotifyCanExecuteChangedFor(nameof(RetryRotateCommand))]
    [NotifyCanExecuteChangedFor(nameof(ChooseOutputLocationCommand))]
    [NotifyPropertyChangedFor(nameof(CanEditInputs))]
    private bool _isBusy;

    [ObservableProperty]
    private string _completedOutputPath = string.Empty;

    /// <summary>
    /// Each change also raises the four Is…State flags, so exactly one of them reads true for the
    /// view at any time.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdleState))]
    [NotifyPropertyChangedFor(nameof(IsProcessingState))]
    [NotifyPropertyChangedFor(nameof(IsSuccessState))]
    [NotifyPropertyChangedFor(nameof(IsErrorState))]
    private RotateWorkflowState _workflowState = RotateWorkflowState.Idle;

    [ObservableProperty]
    private string _workflowTitle = string.Empty;

    [ObservableProperty]
    private string _workflowMessage = string.Empty;

    public ObservableCollection<RotatePageItem> Pages { get; } = [];

    public RotateViewModel(PdfService pdfService, INotificationService notifications, IFilePickerService filePickerService, IDialogService dialogs)
    {
        _pdfService = pdfService;
        _notifications = notifications;
        _filePickerService = filePickerService;
        _dialogs = dialogs;
    }

    /// <summary>
    /// Keeps IsSelected true on at most one page: the old page is cleared before the new one is
    /// set, and the two display strings are refreshed on every real change, including a change to
    /// null.
    /// </summary>
    public RotatePageItem? SelectedPage
    {
        get => _selectedPage;
        set
        {
            if (_selectedPage == value)
            {
                return;
            }

            if (_selectedPage is not null)
            {
                _selectedPage.IsSelected = false;
            }

            if (SetProperty(ref _selectedPage, value) && _selectedPage is not null)
            {
                _selectedPage.IsSelected = true;
            }

            OnPropertyChanged(nameof(SelectedPageLabelDisplay));
            OnPropertyChanged(nameof(SelectedPageDetailsDisplay));
        }
    }

    public int PageCount => Pages.Count;
    public int RotatedPageCount => Pages.Count(page => page.RotationAngle != 0);
    public bool HasPages => Pages.Count > 0;
    public bool CanEditInputs => !IsBusy;
    public bool IsIdleState => WorkflowState == RotateWorkflowState.Idle;
    public bool IsProcessingState => WorkflowState == RotateWorkflowState.Processing;
    public bool IsSuccessState => WorkflowState == RotateWorkflowState.Success;
    public bool IsErrorState => WorkflowState == RotateWorkflowState.Error;
    public bool CanRotatePages => !IsBusy && PageCount > 0 && RotatedPageCount > 0;
    /// <summary>
    /// Re-checks the file system on each read, because HasValidRetryPath tests whether the
    /// remembered folder still exists.
    /// </summary>
    public bool CanRetryLastRotate => !IsBusy && RotatedPageCount > 0 && HasValidRetryPath();
    public string FreePlanSummary => FreemiumPolicy.GetFreePlanSummary(FreemiumFeature.Rotate);
    public string SelectedPageLabelDisplay => SelectedPage?.Label ?? TL("Select a page from the queue.");
    public string SelectedPageDetailsDisplay => SelectedFile?.FileName ?? TL("The selected page details will appear here.");

    public string QueueSummary
    {
        get
        {
            if (PageCount == 0)
            {
                return TL("No pages loaded.");
            }

            // For example, with 5 pages of which 2 have a non-zero angle, this gives "2 page(s)
            // queued for rotation. 3 page(s) remain at 0°."
            return RotatedPageCount == 0
                ? string.Format(TL("{0} page(s) loaded. Click rotate on any page to queue it for rotation."), PageCount)
                : string.Format(TL("{0} page(s) queued for rotation. {1} page(s) remain at 0°."), RotatedPageCount, PageCount - RotatedPageCount);
        }
    }

    private bool IsNotBusy => !IsBusy;

    protected override void OnLanguageChanged()
    {
        RelabelPages();
        NotifyQueueStateChanged();
        OnPropertyChanged(nameof(FreePlanSummary));
        OnPropertyChanged(nameof(SelectedPageLabelDisplay));
        OnPropertyChanged(nameof(SelectedPageDetailsDisplay));
        // The stored title and message are re-translated in place, because they hold
        // already-localized text rather than keys.
        WorkflowTitle = TT(WorkflowTitle);
        WorkflowMessage = TT(WorkflowMessage);
    }

    private void ClearRotateOutcome()
    {
        ClearMessages();
        CompletedOutputPath = string.Empty;
        WorkflowState = RotateWorkflowState.Idle;
        WorkflowTitle = string.Empty;
        WorkflowMessage = string.Empty;
    }

    private void SetWorkflowState(RotateWorkflowState state, string title, string message)
    {
        WorkflowState = state;
        WorkflowTitle = title;
        WorkflowMessage = message;
    }

    [RelayCommand]
    private async Task PickInputFileAsync()
    {
        var path = await _filePickerService.PickPdfFileAsync();
        if (!string.IsNullOrWhiteSpace(path))
        {
            // An empty or cancelled pick leaves the current file and queue untouched.
            await SelectFile(path);
        }
    }

    [RelayCommand]
    public async Task SelectFile(string path)
    {
        try
        {
            // InputPath is assigned before the page count is read, so it still holds the new path
            // if loading fails below.
            InputPath = path;
            // Reading the page count runs off the UI thread; any exception it throws goes to the
            // catch below.
            var pageCount = await Task.Run(() => _pdfService.GetPageCount(path));
            SelectedFile = new PdfFileInfo(path, pageCount);
            if (string.IsNullOrWhiteSpace(_suggestedOutputDirectory))
            {
                _suggestedOutputDirectory = Path.GetDirectoryName(path) ?? string.Empty;
            }
            // Rebuilds the queue from scratch with zero-based indices, so rotations made on a
            // previously loaded file are always discarded.
            Pages.Clear();
            for (var i = 0; i < pageCount; i++)
                Pages.Add(new RotatePageItem(i));
            RelabelPages();
            SelectedPage = Pages.FirstOrDefault();
            NotifyQueueStateChanged();
            ClearRotateOutcome();
        }
        catch (Exception ex)
        {
            // On failure the queue, selection and file info are all emptied, so no stale pages can
            // be saved against the new path.
            ClearRotateOutcome();
            Pages.Clear();
            SelectedPage = null;
            SelectedFile = null;
            NotifyQueueStateChanged();
            var message = TL("We couldn't load that PDF for rotating:") + " " + ex.Message;
            _notifications.Error(message, "Error");
            SetValidation(message);
            SetWorkflowState(RotateWorkflowState.Error, TL("Open file failed"), message);
        }
    }

    [RelayCommand]
    public void RotatePage(RotatePageItem page)
    {
        // Ignores null and items that are not in the current queue, which can happen if a command
        // parameter outlives a reload.
        if (page is null || !Pages.Contains(page))
        {
            return;
        }

        // Advances the angle of this one page only; selecting it keeps the details panel on the
        // page just changed.
        page.RotateClockwise();
        SelectedPage = page;
        NotifyQueueStateChanged();
        ClearRotateOutcome();
    }

    [RelayCommand]
    public void ResetRotationState()
    {
        if (Pages.Count == 0)
        {
            ClearRotateOutcome();
            return;
        }

        foreach (var page in Pages)
        {
            page.RotationAngle = 0;
        }

        // Keeps the current selection when there is one, and otherwise falls back to the first
        // page.
        SelectedPage ??= Pages.FirstOrDefault();
        NotifyQueueStateChanged();
        ClearRotateOutcome();
    }

    [RelayCommand(CanExecute = nameof(IsNotBusy))]
    public async Task ExecuteRotate()
    {
        // Both checks run before any dialog opens, so the user is told about a missing file or an
        // empty queue without being asked for a destination.
        if (string.IsNullOrEmpty(InputPath) || !File.Exists(InputPath))
        {
            var message = TL("Please select a PDF file to rotate.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(RotateWorkflowState.Error, TL("Rotate failed"), TL(message));
            return;
        }

        if (RotatedPageCount == 0)
        {
            var message = TL("Rotate at least one page before saving.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(RotateWorkflowState.Error, TL("Rotate failed"), TL(message));
            return;
        }

        // A cancelled dialog returns null and ends here silently, leaving the previous outcome as
        // it was.
        var outputPath = await PickRotateOutputPathAsync();
        if (string.IsNullOrWhiteSpace(outputPath))
        {
            return;
        }

        await RotateToOutputPathAsync(outputPath);
    }

    [RelayCommand(CanExecute = nameof(CanRetryLastRotate))]
    public async Task RetryRotate()
    {
        // When the remembered folder has disappeared, retry falls back to asking for a new
        // destination instead of failing.
        if (!HasValidRetryPath())
        {
            var outputPath = await PickRotateOutputPathAsync();
            if (string.IsNullOrWhiteSpace(outputPath))
            {
                return;
            }

            await RotateToOutputPathAsync(outputPath);
            return;
        }

        await RotateToOutputPathAsync(_lastResolvedOutputPath);
    }

    /// <summary>
    /// Available only when at least one page has a non-zero angle and no save is running.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRotatePages))]
    public async Task ChooseOutputLocation()
    {
        var outputPath = await PickRotateOutputPathAsync();
        if (string.IsNullOrWhiteSpace(outputPath))
        {
            return;
        }

        await RotateToOutputPathAsync(outputPath);
    }

    private async Task<string?> PickRotateOutputPathAsync()
    {
        if (string.IsNullOrEmpty(InputPath) || !File.Exists(InputPath))
        {
            var message = TL("Please select a PDF file to rotate.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(RotateWorkflowState.Error, TL("Rotate failed"), TL(message));
            return null;
        }

        // Suggests a name built from the prefix and the input's file name, for example "scan.pdf"
        // becomes "rotated_scan.pdf".
        var initialFileName = DefaultOutputPrefix + Path.GetFileName(InputPath);
        string? outputPath = await _filePickerService.PickSavePdfFileAsync(initialFileName, GetSuggestedOutputDirectory(), "Save PDF");

        return string.IsNullOrWhiteSpace(outputPath)
            ? null
            : EnsurePdfExtension(outputPath);
    }

    private async Task RotateToOutputPathAsync(string outputPath)
    {
        var destinationDir = Path.GetDirectoryName(outputPath);
        // Re-checks the folder because a retry path may point to a folder removed since it was
        // chosen.
        if (string.IsNullOrWhiteSpace(destinationDir) || !Directory.Exists(destinationDir))
        {
            var message = TL("The selected save location is no longer available.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(RotateWorkflowState.Error, TL("Rotate failed"), message);
            return;
        }

        try
        {
            // Whether the target already exists is read before any work starts and passed to the
            // service as the overwrite flag.
            var overwriteExisting = File.Exists(outputPath);
            _lastResolvedOutputPath = outputPath;
            _suggestedOutputDirectory = Path.GetDirectoryName(outputPath) ?? destinationDir;
            IsBusy = true;
            ClearRotateOutcome();
            SetWorkflowState(RotateWorkflowState.Processing, TL("Rotating PDF..."), TL("Applying the queued page rotations to the output copy."));
            // Yields once so the Processing state and busy flag can reach the view before the
            // rotation work begins.
            await Task.Yield();

            // Snapshots the angles on the calling thread; index i of the array belongs to the page
            // at position i of the queue, which matches page order after SelectFile.
            var rotations = Pages.Select(page => page.RotationAngle).ToArray();
            await Task.Run(() => _pdfService.RotatePdfByPage(InputPath, outputPath, rotations, overwriteExisting));
            var message = $"{TL("Operation completed successfully.")}\n{TL("Saved to")} {outputPath}";
            // Free-trial users get an extra result line built from a non-premium decision that
            // requires branding.
            if (IsFreeTrial)
            {
                message += $"\n{FreemiumPolicy.BuildResultNote(FreemiumFeature.Rotate, new FreemiumDecision { IsPremium = false, RequiresBranding = true })}";
            }
            CompletedOutputPath = outputPath;
            SetResult(message);
            // On success the workflow message is left empty; the detailed text, including the
            // saved path, goes through SetResult instead.
            SetWorkflowState(RotateWorkflowState.Success, TL("Rotation complete"), string.Empty);
        }
        catch (Exception ex)
        {
            var message = TL("We couldn't rotate the PDF:") + " " + ex.Message;
            _notifications.Error(message, "Error");
            CompletedOutputPath = string.Empty;
            SetValidation(message);
            SetWorkflowState(RotateWorkflowState.Error, TL("Rotate failed"), message);
        }
        finally
        {
            IsBusy = false;
            NotifyQueueStateChanged();
            // Retry availability also depends on _lastResolvedOutputPath, which raises no
            // notification of its own, so the command is refreshed explicitly here.
            RetryRotateCommand.NotifyCanExecuteChanged();
        }
    }

    private void NotifyQueueStateChanged()
    {
        OnPropertyChanged(nameof(PageCount));
        OnPropertyChanged(nameof(RotatedPageCount));
        OnPropertyChanged(nameof(HasPages));
        OnPropertyChanged(nameof(QueueSummary));
        OnPropertyChanged(nameof(CanRotatePages));
        OnPropertyChanged(nameof(CanRetryLastRotate));
        // Commands whose CanExecute reads the queue are re-evaluated here, because adding or
        // rotating pages changes no observable property.
        ExecuteRotateCommand.NotifyCanExecuteChanged();
        ChooseOutputLocationCommand.NotifyCanExecuteChanged();
        RetryRotateCommand.NotifyCanExecuteChanged();
    }

    private bool HasValidRetryPath()
    {
        if (string.IsNullOrWhiteSpace(_lastResolvedOutputPath))
        {
            return false;
        }

        var directory = Path.GetDirectoryName(_lastResolvedOutputPath);
        // For example, "D:\out\a.pdf" is valid only while "D:\out" exists; a bare file name has no
        // folder and fails.
        return !string.IsNullOrWhiteSpace(directory) && Directory.Exists(directory);
    }

    private string? GetSuggestedOutputDirectory()
    {
        if (HasValidRetryPath())
        {
            return Path.GetDirectoryName(_lastResolvedOutputPath);
        }

        // An empty or vanished folder gives null, leaving the dialog to choose its own starting
        // folder.
        return !Directory.Exists(_suggestedOutputDirectory)
            ? null
            : _suggestedOutputDirectory;
    }

    private static string EnsurePdfExtension(string path)
    {
        // The check ignores case: "report" becomes "report.pdf", while "report.PDF" is kept as it
        // is.
        return path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)
            ? path
            : path + ".pdf";
    }

    private void RelabelPages()
    {
        foreach (var page in Pages)
        {
            // Labels are built from OriginalNumber with the current language's format, and this
            // runs again whenever the language changes.
            page.Label = string.Format(TL("Page {0}"), page.OriginalNumber);
            page.NotifyLocalizedProperties();
        }
    }
}
