/*
 * Holds an ordered queue of PDF entries and merges them into one output file. Every change to
 * Files fires OnFilesChanged, which renumbers the entries, recomputes page and size totals,
 * repairs the selection and re-evaluates which commands can run. Adding a file reads its size and
 * counts its pages on a worker thread, and it rejects paths already queued, comparing them
 * case-insensitively. MergeFiles, RetryMerge and ChooseOutputLocation all end in
 * MergeToOutputPathAsync, which needs at least two files and an existing target folder. It sets
 * IsBusy around the merge and reports through WorkflowState plus a title and message. Edits to the
 * queue reset any earlier outcome to Idle.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;
using BeldeRia.Core.Services;

namespace BeldeRia.Core.ViewModels;

public partial class MergeViewModel : ViewModelBase
{
    /// <summary>
    /// Offered as the name in the save dialog; whatever the user picks still passes through
    /// EnsurePdfExtension.
    /// </summary>
    private const string DefaultOutputFileName = "merged_output.pdf";

    private readonly PdfService _pdfService;
    private readonly INotificationService _notifications;
    private readonly IFilePickerService _filePickerService;
    
    /// <summary>
    /// True only while MergeToOutputPathAsync runs a merge; changing it makes the three merge
    /// commands re-query CanExecute.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(MergeFilesCommand))]
    [NotifyCanExecuteChangedFor(nameof(RetryMergeCommand))]
    [NotifyCanExecuteChangedFor(nameof(ChooseOutputLocationCommand))]
    [NotifyPropertyChangedFor(nameof(CanInteractWithQueue))]
    private bool _isBusy;

    /// <summary>
    /// Kept in step with the queue by RefreshHasFiles on every collection change.
    /// </summary>
    [ObservableProperty]
    private bool _hasFiles;

    [ObservableProperty]
    private int _totalPages;

    /// <summary>
    /// The four Is*State flags derive from this so a view can bind one flag per state; starting at
    /// Idle makes IsIdleState true before any merge.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdleState))]
    [NotifyPropertyChangedFor(nameof(IsProcessingState))]
    [NotifyPropertyChangedFor(nameof(IsSuccessState))]
    [NotifyPropertyChangedFor(nameof(IsErrorState))]
    private MergeWorkflowState _workflowState = MergeWorkflowState.Idle;

    /// <summary>
    /// Target of the last merge attempt, stored once validation passes but before the merge runs,
    /// so RetryMerge can reuse it even after a failure; cleared by ClearFiles and StartNewSession.
    /// </summary>
    private string _lastSelectedOutputPath = string.Empty;
    /// <summary>
    /// Folder offered to the save dialog: seeded from the first added file's folder, then replaced
    /// by each merge's target folder.
    /// </summary>
    private string _suggestedOutputDirectory = string.Empty;
    private PdfFileInfo? _selectedFile;
    /// <summary>
    /// Written by hand so the old entry's IsSelected flag is cleared and the new one's set, leaving
    /// at most one entry flagged.
    /// </summary>
    public PdfFileInfo? SelectedFile
    {
        get => _selectedFile;
        set
        {
            // Reference comparison, so assigning the instance already selected changes nothing and
            // raises no notifications.
            if (ReferenceEquals(_selectedFile, value))
            {
                return;
            }

            if (_selectedFile is not null)
            {
                // Cleared before SetProperty so the flag also drops when value is null.
                _selectedFile.IsSelected = false;
            }

            if (SetProperty(ref _selectedFile, value) && _selectedFile is not null)
            {
                _selectedFile.IsSelected = true;
            }

            // Both display strings read SelectedFile, so they are notified explicitly.
            OnPropertyChanged(nameof(SelectedFileLabelDisplay));
            OnPropertyChanged(nameof(SelectedFileDetailsDisplay));
        }
    }
    
    [ObservableProperty]
    private string _totalSizeFormatted = "0 B";

    [ObservableProperty]
    private string _queueSummary = "No files selected.";

    [ObservableProperty]
    private string _completedOutputPath = string.Empty;

    [ObservableProperty]
    private string _workflowTitle = string.Empty;

    [ObservableProperty]
    private string _workflowMessage = string.Empty;

    public int FileCount => Files.Count;
    public string HeroTitle => T("merge.heroTitle");
    public string HeroSubtitle => T("merge.heroSubtitle");
    /// <summary>
    /// Example: 0 files gives the "Merge Files" text, 1 gives "Merge 1 File", 3 gives "Merge 3
    /// Files", each word piece passed through TL.
    /// </summary>
    public string MergeActionLabel => FileCount switch
    {
        <= 0 => TL("Merge Files"),
        1 => TL("Merge") + " 1 " + TL("File"),
        _ => $"{TL("Merge")} {FileCount} {TL("Files")}"
    };
    public bool CanInteractWithQueue => !IsBusy;
    /// <summary>
    /// Computed rather than observable, so OnFilesChanged raises them itself.
    /// </summary>
    public bool CanChooseOutputLocation => !IsBusy && Files.Count > 0;
    /// <summary>
    /// HasValidRetryPath checks the file system on every evaluation.
    /// </summary>
    public bool CanRetryLastMerge => !IsBusy && Files.Count > 0 && HasValidRetryPath();
    public bool IsIdleState => WorkflowState == MergeWorkflowState.Idle;
    public bool IsProcessingState => WorkflowState == MergeWorkflowState.Processing;
    public bool IsSuccessState => WorkflowState == MergeWorkflowState.Success;
    public bool IsErrorState => WorkflowState == MergeWorkflowState.Error;
    public string FreePlanSummary => FreemiumPolicy.GetFreePlanSummary(FreemiumFeature.Merge);
    public string SelectedFileLabelDisplay => SelectedFile?.FileName ?? TL("Select a file from the merge queue.");
    public string SelectedFileDetailsDisplay => SelectedFile?.FilePath ?? TL("The selected file details will appear here.");

    public ObservableCollection<PdfFileInfo> Files { get; }

    /// <summary>
    /// One file is enough to enable the command; the two-file minimum is enforced later in
    /// PickMergeOutputPathAsync, which reports it as an Error state.
    /// </summary>
    private bool CanMergeFiles() => !IsBusy && Files.Count > 0;

    /// <summary>
    /// Subscribing first means every later change to Files runs OnFilesChanged; the refresh then
    /// sets the empty-queue totals and summary.
    /// </summary>
    public MergeViewModel(PdfService pdfService, INotificationService notifications, IFilePickerService filePickerService)
    {
        _pdfService = pdfService;
        _notifications = notifications;
        _filePickerService = filePickerService;
        Files = new ObservableCollection<PdfFileInfo>();
        Files.CollectionChanged += OnFilesChanged;
        RefreshQueueMetrics();
    }

    /// <summary>
    /// Recomputed texts are simply re-notified; WorkflowTitle and WorkflowMessage are stored
    /// strings, so they are passed through TT instead.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        RefreshQueueMetrics();
        OnPropertyChanged(nameof(HeroTitle));
        OnPropertyChanged(nameof(HeroSubtitle));
        OnPropertyChanged(nameof(MergeActionLabel));
        OnPropertyChanged(nameof(FreePlanSummary));
        OnPropertyChanged(nameof(SelectedFileLabelDisplay));
        OnPropertyChanged(nameof(SelectedFileDetailsDisplay));
        WorkflowTitle = TT(WorkflowTitle);
        WorkflowMessage = TT(WorkflowMessage);
    }

    /// <summary>
    /// Runs on every Add, Remove, Move and Clear. Order numbers are fixed before metrics and
    /// selection; RefreshSelectedFile falls back to the first entry if the selected one left the
    /// queue.
    /// </summary>
    private void OnFilesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        RefreshOrderNumbers();
        RefreshHasFiles();
        RefreshQueueMetrics();
        RefreshSelectedFile();
        OnPropertyChanged(nameof(FileCount));
        OnPropertyChanged(nameof(MergeActionLabel));
        OnPropertyChanged(nameof(CanChooseOutputLocation));
        OnPropertyChanged(nameof(CanRetryLastMerge));
        MergeFilesCommand.NotifyCanExecuteChanged();
        RetryMergeCommand.NotifyCanExecuteChanged();
        ChooseOutputLocationCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Returns the result panel to Idle with no title, message or output path.
    /// </summary>
    private void ClearMergeOutcome()
    {
        ClearMessages();
        CompletedOutputPath = string.Empty;
        WorkflowState = MergeWorkflowState.Idle;
        WorkflowTitle = string.Empty;
        WorkflowMessage = string.Empty;
    }

    /// <summary>
    /// Same reset as ClearFiles, callable without going through a command.
    /// </summary>
    public void StartNewSession()
    {
        Files.Clear();
        SelectedFile = null;
        _lastSelectedOutputPath = string.Empty;
        _suggestedOutputDirectory = string.Empty;
        ClearMergeOutcome();
    }

    [RelayCommand]
    public void ResetMergeState()
    {
        ClearMergeOutcome();
    }

    private void SetWorkflowState(
        MergeWorkflowState state,
        string title,
        string message)
    {
        WorkflowState = state;
        WorkflowTitle = title;
        WorkflowMessage = message;
    }

    [RelayCommand]
    private async Task PickFilesAsync()
    {
        var pickedPaths = await _filePickerService.PickPdfFilesAsync();
        if (pickedPaths.Count == 0) return;

        int duplicateCount = 0;

        foreach (var path in pickedPaths)
        {
            // Paths are added one at a time, so a path repeated within one pick is also caught
            // against entries added earlier in this loop.
            bool added = await AddFileInternalAsync(path, notifyOnDuplicate: false);

            if (!added)
                duplicateCount++;
        }

        // Duplicates are summed into one message rather than one per file, worded for exactly one
        // or several.
        if (duplicateCount == 1)
        {
            _notifications.Info(
                TL("1 file was already in the merge queue."),
                "Information");
        }
        else if (duplicateCount > 1)
        {
            _notifications.Info(
                $"{duplicateCount} {TL("files were already in the merge queue.")}",
                "Information");
        }
    }

    [RelayCommand]
    public async Task AddFile(string path)
    {
        await AddFileInternalAsync(path, notifyOnDuplicate: true);
    }

    /// <summary>
    /// Returns false for a path already queued, after selecting the existing entry; returns true
    /// once the new entry is added.
    /// </summary>
    private async Task<bool> AddFileInternalAsync(string path, bool notifyOnDuplicate)
    {
        var existingFile = Files.FirstOrDefault(f =>
            string.Equals(f.FilePath, path, StringComparison.OrdinalIgnoreCase));

        if (existingFile is not null)
        {
            SelectedFile = existingFile;
            // Raised even when the setter returned early because that entry was already selected.
            OnPropertyChanged(nameof(SelectedFile));

            if (notifyOnDuplicate)
            {
                _notifications.Info(
                    TL("That PDF is already in the merge queue."),
                    "Information");
            }

            return false;
        }

        // FileInfo.Length reads the file system and throws FileNotFoundException for a missing
        // path, before anything is added.
        var fileInfo = new FileInfo(path);

        // Page counting runs on a worker thread; the continuation resumes on the caller's context
        // before Files.Add.
        int pageCount = await Task.Run(() => _pdfService.GetPageCount(path));

        // AddedOrder is one past the highest in the queue and is never updated here;
        // ResetOrder sorts by it.
        var newFile = new PdfFileInfo
        {
            FilePath = path,
            FileName = fileInfo.Name,
            FileSizeBytes = fileInfo.Length,
            FileSizeFormatted = PdfFileInfo.FormatFileSize(fileInfo.Length),
            PageCount = pageCount,
            AddedOrder = Files.Select(file => file.AddedOrder).DefaultIfEmpty().Max() + 1
        };

        Files.Add(newFile);
        SelectedFile ??= newFile;

        // Only the first added file seeds the suggested folder; later adds leave it alone.
        if (string.IsNullOrEmpty(_suggestedOutputDirectory))
        {
            _suggestedOutputDirectory = Path.GetDirectoryName(path) ?? string.Empty;
        }

        // Any queue change makes a shown success or error outdated.
        ClearMergeOutcome();

        return true;
    }

    [RelayCommand]
    public void RemoveFile(PdfFileInfo file)
    {
        // Captured before removal so the selection can move to the entry that slides into that
        // slot.
        int removedIndex = Files.IndexOf(file);
        bool removedSelectedFile = ReferenceEquals(SelectedFile, file);

        Files.Remove(file);

        ClearMergeOutcome();

        // Removing an unselected entry leaves the selection unchanged.
        if (!removedSelectedFile)
        {
            return;
        }
        
        if (Files.Count == 0)
        {
            SelectedFile = null;
            return;
        }
        
        // Remove's change event has already moved the selection to the first entry; this overrides
        // it with the neighbour. Example: removing index 2 of 3 leaves 2 entries, Clamp(2, 0, 1)
        // is 1, so the new last entry is selected.
        int nextIndex = Math.Clamp(removedIndex, 0, Files.Count - 1);
        SelectedFile = Files[nextIndex];
    }

    [RelayCommand]
    public void ClearFiles()
    {
        Files.Clear();
        SelectedFile = null;
        // Forgetting the last path disables RetryMerge until the next merge attempt.
        _lastSelectedOutputPath = string.Empty;
        _suggestedOutputDirectory = string.Empty;
        ClearMergeOutcome();
    }

    [RelayCommand]
    public void ResetOrder()
    {
        // Sorts by AddedOrder, then moves each entry into place. Example: [C(3), A(1), B(2)]: i=0
        // moves A from 1 to 0 giving [A, C, B]; i=1 moves B from 2 to 1 giving [A, B, C].
        var orderedFiles = Files.OrderBy(f => f.AddedOrder).ToList();
        for (int i = 0; i < orderedFiles.Count; i++)
        {
            var currentIndex = Files.IndexOf(orderedFiles[i]);
            if (currentIndex != i)
            {
                Files.Move(currentIndex, i);
            }
        }
        SelectedFile ??= Files.FirstOrDefault();
        ClearMergeOutcome();
    }

    /// <summary>
    /// Always asks for a new save location before merging.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanMergeFiles))]
    public async Task MergeFiles()
    {
        var outputPath = await PickMergeOutputPathAsync();
        if (string.IsNullOrWhiteSpace(outputPath))
        {
            return;
        }

        await MergeToOutputPathAsync(outputPath);
    }

    /// <summary>
    /// Reuses the last target when its folder still exists; otherwise it asks, like MergeFiles.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRetryLastMerge))]
    public async Task RetryMerge()
    {
        // Checked again because the folder can disappear between CanExecute and execution.
        if (!HasValidRetryPath())
        {
            var outputPath = await PickMergeOutputPathAsync();
            if (string.IsNullOrWhiteSpace(outputPath))
            {
                return;
            }

            await MergeToOutputPathAsync(outputPath);
            return;
        }

        await MergeToOutputPathAsync(_lastSelectedOutputPath);
    }

    /// <summary>
    /// Same flow as MergeFiles, but gated by CanChooseOutputLocation.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanChooseOutputLocation))]
    public async Task ChooseOutputLocation()
    {
        var outputPath = await PickMergeOutputPathAsync();
        if (string.IsNullOrWhiteSpace(outputPath))
        {
            return;
        }

        await MergeToOutputPathAsync(outputPath);
    }

    /// <summary>
    /// Returns null both when the queue is too short, after reporting an Error state, and when the
    /// dialog yields no path; a cancel leaves the workflow state untouched.
    /// </summary>
    private async Task<string?> PickMergeOutputPathAsync()
    {
        if (Files.Count < 2)
        {
            var message = TL("Please add at least 2 PDF files to merge.");
            CompletedOutputPath = string.Empty;

            _notifications.Info(message, "Information");
            SetValidation(message);

            SetWorkflowState(
                MergeWorkflowState.Error,
                TL("Merge failed"),
                message);

            return null;
        }

        var outputPath = await _filePickerService.PickSavePdfFileAsync(
            DefaultOutputFileName,
            GetSuggestedOutputDirectory(),
            "Save PDF");

        if (string.IsNullOrWhiteSpace(outputPath))
        {
            return null;
        }

        // Example: "report" becomes "report.pdf"; "a.PDF" is kept as is.
        return EnsurePdfExtension(outputPath);
    }

    private async Task MergeToOutputPathAsync(string outputPath)
    {
        // Repeated here because RetryMerge with a stored path skips the picker.
        if (Files.Count < 2)
        {
            var message = TL("Please add at least 2 PDF files to merge.");
            CompletedOutputPath = string.Empty;

            _notifications.Info(message, "Information");
            SetValidation(message);

            SetWorkflowState(
                MergeWorkflowState.Error,
                TL("Merge failed"),
                message);

            return;
        }

        // GetDirectoryName yields null or empty for a root or bare path, which also fails this
        // check.
        var directory = Path.GetDirectoryName(outputPath);
        if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
        {
            var message = TL("The selected save location is no longer available.");
            CompletedOutputPath = string.Empty;

            _notifications.Info(message, "Information");
            SetValidation(message);

            SetWorkflowState(
                MergeWorkflowState.Error,
                TL("Merge failed"),
                message);

            return;
        }

        // Paths are copied in current queue order before any await, so the merge uses the order at
        // this moment.
        var filePaths = Files.Select(f => f.FilePath).ToList();
        _lastSelectedOutputPath = outputPath;
        _suggestedOutputDirectory = directory;
        IsBusy = true;
        ClearMergeOutcome();

        SetWorkflowState(
            MergeWorkflowState.Processing,
            TL("Merging PDF files..."),
            TL("Combining pages..."));

        // Hands control back once, so the caller sees the Processing state before the merge is
        // queued.
        await Task.Yield();

        try
        {
            await Task.Run(() => _pdfService.MergePdfs(filePaths, outputPath, File.Exists(outputPath)));

            var message = TL("Merge complete");
            // Free-trial sessions append a second line built from a non-premium, branding-required
            // decision.
            if (IsFreeTrial)
            {
                message += "\n" + FreemiumPolicy.BuildResultNote(FreemiumFeature.Merge, new FreemiumDecision
                {
                    IsPremium = false,
                    RequiresBranding = true
                });
            }
            SetResult(message);
            CompletedOutputPath = outputPath;

            // WorkflowMessage stays empty on success; the result text goes through SetResult
            // instead.
            SetWorkflowState(
                MergeWorkflowState.Success,
                TL("Merge complete"),
                string.Empty);

            return;
        }
        catch (Exception ex)
        {
            // Any exception is reported three ways: a notification, validation text, and an Error
            // state that carries the exception message.
            _notifications.Error(ex.Message, "Error");
            SetValidation(ex.Message);
            CompletedOutputPath = string.Empty;

            SetWorkflowState(
                MergeWorkflowState.Error,
                TL("Merge failed"),
                ex.Message);

            return;
        }
        finally
        {
            // Runs after both returns, so IsBusy is always cleared, whether the merge succeeded or
            // failed.
            IsBusy = false;
        }
    }

    public void MoveFile(int oldIndex, int newIndex)
    {
        // Out-of-range or no-op moves are ignored without feedback.
        if (oldIndex < 0 || oldIndex >= Files.Count || newIndex < 0 || newIndex >= Files.Count || oldIndex == newIndex)
        {
            return;
        }

        Files.Move(oldIndex, newIndex);
        ClearMergeOutcome();
    }

    [RelayCommand]
    private void MoveFileUp(PdfFileInfo? file)
    {
        if (file == null)
        {
            return;
        }

        var index = Files.IndexOf(file);
        if (index > 0)
        {
            MoveFile(index, index - 1);
            SelectedFile = file;
        }
    }

    [RelayCommand]
    private void MoveFileDown(PdfFileInfo? file)
    {
        if (file == null)
        {
            return;
        }

        var index = Files.IndexOf(file);
        // index >= 0 rejects an entry not in the queue, since IndexOf returns -1; MoveFileUp's
        // index > 0 covers that case too.
        if (index >= 0 && index < Files.Count - 1)
        {
            MoveFile(index, index + 1);
            SelectedFile = file;
        }
    }

    /// <summary>
    /// OrderNumber is the 1-based display position, separate from AddedOrder; it is assigned only
    /// where it differs.
    /// </summary>
    private void RefreshOrderNumbers()
    {
        for (int i = 0; i < Files.Count; i++)
        {
            int orderNumber = i + 1;
            if (Files[i].OrderNumber != orderNumber)
            {
                Files[i].OrderNumber = orderNumber;
            }
        }
    }
    
    private void RefreshHasFiles()
    {
        HasFiles = Files.Count > 0;
    }
    
    /// <summary>
    /// Example: entries of 10 and 5 pages and 1024 and 2048 bytes give TotalPages 15 and 3072 bytes
    /// to format; the byte total is a long so it can exceed the int range.
    /// </summary>
    private void RefreshQueueMetrics()
    {
        if (Files.Count == 0)
        {
            TotalPages = 0;
            TotalSizeFormatted = "0 B";
            QueueSummary = TL("No files selected.");
            return;
        }

        var totalPages = 0;
        long totalBytes = 0;

        foreach (var file in Files)
        {
            totalPages += file.PageCount;
            totalBytes += file.FileSizeBytes;
        }

        TotalPages = totalPages;
        TotalSizeFormatted = PdfFileInfo.FormatFileSize(totalBytes);
        QueueSummary = $"{Files.Count} {TL("file(s) ready for merge.")}";
    }
    
    /// <summary>
    /// Valid only when a path is stored and its folder still exists; the file itself need not
    /// exist.
    /// </summary>
    private bool HasValidRetryPath()
    {
        if (string.IsNullOrWhiteSpace(_lastSelectedOutputPath))
        {
            return false;
        }

        var directory = Path.GetDirectoryName(_lastSelectedOutputPath);
        return !string.IsNullOrWhiteSpace(directory) && Directory.Exists(directory);
    }

    /// <summary>
    /// Prefers the last merge's folder, then the first added file's folder; null when neither
    /// exists, and Directory.Exists is false for the empty default.
    /// </summary>
    private string? GetSuggestedOutputDirectory()
    {
        if (HasValidRetryPath())
        {
            return Path.GetDirectoryName(_lastSelectedOutputPath);
        }

        if (!Directory.Exists(_suggestedOutputDirectory))
        {
            return null;
        }

        return _suggestedOutputDirectory;
    }

    private static string EnsurePdfExtension(string path)
    {
        return path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)
            ? path
            : path + ".pdf";
    }
    
    /// <summary>
    /// Keeps a selection still in the queue; otherwise falls back to the first entry, or null when
    /// the queue is empty.
    /// </summary>
    private void RefreshSelectedFile()
    {
        if (_selectedFile is not null && Files.Contains(_selectedFile))
        {
            return;
        }

        SelectedFile = Files.FirstOrDefault();
    }
}
