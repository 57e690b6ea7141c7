/*
 * Drives a page-reordering screen. Loading a PDF reads its page count on a worker thread and fills
 * Pages with one item per source page. User moves then rearrange that collection, and saving sends
 * the original page indexes, in their current order, to PdfService.ReorderPages. Every save path
 * runs the same validation, then a folder check, then overwrite resolution through the dialog
 * service, before it marks the view model busy and writes on a worker thread. The last resolved
 * path is kept so a retry can write again without a picker. Any load or edit resets the shown
 * outcome to Idle.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;
using BeldeRia.Core.Services;

namespace BeldeRia.Core.ViewModels;

public partial class ReorderViewModel : ViewModelBase
{
    /// <summary>
    /// Prepended to the input file name to form the suggested save name, e.g. C:\docs\a.pdf gives
    /// reordered_a.pdf.
    /// </summary>
    private const string DefaultOutputPrefix = "reordered_";

    private readonly PdfService _pdfService;
    private readonly INotificationService _notifications;
    private readonly IFilePickerService _filePickerService;
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Set only after a save passes validation and overwrite resolution, so it holds the last path
    /// handed to the writer even if that write failed; retry and the suggested directory both read
    /// it.
    /// </summary>
    private string _lastSelectedOutputPath = string.Empty;
    /// <summary>
    /// Seeded from the first loaded file's folder and then updated from each save's folder; later
    /// loads do not replace it once it is non-empty.
    /// </summary>
    private string _suggestedOutputDirectory = string.Empty;

    /// <summary>
    /// The order of this collection is the output order. Each item keeps its source index, and
    /// moves only rearrange existing items.
    /// </summary>
    public ObservableCollection<PageItem> Pages { get; } = new();

    public ReorderViewModel(PdfService pdfService, INotificationService notifications, IFilePickerService filePickerService, IDialogService dialogs)
    {
        _pdfService = pdfService;
        _notifications = notifications;
        _filePickerService = filePickerService;
        _dialogs = dialogs;
        // Set again here so the initial summary goes through TL; the field initializer below holds
        // the raw text.
        QueueSummary = TL("No pages loaded.");
    }

    [ObservableProperty]
    private PdfFileInfo? _selectedFile;

    /// <summary>
    /// Busy state gates every command that edits or saves, so each change here must re-query their
    /// CanExecute.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanEditPages))]
    [NotifyCanExecuteChangedFor(nameof(SaveReorderCommand))]
    [NotifyCanExecuteChangedFor(nameof(RetrySaveReorderCommand))]
    [NotifyCanExecuteChangedFor(nameof(MoveSelectedUpCommand))]
    [NotifyCanExecuteChangedFor(nameof(MoveSelectedDownCommand))]
    [NotifyCanExecuteChangedFor(nameof(ChooseOutputLocationCommand))]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isLoaded;

    [ObservableProperty]
    private bool _hasPages;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdleState))]
    [NotifyPropertyChangedFor(nameof(IsProcessingState))]
    [NotifyPropertyChangedFor(nameof(IsSuccessState))]
    [NotifyPropertyChangedFor(nameof(IsErrorState))]
    private ReorderWorkflowState _workflowState = ReorderWorkflowState.Idle;

    [ObservableProperty]
    private string _inputPath = string.Empty;

    [ObservableProperty]
    private string _completedOutputPath = string.Empty;

    [ObservableProperty]
    private string _workflowTitle = string.Empty;

    [ObservableProperty]
    private string _workflowMessage = string.Empty;

    [ObservableProperty]
    private string _queueSummary = "No pages loaded.";

    private PageItem? _selectedPage;
    /// <summary>
    /// Written by hand rather than generated so that each page's own IsSelected flag follows the
    /// selection and the move commands are re-queried.
    /// </summary>
    public PageItem? SelectedPage
    {
        get => _selectedPage;
        set
        {
            // Returning early stops a reassignment of the same item from clearing and then
            // re-setting its flag.
            if (ReferenceEquals(_selectedPage, value))
                return;

            // The old item is cleared before SetProperty so at most one page has IsSelected true;
            // assigning null only clears.
            if (_selectedPage is not null)
                _selectedPage.IsSelected = false;

            if (SetProperty(ref _selectedPage, value) && _selectedPage is not null)
                _selectedPage.IsSelected = true;

            OnPropertyChanged(nameof(SelectedPageLabelDisplay));
            OnPropertyChanged(nameof(SelectedPageDetailsDisplay));
            MoveSelectedUpCommand.NotifyCanExecuteChanged();
            MoveSelectedDownCommand.NotifyCanExecuteChanged();
        }
    }

    public bool CanEditPages => !IsBusy;
    public bool IsIdleState => WorkflowState == ReorderWorkflowState.Idle;
    public bool IsProcessingState => WorkflowState == ReorderWorkflowState.Processing;
    public bool IsSuccessState => WorkflowState == ReorderWorkflowState.Success;
    public bool IsErrorState => WorkflowState == ReorderWorkflowState.Error;
    public int PageCount => Pages.Count;
    /// <summary>
    /// Used as the retry command's CanExecute. It depends on a folder still existing, but it is
    /// only re-queried when IsBusy changes or a save finishes.
    /// </summary>
    public bool CanRetryLastSave => !IsBusy && HasValidRetryPath();
    public string FreePlanSummary => FreemiumPolicy.GetFreePlanSummary(FreemiumFeature.Reorder);
    public string SelectedPageLabelDisplay => SelectedPage?.Label ?? TL("Select a page from the queue.");
    public string SelectedPageDetailsDisplay => SelectedFile?.FileName ?? TL("The selected page details will appear here.");

    /// <summary>
    /// CanExecute for the save and choose-location commands.
    /// </summary>
    private bool IsNotBusy => !IsBusy;

    /// <summary>
    /// Labels and the summary are rebuilt from page data, while the stored workflow title and
    /// message are run back through TT, since the code that produced them is not rerun.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        RelabelPages();
        UpdateQueueSummary();
        OnPropertyChanged(nameof(FreePlanSummary));
        OnPropertyChanged(nameof(SelectedPageLabelDisplay));
        OnPropertyChanged(nameof(SelectedPageDetailsDisplay));
        WorkflowTitle = TT(WorkflowTitle);
        WorkflowMessage = TT(WorkflowMessage);
    }

    /// <summary>
    /// Returns the view to Idle with no output path. It is called after every load and edit so that
    /// an outcome shown for an older order does not outlive that order.
    /// </summary>
    private void ClearReorderOutcome()
    {
        ClearMessages();
        CompletedOutputPath = string.Empty;
        WorkflowState = ReorderWorkflowState.Idle;
        WorkflowTitle = string.Empty;
        WorkflowMessage = string.Empty;
    }

    private void SetWorkflowState(ReorderWorkflowState state, string title, string message)
    {
        WorkflowState = state;
        WorkflowTitle = title;
        WorkflowMessage = message;
    }

    [RelayCommand]
    private async Task PickInputFileAsync()
    {
        // A null or blank result means the picker was dismissed, and nothing changes.
        var path = await _filePickerService.PickPdfFileAsync();
        if (!string.IsNullOrWhiteSpace(path))
            await SelectFile(path);
    }

    [RelayCommand]
    public async Task SelectFile(string path)
    {
        try
        {
            // InputPath is set before reading, so a failed load still leaves the attempted path
            // here while the catch clears the rest.
            InputPath = path;
            // The page count is read off the UI thread; any exception from it lands in the catch
            // below.
            var pageCount = await Task.Run(() => _pdfService.GetPageCount(path));
            SelectedFile = new PdfFileInfo(path, pageCount);
            // Only the first successful load seeds the suggestion.
            if (string.IsNullOrWhiteSpace(_suggestedOutputDirectory))
                _suggestedOutputDirectory = Path.GetDirectoryName(path) ?? string.Empty;

            Pages.Clear();
            // Each item starts with source index i and number i + 1, e.g. a 3-page file gives
            // (0,1), (1,2), (2,3).
            for (var i = 0; i < pageCount; i++)
                Pages.Add(new PageItem(i, i + 1));

            RelabelPages();

            SelectedPage = Pages.FirstOrDefault();
            IsLoaded = true;
            HasPages = Pages.Count > 0;
            UpdateQueueSummary();
            OnPropertyChanged(nameof(PageCount));
            OnPropertyChanged(nameof(SelectedPageDetailsDisplay));
            // Called last so a fresh load starts Idle even after an earlier error.
            ClearReorderOutcome();
        }
        catch (Exception ex)
        {
            // Any failure empties the page state and reports the error as a notification, as
            // validation text and as the Error workflow state.
            Pages.Clear();
            SelectedPage = null;
            SelectedFile = null;
            HasPages = false;
            IsLoaded = false;
            QueueSummary = TL("No pages loaded.");
            OnPropertyChanged(nameof(PageCount));
            var message = TL("We couldn't load that PDF for reordering:") + " " + ex.Message;
            _notifications.Error(message, "Error");
            SetValidation(message);
            SetWorkflowState(ReorderWorkflowState.Error, TL("Open file failed"), message);
        }
    }

    /// <summary>
    /// Out-of-range or equal indexes are ignored silently. After a move every position is
    /// renumbered, e.g. moving index 2 to 0 in a 3-page list shifts the other two down one slot.
    /// </summary>
    public void MovePage(int fromIndex, int toIndex)
    {
        if (fromIndex < 0 || fromIndex >= Pages.Count || toIndex < 0 || toIndex >= Pages.Count || fromIndex == toIndex)
            return;

        Pages.Move(fromIndex, toIndex);
        UpdateDisplayNumbers();

        // Selection is set here only when none exists; MoveSelectedUp and MoveSelectedDown
        // reselect the moved item themselves.
        if (SelectedPage is null)
            SelectedPage = Pages.ElementAtOrDefault(toIndex);

        HasPages = Pages.Count > 0;
        UpdateQueueSummary();
        ClearReorderOutcome();
    }

    [RelayCommand(CanExecute = nameof(IsNotBusy))]
    public async Task SaveReorder()
    {
        // Checked before the picker opens so an invalid state never shows a save dialog;
        // SaveToOutputPathAsync checks again after it.
        if (!await ValidateBeforeSaveAsync())
            return;

        var selectedPath = await _filePickerService.PickSavePdfFileAsync(
            GetSuggestedFileName(),
            GetSuggestedOutputDirectory(),
            "Save PDF");
        if (string.IsNullOrWhiteSpace(selectedPath))
            return;

        // EnsurePdfExtension appends .pdf when the chosen name lacks it in any letter case.
        await SaveToOutputPathAsync(EnsurePdfExtension(selectedPath));
    }

    [RelayCommand]
    public void ResetOrder()
    {
        // Rebuilds source order from SelectedFile's page count rather than sorting the existing
        // items.
        if (SelectedFile is null)
            return;

        Pages.Clear();
        for (var i = 0; i < SelectedFile.PageCount; i++)
            Pages.Add(new PageItem(i, i + 1));

        RelabelPages();
        SelectedPage = Pages.FirstOrDefault();
        HasPages = Pages.Count > 0;
        UpdateQueueSummary();
        OnPropertyChanged(nameof(PageCount));
        ClearReorderOutcome();
    }

    [RelayCommand]
    public void ResetReorderState()
    {
        ClearReorderOutcome();
    }

    [RelayCommand(CanExecute = nameof(CanRetryLastSave))]
    public async Task RetrySaveReorder()
    {
        // Checked again because the folder can disappear between the CanExecute query and this
        // call.
        if (!HasValidRetryPath())
        {
            var message = TL("Please choose a valid output location first.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(ReorderWorkflowState.Error, TL("Save failed"), message);
            return;
        }

        // Passes the last resolved path without a picker; SaveToOutputPathAsync still validates
        // and resolves it again.
        await SaveToOutputPathAsync(_lastSelectedOutputPath);
    }

    [RelayCommand(CanExecute = nameof(IsNotBusy))]
    public async Task ChooseOutputLocation()
    {
        // Follows the same steps as SaveReorder.
        if (!await ValidateBeforeSaveAsync())
            return;

        var selectedPath = await _filePickerService.PickSavePdfFileAsync(
            GetSuggestedFileName(),
            GetSuggestedOutputDirectory(),
            "Save PDF");
        if (string.IsNullOrWhiteSpace(selectedPath))
            return;

        await SaveToOutputPathAsync(EnsurePdfExtension(selectedPath));
    }

    [RelayCommand(CanExecute = nameof(CanMoveSelectedUp))]
    public void MoveSelectedUp()
    {
        if (SelectedPage is null)
            return;

        // The index is taken before the move. Afterwards the item sits at index - 1, and selecting
        // it again re-queries the move commands.
        var index = Pages.IndexOf(SelectedPage);
        if (index > 0)
        {
            MovePage(index, index - 1);
            SelectedPage = Pages[index - 1];
        }
    }

    [RelayCommand(CanExecute = nameof(CanMoveSelectedDown))]
    public void MoveSelectedDown()
    {
        if (SelectedPage is null)
            return;

        var index = Pages.IndexOf(SelectedPage);
        // index >= 0 guards an item no longer in Pages, which IndexOf reports as -1.
        if (index >= 0 && index < Pages.Count - 1)
        {
            MovePage(index, index + 1);
            SelectedPage = Pages[index + 1];
        }
    }

    /// <summary>
    /// For an item missing from Pages, IndexOf gives -1, so up is disabled but down stays enabled;
    /// MoveSelectedDown's own index check stops that case.
    /// </summary>
    private bool CanMoveSelectedUp() => !IsBusy && SelectedPage is not null && Pages.IndexOf(SelectedPage) > 0;
    private bool CanMoveSelectedDown() => !IsBusy && SelectedPage is not null && Pages.IndexOf(SelectedPage) < Pages.Count - 1;

    /// <summary>
    /// Only positions whose number changes get NotifyIsReordered; slots left untouched are skipped.
    /// </summary>
    private void UpdateDisplayNumbers()
    {
        for (var i = 0; i < Pages.Count; i++)
        {
            var displayNumber = i + 1;
            if (Pages[i].DisplayNumber != displayNumber)
            {
                Pages[i].DisplayNumber = displayNumber;
                Pages[i].NotifyIsReordered();
            }
        }

        // A move changes whether the selection sits at either end, so both commands are
        // re-queried.
        MoveSelectedUpCommand.NotifyCanExecuteChanged();
        MoveSelectedDownCommand.NotifyCanExecuteChanged();
    }

    private void UpdateQueueSummary()
    {
        if (Pages.Count == 0)
        {
            QueueSummary = TL("No pages loaded.");
            return;
        }

        // Counts pages whose IsReordered is true; when none are, the summary says the order
        // matches the source.
        var changedCount = Pages.Count(page => page.IsReordered);
        QueueSummary = changedCount == 0
            ? string.Format(TL("{0} page(s) loaded. Current order matches the source PDF."), Pages.Count)
            : string.Format(TL("{0} page(s) loaded. {1} page slot(s) changed."), Pages.Count, changedCount);
    }

    /// <summary>
    /// Checks run in a fixed order: input validation, folder existence, then overwrite resolution.
    /// All of them come before IsBusy is set, so a failure in any of them leaves the retry path
    /// untouched.
    /// </summary>
    private async Task SaveToOutputPathAsync(string outputPath)
    {
        if (!await ValidateBeforeSaveAsync())
            return;

        var outputDirectory = Path.GetDirectoryName(outputPath);
        // Existence is checked here because the path may come from an earlier save whose folder
        // has since been removed.
        if (string.IsNullOrWhiteSpace(outputDirectory) || !Directory.Exists(outputDirectory))
        {
            var message = TL("The selected save location is no longer available.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(ReorderWorkflowState.Error, TL("Save failed"), message);
            return;
        }

        // Resolution can return a path other than the one requested, and that path replaces
        // outputPath from here on.
        var outputResolution = await OutputPathResolver.ResolveAsync(_dialogs, outputPath);
        if (outputResolution.IsCancelled)
        {
            // A cancel is shown as the Error state with its own title and clears any completed
            // path.
            var message = TL("Reorder cancelled. Output file was left unchanged.");
            SetValidation(message);
            CompletedOutputPath = string.Empty;
            SetWorkflowState(ReorderWorkflowState.Error, TL("Save cancelled"), message);
            return;
        }

        outputPath = outputResolution.Path;

        // Original indexes are captured on the UI thread before the worker starts, e.g. pages
        // shown in the order 3, 1, 2 give [2, 0, 1].
        var pageOrder = Pages.Select(p => p.OriginalIndex).ToArray();
        // Recorded before writing, so a failed write can still be retried to the same path.
        _lastSelectedOutputPath = outputPath;
        _suggestedOutputDirectory = Path.GetDirectoryName(outputPath) ?? outputDirectory;

        IsBusy = true;
        // The reset to Idle is overridden at once by Processing. This order matters because the
        // reset also blanks the title and message.
        ClearReorderOutcome();
        SetWorkflowState(ReorderWorkflowState.Processing, TL("Saving new page order..."), TL("Writing the reordered PDF to the selected location."));
        // Yielding lets the Processing state reach the view before the worker task is queued.
        await Task.Yield();
        try
        {
            await Task.Run(() => _pdfService.ReorderPages(InputPath, outputPath, pageOrder));
            var successMessage = $"{TL("Operation completed successfully.")}\n{TL("Saved to")} {outputPath}";
            // The free-plan note comes from the same input check as validation and is appended
            // only when it has text.
            var freeSummary = FreemiumPolicy.BuildResultNote(
                FreemiumFeature.Reorder,
                FreemiumPolicy.EvaluatePdfInput(FreemiumFeature.Reorder, InputPath, SelectedFile?.PageCount));
            if (!string.IsNullOrWhiteSpace(freeSummary))
                successMessage += "\n" + freeSummary;
            CompletedOutputPath = outputPath;
            SetResult(successMessage);
            SetWorkflowState(ReorderWorkflowState.Success, TL("Reorder complete"), string.Empty);
        }
        catch (Exception ex)
        {
            var message = TL("We couldn't reorder the pages:") + " " + ex.Message;
            _notifications.Error(message, "Error");
            CompletedOutputPath = string.Empty;
            SetValidation(message);
            SetWorkflowState(ReorderWorkflowState.Error, TL("Save failed"), message);
        }
        finally
        {
            // Busy is released on both success and failure, and retry is re-queried because
            // _lastSelectedOutputPath may have changed.
            IsBusy = false;
            RetrySaveReorderCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// A retry path is usable only while its folder still exists.
    /// </summary>
    private bool HasValidRetryPath()
    {
        if (string.IsNullOrWhiteSpace(_lastSelectedOutputPath))
            return false;

        var directory = Path.GetDirectoryName(_lastSelectedOutputPath);
        return !string.IsNullOrWhiteSpace(directory) && Directory.Exists(directory);
    }

    private string? GetSuggestedOutputDirectory()
    {
        if (HasValidRetryPath())
            return Path.GetDirectoryName(_lastSelectedOutputPath);

        // Returns null when no existing folder is known, so the picker is given no starting
        // folder.
        return Directory.Exists(_suggestedOutputDirectory) ? _suggestedOutputDirectory : null;
    }

    private string GetSuggestedFileName()
    {
        return DefaultOutputPrefix + Path.GetFileName(InputPath);
    }

    private static string EnsurePdfExtension(string path)
    {
        // The check ignores case, so report.PDF stays as it is and report becomes report.pdf.
        return path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? path : path + ".pdf";
    }

    /// <summary>
    /// Synchronous checks wrapped in a Task. The first failing check wins, in this order: missing
    /// input file, empty page list, then the free-plan limit. Each failure reports as a
    /// notification, as validation text and as the Error state.
    /// </summary>
    private Task<bool> ValidateBeforeSaveAsync()
    {
        if (string.IsNullOrEmpty(InputPath) || !File.Exists(InputPath))
        {
            var message = TL("Please select a PDF file first.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(ReorderWorkflowState.Error, TL("Save failed"), message);
            return Task.FromResult(false);
        }

        if (Pages.Count == 0)
        {
            var message = TL("No pages to reorder.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(ReorderWorkflowState.Error, TL("Save failed"), message);
            return Task.FromResult(false);
        }

        // Passes the page count read at load, not the current length of the list.
        var inputCheck = FreemiumPolicy.EvaluatePdfInput(FreemiumFeature.Reorder, InputPath, SelectedFile?.PageCount);
        if (!inputCheck.IsAllowed)
        {
            _notifications.Info(inputCheck.UserMessage, "Information");
            SetValidation(inputCheck.UserMessage);
            SetWorkflowState(ReorderWorkflowState.Error, TL("Trial limit reached"), inputCheck.UserMessage);
            return Task.FromResult(false);
        }

        return Task.FromResult(true);
    }

    private void RelabelPages()
    {
        foreach (var page in Pages)
        {
            // Labels use the original number, so a page keeps its label wherever it moves.
            page.Label = string.Format(TL("Page {0}"), page.OriginalNumber);
            page.NotifyLocalizedProperties();
        }
    }
}
