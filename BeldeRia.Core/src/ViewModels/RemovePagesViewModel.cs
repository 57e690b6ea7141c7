/*
 * Drives the remove-pages screen: it reads a PDF's page count, builds one PageItem per page, and
 * lets the user move items out of the visible queue and back again. Every item lives in _allPages;
 * at any time each is in either Pages (kept) or _removedPages (marked), and RestoreAllPages
 * rebuilds Pages from _allPages. Saving asks for an output path, turns the removed items' original
 * numbers into a range pattern, and runs PdfService.RemovePages on a worker thread while
 * WorkflowState moves through Processing to Success or Error. The last output path is remembered
 * both for RetryRemove and for suggesting the next save folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;
using BeldeRia.Core.Services;

namespace BeldeRia.Core.ViewModels;

public partial class RemovePagesViewModel : ViewModelBase
{
    /// <summary>
    /// Prepended to the input file name to form the suggested save name, so "report.pdf" is offered
    /// as "REMOVED_report.pdf".
    /// </summary>
    private const string DefaultOutputPrefix = "REMOVED_";
    private readonly PdfService _pdfService;
    private readonly INotificationService _notifications;
    private readonly IFilePickerService _filePickerService;
    /// <summary>
    /// Holds every item created for the current file, in original order; Pages and _removedPages
    /// share these same instances, so restore and relabel work from this list.
    /// </summary>
    private readonly List<PageItem> _allPages = new();
    private readonly List<PageItem> _removedPages = new();
    /// <summary>
    /// Set when a save attempt starts, before the write runs, so a failed write still leaves a path
    /// that RetryRemove can reuse.
    /// </summary>
    private string _lastResolvedOutputPath = string.Empty;
    /// <summary>
    /// Filled from the first loaded file's folder only while it is empty, then replaced by the
    /// folder of each save attempt.
    /// </summary>
    private string _suggestedOutputDirectory = string.Empty;
    public ObservableCollection<PageItem> Pages { get; } = new();

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasDocument))] private PdfFileInfo _selectedFile;
    [ObservableProperty] private string _inputPath = string.Empty;
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(ExecuteRemoveCommand))] [NotifyCanExecuteChangedFor(nameof(RetryRemoveCommand))] [NotifyCanExecuteChangedFor(nameof(ChooseOutputLocationCommand))] [NotifyPropertyChangedFor(nameof(CanEditInputs))] private bool _isBusy;
    [ObservableProperty] private string _completedOutputPath = string.Empty;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdleState))]
    [NotifyPropertyChangedFor(nameof(IsProcessingState))]
    [NotifyPropertyChangedFor(nameof(IsSuccessState))]
    [NotifyPropertyChangedFor(nameof(IsErrorState))]
    private RemovePagesWorkflowState _workflowState;
    [ObservableProperty] private string _workflowTitle = string.Empty;
    [ObservableProperty] private string _workflowMessage = string.Empty;

    /// <summary>
    /// Kept as a hand-written backing field so the setter can keep the IsSelected flags on the
    /// items in step with the selection.
    /// </summary>
    private PageItem _selectedPage;

    public RemovePagesViewModel(PdfService pdfService, INotificationService notifications, IFilePickerService filePickerService)
    {
        _pdfService = pdfService;
        _notifications = notifications;
        _filePickerService = filePickerService;

        // Any add, remove or clear on Pages re-raises the counts and re-queries the commands;
        // ResetPageQueue therefore triggers this once per page it adds.
        Pages.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(PageCount));
            OnPropertyChanged(nameof(RemainingPageCount));
            OnPropertyChanged(nameof(RemovedPageCount));
            OnPropertyChanged(nameof(HasPages));
            OnPropertyChanged(nameof(QueueSummary));
            OnPropertyChanged(nameof(CanRemovePages));
            RemovePageCommand.NotifyCanExecuteChanged();
            RestoreAllPagesCommand.NotifyCanExecuteChanged();
            ExecuteRemoveCommand.NotifyCanExecuteChanged();
            RetryRemoveCommand.NotifyCanExecuteChanged();
            ChooseOutputLocationCommand.NotifyCanExecuteChanged();
        };
    }

    public PageItem SelectedPage
    {
        get => _selectedPage;
        set
        {
            if (_selectedPage == value)
            {
                return;
            }

            // The old item's flag is cleared first so at most one item is marked selected.
            if (_selectedPage != null)
            {
                _selectedPage.IsSelected = false;
            }

            if (SetProperty(ref _selectedPage, value) && _selectedPage != null)
            {
                _selectedPage.IsSelected = true;
            }

            // Both display strings are computed from SelectedPage or SelectedFile, so they are
            // raised here by hand.
            OnPropertyChanged(nameof(SelectedPageLabelDisplay));
            OnPropertyChanged(nameof(SelectedPageDetailsDisplay));
        }
    }

    public int PageCount => _allPages.Count;
    public int RemainingPageCount => Pages.Count;
    public int RemovedPageCount => _removedPages.Count;
    public bool HasPages => Pages.Count > 0;
    public bool HasDocument => SelectedFile is not null;
    public bool CanEditInputs => !IsBusy;
    public bool IsIdleState => WorkflowState == RemovePagesWorkflowState.Idle;
    public bool IsProcessingState => WorkflowState == RemovePagesWorkflowState.Processing;
    public bool IsSuccessState => WorkflowState == RemovePagesWorkflowState.Success;
    public bool IsErrorState => WorkflowState == RemovePagesWorkflowState.Error;
    /// <summary>
    /// Needs at least one page marked and one kept: with 5 pages and 2 marked this is true, with
    /// all 5 marked it is false.
    /// </summary>
    public bool CanRemovePages => !IsBusy && RemovedPageCount > 0 && RemainingPageCount > 0;
    /// <summary>
    /// Checks only that the remembered folder still exists, not the file itself.
    /// </summary>
    public bool CanRetryLastRemove => !IsBusy && HasValidRetryPath();
    public string FreePlanSummary => FreemiumPolicy.GetFreePlanSummary(FreemiumFeature.RemovePages);
    public string SelectedPageLabelDisplay => SelectedPage?.Label ?? TL("Select a page from the queue.");
    public string SelectedPageDetailsDisplay => SelectedFile?.FileName ?? TL("The selected page details will appear here.");
    /// <summary>
    /// Three cases: nothing loaded, some pages marked (kept and marked counts), or nothing marked
    /// yet (loaded count with a hint).
    /// </summary>
    public string QueueSummary
    {
        get
        {
            if (PageCount == 0)
            {
                return TL("No pages loaded.");
            }

            if (RemovedPageCount > 0)
            {
                return string.Format(TL("{0} page(s) kept. {1} page(s) marked for removal."), RemainingPageCount, RemovedPageCount);
            }

            return string.Format(TL("{0} page(s) loaded. Click delete on any page to mark it for removal."), RemainingPageCount);
        }
    }

    /// <summary>
    /// Labels are rebuilt and the computed texts raised again; the stored workflow title and
    /// message are passed through TT once more so a visible status follows the language switch.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        RelabelPages();
        OnPropertyChanged(nameof(QueueSummary));
        OnPropertyChanged(nameof(FreePlanSummary));
        OnPropertyChanged(nameof(SelectedPageLabelDisplay));
        OnPropertyChanged(nameof(SelectedPageDetailsDisplay));
        WorkflowTitle = TT(WorkflowTitle);
        WorkflowMessage = TT(WorkflowMessage);
    }

    [RelayCommand]
    private async Task PickInputFileAsync()
    {
        var path = await _filePickerService.PickPdfFileAsync();
        // A blank path from the picker is treated as a cancel and leaves the screen unchanged.
        if (!string.IsNullOrWhiteSpace(path))
        {
            await SelectFile(path);
        }
    }

    [RelayCommand]
    public async Task SelectFile(string path)
    {
        InputPath = path;
        try
        {
            // The page count is read on the thread pool so the UI thread is not held while the PDF
            // is opened.
            var pageCount = await Task.Run(() => _pdfService.GetPageCount(path));

            SelectedFile = new PdfFileInfo(path, pageCount);
            // Only the first loaded file sets this; a later file from another folder does not
            // change the suggestion.
            if (string.IsNullOrWhiteSpace(_suggestedOutputDirectory))
            {
                _suggestedOutputDirectory = System.IO.Path.GetDirectoryName(path) ?? string.Empty;
            }
            // Loading a new file replaces the whole queue and drops any earlier success or error
            // outcome.
            ResetPageQueue(pageCount);
            ClearRemoveOutcome();
            NotifyQueueStateChanged();
        }
        catch (Exception ex)
        {
            // The earlier file's queue and marks are dropped, so nothing is saved against the new path.
            SelectedFile = null;
            ResetPageQueue(0);
            var message = TL("Couldn't load that file:") + " " + ex.Message;
            _notifications.Error(message, "Error");
            SetValidation(message);
            SetWorkflowState(RemovePagesWorkflowState.Error, TL("Open file failed"), message);
        }
    }
    
    [RelayCommand]
    public void RemovePage(PageItem page)
    {
        // Items not in the visible queue, such as ones already marked, are ignored, so no page can
        // be added to _removedPages twice.
        if (page == null || !Pages.Contains(page))
        {
            return;
        }

        // Index and selection are captured before removal, since both change once the item leaves
        // Pages.
        var previousIndex = Pages.IndexOf(page);
        var wasSelected = ReferenceEquals(SelectedPage, page);

        Pages.RemoveAt(previousIndex);
        _removedPages.Add(page);
        NotifyQueueStateChanged();
        ClearRemoveOutcome();

        if (Pages.Count == 0)
        {
            SelectedPage = null;
            return;
        }

        // The selection moves to the item that slid into the removed one's slot, or to the new
        // last item: with 4 pages and index 3 selected, Count becomes 3 and Clamp(3, 0, 2) picks
        // index 2.
        if (wasSelected)
        {
            var nextIndex = Math.Clamp(previousIndex, 0, Pages.Count - 1);
            SelectedPage = Pages[nextIndex];
            return;
        }

        // When another item was selected it stays selected; a fresh selection near the removed
        // slot is only chosen if none remains.
        if (SelectedPage == null || !Pages.Contains(SelectedPage))
        {
            SelectedPage = Pages[Math.Clamp(previousIndex, 0, Pages.Count - 1)];
        }
    }

    [RelayCommand]
    public void RestoreAllPages()
    {
        if (_allPages.Count == 0)
        {
            return;
        }

        Pages.Clear();
        _removedPages.Clear();

        // Flags are reset before re-adding so no stale selection mark survives, the current
        // selection's aside; SelectedPage then marks the first item.
        foreach (var page in _allPages)
        {
            page.IsSelected = ReferenceEquals(page, _selectedPage);
            Pages.Add(page);
        }

        SelectedPage = Pages.FirstOrDefault();
        NotifyQueueStateChanged();
        ClearRemoveOutcome();
    }

    [RelayCommand(CanExecute = nameof(CanRemovePages))]
    public async Task ExecuteRemove()
    {
        // These checks repeat the command's CanExecute rules because the method can also be called
        // directly; each failure shows a message and puts the workflow into Error.
        if (string.IsNullOrEmpty(InputPath) || !File.Exists(InputPath))
        {
            var message = TL("Please select a PDF file to remove pages from.");
            _notifications.Error(message, "Error");
            SetValidation(message);
            SetWorkflowState(RemovePagesWorkflowState.Error, TL("Remove failed"), message);
            return;
        }

        if (_removedPages.Count == 0)
        {
            var message = TL("Delete at least one page before saving.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(RemovePagesWorkflowState.Error, TL("Remove failed"), message);
            return;
        }

        if (Pages.Count == 0)
        {
            var message = TL("At least one page must remain in the PDF.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(RemovePagesWorkflowState.Error, TL("Remove failed"), message);
            return;
        }

        var outputPath = await PickRemoveOutputPathAsync();
        // A cancelled save dialog ends the command without touching the workflow state.
        if (string.IsNullOrWhiteSpace(outputPath))
        {
            return;
        }

        await RemoveToOutputPathAsync(outputPath);
    }

    [RelayCommand]
    public void ResetRemoveState()
    {
        ClearRemoveOutcome();
    }

    [RelayCommand(CanExecute = nameof(CanRetryLastRemove))]
    public async Task RetryRemove()
    {
        // When no usable earlier path exists (none yet, or its folder is gone), retry falls back
        // to asking for a new location.
        if (!HasValidRetryPath())
        {
            var pickedPath = await PickRemoveOutputPathAsync();
            if (string.IsNullOrWhiteSpace(pickedPath))
            {
                return;
            }

            await RemoveToOutputPathAsync(pickedPath);
            return;
        }

        await RemoveToOutputPathAsync(_lastResolvedOutputPath);
    }

    /// <summary>
    /// Same save path as ExecuteRemove but without its input checks, relying on CanRemovePages to
    /// gate it.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRemovePages))]
    public async Task ChooseOutputLocation()
    {
        var outputPath = await PickRemoveOutputPathAsync();
        if (string.IsNullOrWhiteSpace(outputPath))
        {
            return;
        }

        await RemoveToOutputPathAsync(outputPath);
    }

    private void ResetPageQueue(int pageCount)
    {
        Pages.Clear();
        _allPages.Clear();
        _removedPages.Clear();

        // Each item is built from the zero-based index and the one-based page number, so 3 pages
        // give (0, 1), (1, 2) and (2, 3).
        for (int i = 0; i < pageCount; i++)
        {
            var page = new PageItem(i, i + 1);
            _allPages.Add(page);
            Pages.Add(page);
        }

        RelabelPages();
        SelectedPage = Pages.FirstOrDefault();
        NotifyQueueStateChanged();
    }

    /// <summary>
    /// Returns the screen to Idle with no title, message or output path.
    /// </summary>
    private void ClearRemoveOutcome()
    {
        ClearMessages();
        CompletedOutputPath = string.Empty;
        WorkflowState = RemovePagesWorkflowState.Idle;
        WorkflowTitle = string.Empty;
        WorkflowMessage = string.Empty;
    }

    private void SetWorkflowState(RemovePagesWorkflowState state, string title, string message)
    {
        WorkflowState = state;
        WorkflowTitle = title;
        WorkflowMessage = message;
    }

    /// <summary>
    /// Called after each queue change alongside the CollectionChanged handler, which covers
    /// PageCount when only _allPages or _removedPages moved.
    /// </summary>
    private void NotifyQueueStateChanged()
    {
        OnPropertyChanged(nameof(PageCount));
        OnPropertyChanged(nameof(RemainingPageCount));
        OnPropertyChanged(nameof(RemovedPageCount));
        OnPropertyChanged(nameof(HasPages));
        OnPropertyChanged(nameof(QueueSummary));
        OnPropertyChanged(nameof(CanRemovePages));
        ExecuteRemoveCommand.NotifyCanExecuteChanged();
        ChooseOutputLocationCommand.NotifyCanExecuteChanged();
    }

    private async Task<string> PickRemoveOutputPathAsync()
    {
        // Returns null when the dialog is cancelled; otherwise the chosen path with a ".pdf"
        // ending ensured.
        var suggestedName = DefaultOutputPrefix + Path.GetFileName(InputPath);
        var outputPath = await _filePickerService.PickSavePdfFileAsync(
            suggestedName,
            GetSuggestedOutputDirectory(),
            "Save PDF");

        if (string.IsNullOrWhiteSpace(outputPath))
        {
            return null;
        }

        return EnsurePdfExtension(outputPath);
    }

    private async Task RemoveToOutputPathAsync(string outputPath)
    {
        var outputDirectory = Path.GetDirectoryName(outputPath);
        // The chosen folder is rechecked here because a remembered retry path may point to a
        // folder removed since.
        if (string.IsNullOrWhiteSpace(outputDirectory) || !Directory.Exists(outputDirectory))
        {
            var message = TL("The selected save location is no longer available.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(RemovePagesWorkflowState.Error, TL("Remove failed"), message);
            return;
        }

        try
        {
            // Whether the target already exists is decided before writing and passed to the
            // service as the overwrite flag.
            var overwriteExisting = File.Exists(outputPath);
            _lastResolvedOutputPath = outputPath;
            _suggestedOutputDirectory = Path.GetDirectoryName(outputPath) ?? outputDirectory;
            // Busy is raised before the outcome is cleared so the commands are disabled for the
            // whole write.
            IsBusy = true;
            ClearRemoveOutcome();
            SetWorkflowState(RemovePagesWorkflowState.Processing, TL("Removing pages..."), TL("Writing a new PDF with the selected pages removed."));
            // Yields once so the Processing state can be shown before the pattern is built and the
            // work starts.
            await Task.Yield();
            // The pattern uses original page numbers, so pages are identified in the source file
            // regardless of their order in the queue.
            var removePattern = BuildRemovePattern(_removedPages);
            await Task.Run(() => _pdfService.RemovePages(InputPath, outputPath, removePattern, overwriteExisting));

            var message = $"{TL("Operation completed successfully.")}\n{TL("Saved to")} {outputPath}";
            // Free-trial users get a plan note appended to the success text, built from a
            // non-premium decision that requires branding.
            if (IsFreeTrial)
            {
                var decision = new FreemiumDecision
                {
                    IsPremium = false,
                    RequiresBranding = true
                };

                message += "\n" + FreemiumPolicy.BuildResultNote(FreemiumFeature.RemovePages, decision);
            }

            CompletedOutputPath = outputPath;
            SetResult(message);
            SetWorkflowState(RemovePagesWorkflowState.Success, TL("Pages removed"), string.Empty);
        }
        catch (Exception ex)
        {
            var message = TL("We couldn't remove those pages:") + " " + ex.Message;
            _notifications.Error(message, "Error");
            CompletedOutputPath = string.Empty;
            SetValidation(message);
            SetWorkflowState(RemovePagesWorkflowState.Error, TL("Remove failed"), message);
        }
        finally
        {
            // Runs on success and failure alike; RetryRemove is re-queried here because
            // CanRetryLastRemove depends on _lastResolvedOutputPath, which raises no change
            // itself.
            IsBusy = false;
            RetryRemoveCommand.NotifyCanExecuteChanged();
        }
    }

    private bool HasValidRetryPath()
    {
        if (string.IsNullOrWhiteSpace(_lastResolvedOutputPath))
        {
            return false;
        }

        var directory = System.IO.Path.GetDirectoryName(_lastResolvedOutputPath);
        return !string.IsNullOrWhiteSpace(directory) && System.IO.Directory.Exists(directory);
    }

    private string GetSuggestedOutputDirectory()
    {
        // Prefers the folder of the last save, then the stored suggestion if it still exists, else
        // null so the picker uses its own default.
        if (HasValidRetryPath())
        {
            return System.IO.Path.GetDirectoryName(_lastResolvedOutputPath);
        }

        return System.IO.Directory.Exists(_suggestedOutputDirectory) ? _suggestedOutputDirectory : null;
    }

    private static string EnsurePdfExtension(string path)
    {
        // Compared without case, so "out.PDF" stays as is while "out" becomes "out.pdf".
        return path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)
            ? path
            : path + ".pdf";
    }

    private static string BuildRemovePattern(IEnumerable<PageItem> pages)
    {
        // Numbers are deduplicated and sorted so consecutive runs can be merged in one pass.
        var pageNumbers = pages
            .Select(page => page.OriginalNumber)
            .Distinct()
            .OrderBy(number => number)
            .ToList();

        if (pageNumbers.Count == 0)
        {
            return string.Empty;
        }

        var ranges = new List<string>();
        int start = pageNumbers[0];
        int previous = pageNumbers[0];

        // A run grows while each number follows the previous one; a gap closes the run. For 2, 3,
        // 4, 7, 9, 10 this emits "2-4" at 7 and "7" at 9.
        for (int i = 1; i < pageNumbers.Count; i++)
        {
            int current = pageNumbers[i];
            if (current == previous + 1)
            {
                previous = current;
                continue;
            }

            ranges.Add(FormatRange(start, previous));
            start = current;
            previous = current;
        }

        // The run still open after the loop is added last, so the example gives "2-4,7,9-10".
        ranges.Add(FormatRange(start, previous));
        return string.Join(",", ranges);
    }

    private static string FormatRange(int start, int end)
    {
        return start == end ? start.ToString() : $"{start}-{end}";
    }

    /// <summary>
    /// Labels use the original page number, so a page keeps its label, such as "Page 5", after
    /// earlier pages are marked for removal.
    /// </summary>
    private void RelabelPages()
    {
        foreach (var page in _allPages)
        {
            page.Label = string.Format(TL("Page {0}"), page.OriginalNumber);
        }
    }
}
