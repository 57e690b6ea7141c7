/*
 * Holds the state behind a screen that turns a queue of image and PDF paths into one searchable
 * PDF through an external batch worker. Every change to Files runs the CollectionChanged handler,
 * which renumbers the files, refreshes counts and the summary, and repairs the selection. Most
 * edits also call ClearOcrOutcome, so any earlier result is dropped. A run goes through
 * ValidateInputs, then PickOutputPathAsync (unless it is a retry), then CreateSearchablePdfAsync,
 * which sets IsBusy, starts a one-second elapsed timer and shows worker progress in WorkflowState,
 * WorkflowTitle and WorkflowMessage. The last output path and a suggested folder are kept between
 * runs for retries and for the next save dialog.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;
using BeldeRia.Core.Services;

namespace BeldeRia.Core.ViewModels;

public partial class ImageOcrViewModel : ViewModelBase
{
    private const string DefaultOutputFileName = "ocr_optimized_output.pdf";
    private readonly INotificationService _notifications;
    private readonly IFilePickerService _filePickerService;
    private ImageFileInfo? _selectedFile;
    /// <summary>
    /// Cancels the one-second loop started by StartWorkflowTimer. It is null whenever no loop is
    /// running and is replaced on each start, so only one loop ever updates the duration text.
    /// </summary>
    private CancellationTokenSource? _workflowTimerCancellation;

    /// <summary>
    /// Setting this re-evaluates the three run commands and raises the editing flags. CanCreatePdf
    /// and CanRetryLastImageOcr themselves are raised by RefreshFileState, which
    /// CreateSearchablePdfAsync calls after clearing the flag.
    /// </summary>
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(ExecuteImageOcrCommand))] [NotifyCanExecuteChangedFor(nameof(RetryImageOcrCommand))] [NotifyCanExecuteChangedFor(nameof(ChooseOutputLocationCommand))] [NotifyPropertyChangedFor(nameof(CanEditInputs))] [NotifyPropertyChangedFor(nameof(CanInteractWithQueue))]
    private bool _isBusy;

    [ObservableProperty] private bool _hasFiles;

    /// <summary>
    /// All four Is...State flags are derived from this one value, so at most one of them is true at
    /// a time.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdleState))]
    [NotifyPropertyChangedFor(nameof(IsProcessingState))]
    [NotifyPropertyChangedFor(nameof(IsSuccessState))]
    [NotifyPropertyChangedFor(nameof(IsErrorState))]
    private ToolWorkflowState _workflowState = ToolWorkflowState.Idle;

    [ObservableProperty] private string _completedOutputPath = string.Empty;
    [ObservableProperty] private string _workflowTitle = string.Empty;
    [ObservableProperty] private string _workflowMessage = string.Empty;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasWorkflowDuration))] private string _workflowDurationText = string.Empty;

    [ObservableProperty] private string _queueSummary = "No images selected.";
    [ObservableProperty] private string _totalSizeFormatted = "0 B";

    private readonly Stopwatch _workflowStopwatch = new();
    /// <summary>
    /// Output path of the latest started run, kept even when that run fails. It enables retry and
    /// seeds the save dialog's folder.
    /// </summary>
    private string _lastResolvedOutputPath = string.Empty;
    /// <summary>
    /// Folder offered in the save dialog when there is no valid last path. It starts as the folder
    /// of the first file added after a clear and is later replaced by each run's output folder.
    /// </summary>
    private string _suggestedOutputDirectory = string.Empty;

    public ImageOcrViewModel(INotificationService notifications, IFilePickerService filePickerService)
    {
        _notifications = notifications;
        _filePickerService = filePickerService;
        Files = new ObservableCollection<ImageFileInfo>();
        // The order matters: numbers and counts are refreshed before RefreshSelectedFile, which
        // may move the selection to the first file when the selected one is gone.
        Files.CollectionChanged += (_, _) =>
        {
            RefreshOrderNumbers();
            RefreshFileState();
            RefreshQueueSummary();
            RefreshSelectedFile();
        };

        // Fills in the empty-queue summary once, because the handler only runs when the collection
        // changes.
        RefreshQueueSummary();
    }

    public ObservableCollection<ImageFileInfo> Files { get; }
    public bool CanEditInputs => !IsBusy;
    public bool CanInteractWithQueue => !IsBusy;
    public bool IsIdleState => WorkflowState == ToolWorkflowState.Idle;
    public bool IsProcessingState => WorkflowState == ToolWorkflowState.Processing;
    public bool IsSuccessState => WorkflowState == ToolWorkflowState.Success;
    public bool IsErrorState => WorkflowState == ToolWorkflowState.Error;
    public bool HasWorkflowDuration => !string.IsNullOrWhiteSpace(WorkflowDurationText);

    public int ImageCount => Files.Count;
    public bool CanCreatePdf => !IsBusy && Files.Count > 0;
    /// <summary>
    /// Checks only that the folder of the last output still exists, not the file itself.
    /// </summary>
    public bool CanRetryLastImageOcr => !IsBusy && Files.Count > 0 && HasValidRetryPath();
    public string FreePlanSummary
        => FreemiumPolicy.GetFreePlanSummary(FreemiumFeature.ImageOcr);
    public string SelectedFileLabelDisplay => SelectedFile?.FileName ?? TL("Select an image from the queue.");
    public string SelectedFileDetailsDisplay => SelectedFile?.FilePath ?? TL("The selected image details will appear here.");

    /// <summary>
    /// Keeps IsSelected on the items in step with the selection. The old item is cleared first, and
    /// the new one is marked only if the value really changed and is not null.
    /// </summary>
    public ImageFileInfo? SelectedFile
    {
        get => _selectedFile;
        set
        {
            if (ReferenceEquals(_selectedFile, value))
            {
                return;
            }

            if (_selectedFile != null)
            {
                _selectedFile.IsSelected = false;
            }

            if (SetProperty(ref _selectedFile, value) && _selectedFile != null)
            {
                _selectedFile.IsSelected = true;
            }

            // The display labels fall back to prompt texts when the selection is null, so both are
            // raised on every change.
            OnPropertyChanged(nameof(SelectedFileLabelDisplay));
            OnPropertyChanged(nameof(SelectedFileDetailsDisplay));
        }
    }
    public string CreateActionLabel => TL("Create Searchable PDF");

    protected override void OnLicenseChanged()
    {
        OnPropertyChanged(nameof(FreePlanSummary));
    }

    protected override void OnLanguageChanged()
    {
        RefreshQueueSummary();
        OnPropertyChanged(nameof(CreateActionLabel));
        OnPropertyChanged(nameof(FreePlanSummary));
        OnPropertyChanged(nameof(SelectedFileLabelDisplay));
        OnPropertyChanged(nameof(SelectedFileDetailsDisplay));

        // The texts already on screen are passed through TT, so a message set in one language
        // follows a language switch.
        WorkflowTitle = TT(WorkflowTitle);
        WorkflowMessage = TT(WorkflowMessage);
        WorkflowDurationText = TT(WorkflowDurationText);
    }

    [RelayCommand]
    private async Task PickImagesAsync()
    {
        var selectedImages = await _filePickerService.PickOcrSourceFilesAsync();
        if (selectedImages.Count == 0)
        {
            return;
        }

        // Each duplicate also selects its existing entry, so after the loop the selection is the
        // last duplicate met, if there was one. Example: picking three files of which two are
        // already queued adds one file and shows the plural message with 2.
        var duplicateCount = 0;
        foreach (var path in selectedImages)
        {
            if (!AddImageInternal(path, notifyOnDuplicate: false))
            {
                duplicateCount++;
            }
        }

        if (duplicateCount == 1)
        {
            _notifications.Info(TL("1 image was already in the queue."), "Information");
        }
        else if (duplicateCount > 1)
        {
            _notifications.Info(string.Format(TL("{0} images were already in the queue."), duplicateCount), "Information");
        }
    }

    [RelayCommand]
    public Task AddImage(string path)
    {
        // The bool result is ignored; a duplicate is reported through a notification instead.
        AddImageInternal(path, notifyOnDuplicate: true);
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void RemoveImage(ImageFileInfo file)
    {
        var removedIndex = Files.IndexOf(file);
        var removingSelected = ReferenceEquals(SelectedFile, file);

        // Removing fires the CollectionChanged handler, which already moves a lost selection to
        // the first file. The lines below then replace that choice with the neighbouring file.
        Files.Remove(file);
        ClearOcrOutcome();

        if (!removingSelected)
        {
            return;
        }

        if (Files.Count == 0)
        {
            SelectedFile = null;
            return;
        }

        // The file that slid into the removed slot takes the selection, or the new last file when
        // the last one was removed. Example: removing the selected fourth of four files leaves
        // Count 3, giving index min(3, 2) = 2.
        var nextIndex = Math.Clamp(removedIndex, 0, Files.Count - 1);
        SelectedFile = Files[nextIndex];
    }

    [RelayCommand]
    private void ClearImages()
    {
        Files.Clear();
        SelectedFile = null;
        // Forgetting both paths disables retry and leaves the next save dialog without a suggested
        // folder.
        _lastResolvedOutputPath = string.Empty;
        _suggestedOutputDirectory = string.Empty;
        ClearOcrOutcome();
    }

    [RelayCommand]
    private void ResetOrder()
    {
        // AddedOrder is one past the highest at add time, so values never tie. OrderBy is
        // stable, so tied files would keep their current relative order.
        var ordered = Files.OrderBy(file => file.AddedOrder).ToList();
        // Places each file at its target slot in turn, so all slots before targetIndex are already
        // final. Example: AddedOrder [3,1,2] first moves index 1 to 0, giving [1,3,2], then index
        // 2 to 1, giving [1,2,3].
        for (var targetIndex = 0; targetIndex < ordered.Count; targetIndex++)
        {
            var currentIndex = Files.IndexOf(ordered[targetIndex]);
            if (currentIndex != targetIndex)
            {
                Files.Move(currentIndex, targetIndex);
            }
        }

        SelectedFile ??= Files.FirstOrDefault();
        ClearOcrOutcome();
    }

    [RelayCommand(CanExecute = nameof(CanCreatePdf))]
    public async Task ExecuteImageOcr()
    {
        if (!ValidateInputs())
        {
            return;
        }

        // A cancelled or empty dialog result ends the command without changing any state.
        var result = await PickOutputPathAsync();
        if (string.IsNullOrWhiteSpace(result))
        {
            return;
        }
        await CreateSearchablePdfAsync(result);
    }

    [RelayCommand(CanExecute = nameof(CanRetryLastImageOcr))]
    public async Task RetryImageOcr()
    {
        if (!ValidateInputs())
        {
            return;
        }

        // The folder may have vanished since CanExecute was last evaluated, so the check is
        // repeated here and the user is asked for a new path instead.
        if (!HasValidRetryPath())
        {
            var fallbackPath = await PickOutputPathAsync();
            if (string.IsNullOrWhiteSpace(fallbackPath))
            {
                return;
            }
            await CreateSearchablePdfAsync(fallbackPath);
            return;
        }

        // Reuses the previous path; if the earlier output is still there, CreateSearchablePdfAsync
        // passes overwriteExisting as true.
        await CreateSearchablePdfAsync(_lastResolvedOutputPath);
    }

    [RelayCommand(CanExecute = nameof(CanCreatePdf))]
    public async Task ChooseOutputLocation()
    {
        if (!ValidateInputs())
        {
            return;
        }

        var outputPath = await PickOutputPathAsync();
        if (string.IsNullOrWhiteSpace(outputPath))
        {
            return;
        }
        await CreateSearchablePdfAsync(outputPath);
    }

    [RelayCommand]
    public void ResetImageOcrState()
    {
        ClearOcrOutcome();
    }

    [RelayCommand]
    private void MoveImageUp(ImageFileInfo file)
    {
        if (file == null) return;
        int idx = Files.IndexOf(file);
        if (idx > 0)
        {
            MoveFile(idx, idx - 1);
            // The move raises CollectionChanged, and setting the selection again keeps focus on
            // the file being moved.
            SelectedFile = file;
        }
    }

    [RelayCommand]
    private void MoveImageDown(ImageFileInfo file)
    {
        if (file == null) return;
        int idx = Files.IndexOf(file);
        if (idx >= 0 && idx < Files.Count - 1)
        {
            MoveFile(idx, idx + 1);
            SelectedFile = file;
        }
    }

    public void MoveFile(int oldIndex, int newIndex)
    {
        // Out-of-range indexes and no-op moves are ignored, so the outcome is cleared only by a
        // real move.
        if (oldIndex < 0 || oldIndex >= Files.Count ||
            newIndex < 0 || newIndex >= Files.Count ||
            oldIndex == newIndex)
        {
            return;
        }

        Files.Move(oldIndex, newIndex);
        ClearOcrOutcome();
    }

    /// <summary>
    /// Both failures show a notification, record a validation message and put the view into the
    /// Error state, so callers just stop on false.
    /// </summary>
    private bool ValidateInputs()
    {
        if (Files.Count == 0)
        {
            var message = TL("Please select at least one image or PDF file.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Searchable PDF failed"), message);
            return false;
        }

        // Counts every queued entry, PDF or image alike, against the free-plan batch rule.
        var decision = FreemiumPolicy.EvaluateBatch(FreemiumFeature.ImageOcr, Files.Count);
        if (!decision.IsAllowed)
        {
            _notifications.Info(decision.UserMessage, "Information");
            SetValidation(decision.UserMessage);
            SetWorkflowState(ToolWorkflowState.Error, TL("Trial limit reached"), decision.UserMessage);
            return false;
        }

        return true;
    }

    private async Task<string?> PickOutputPathAsync()
    {
        var outputPath = await _filePickerService.PickSavePdfFileAsync(
            DefaultOutputFileName,
            GetSuggestedOutputDirectory(),
            TL("Save Searchable PDF"));
        if (string.IsNullOrWhiteSpace(outputPath))
        {
            return null;
        }

        // Example: "scan" becomes "scan.pdf", while "scan.PDF" is kept as it is.
        return outputPath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)
            ? outputPath
            : outputPath + ".pdf";
    }

    private async Task CreateSearchablePdfAsync(string outputPath)
    {
        // Checked before anything changes, so a missing folder leaves the previous paths and the
        // busy state untouched.
        var outputDirectory = Path.GetDirectoryName(outputPath);
        if (string.IsNullOrWhiteSpace(outputDirectory) || !Directory.Exists(outputDirectory))
        {
            var message = TL("The selected save location is no longer available.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Searchable PDF failed"), message);
            return;
        }

        try
        {
            // The paths are copied in queue order before the run starts, so the worker gets a
            // fixed list.
            var imagePaths = Files.Select(file => file.FilePath).ToList();
            // Computed before the worker starts, so it tells the worker whether a file was already
            // at that path.
            var overwriteExisting = File.Exists(outputPath);

            // Stored before the worker runs, so a failed run can still be retried at the same
            // path.
            _lastResolvedOutputPath = outputPath;
            _suggestedOutputDirectory = outputDirectory;
            IsBusy = true;
            // ClearOcrOutcome must come before StartWorkflowTimer: it blanks the duration text and
            // stops any timer loop, which would otherwise cancel the new one.
            ClearOcrOutcome();
            StartWorkflowTimer();
            SetWorkflowState(ToolWorkflowState.Processing, TL("Analyzing document"), TL("Inspecting the selected files before OCR starts."));
            // Yields once so the busy flag and the Processing state can reach the view before the
            // worker call begins.
            await Task.Yield();

            // Each progress callback refreshes the elapsed text at once, then shows the worker's
            // title and message. The success/error pair is turned into an exception so a single
            // catch handles both kinds of failure.
            var (success, error) = await ProcessWorkerService.RunBatchAsync("imageocr", imagePaths, outputPath, overwriteExisting, (title, message) =>
            {
                UpdateWorkflowDurationText(false, false);
                SetWorkflowState(ToolWorkflowState.Processing, title, message);
            });
            if (!success)
            {
                throw new InvalidOperationException(error!);
            }

            CompletedOutputPath = outputPath;
            var resultMessage = TL("Searchable PDF complete");
            // Free-trial runs get the freemium result note on a second line.
            if (IsFreeTrial)
            {
                resultMessage += "\n" + FreemiumPolicy.BuildResultNote(FreemiumFeature.ImageOcr, new FreemiumDecision { IsPremium = false, RequiresBranding = true });
            }
            SetResult(resultMessage);
            // Stopping the timer writes the final "Completed in" text before the Success state is
            // shown.
            StopWorkflowTimer(true);
            SetWorkflowState(ToolWorkflowState.Success, TL("Searchable PDF created"), string.Empty);
        }
        catch (Exception ex)
        {
            // The exception text is appended to the localised prefix, and the result path is
            // cleared so no stale file is offered.
            var message = TL("We couldn't create the searchable optimized PDF:") + " " + ex.Message;
            _notifications.Error(message, "Error");
            CompletedOutputPath = string.Empty;
            SetValidation(message);
            StopWorkflowTimer(false);
            SetWorkflowState(ToolWorkflowState.Error, TL("Searchable PDF failed"), message);
        }
        finally
        {
            // The catch block normally stops the timer already. This covers any run that still
            // leaves the stopwatch running, so the loop cannot outlive the run.
            if (IsBusy && _workflowStopwatch.IsRunning)
            {
                StopWorkflowTimer(false);
            }

            IsBusy = false;
            // IsBusy only refreshes the commands and the editing flags, so the derived Can...
            // properties are raised here.
            RefreshFileState();
        }
    }

    private bool AddImageInternal(string path, bool notifyOnDuplicate = false)
    {
        // Paths are compared case-insensitively, so the same file picked with different casing
        // counts as a duplicate.
        var existing = Files.FirstOrDefault(file => string.Equals(file.FilePath, path, StringComparison.OrdinalIgnoreCase));
        if (existing != null)
        {
            SelectedFile = existing;
            // Raised explicitly so the view is told even when the existing file was already
            // selected and the setter returned early.
            OnPropertyChanged(nameof(SelectedFile));
            if (notifyOnDuplicate)
            {
                _notifications.Info(TL("That image is already in the queue."), "Information");
            }
            return false;
        }

        // AddedOrder is one past the highest at add time and is the value ResetOrder sorts by.
        var fileInfo = new ImageFileInfo(path)
        {
            AddedOrder = Files.Select(file => file.AddedOrder).DefaultIfEmpty().Max() + 1
        };

        Files.Add(fileInfo);
        // A new file becomes selected only when nothing is selected; later additions leave the
        // selection alone.
        SelectedFile ??= fileInfo;
        // Only the first file added while no suggestion exists sets the suggested folder.
        if (string.IsNullOrWhiteSpace(_suggestedOutputDirectory))
        {
            _suggestedOutputDirectory = Path.GetDirectoryName(path) ?? string.Empty;
        }
        // Any change to the queue invalidates a finished or failed result.
        ClearOcrOutcome();
        return true;
    }

    private void RefreshOrderNumbers()
    {
        // Order numbers are 1-based positions, assigned only when they differ from the current
        // value.
        for (var i = 0; i < Files.Count; i++)
        {
            var expected = i + 1;
            if (Files[i].OrderNumber != expected)
            {
                Files[i].OrderNumber = expected;
            }
        }
    }

    private void RefreshFileState()
    {
        HasFiles = Files.Count > 0;
        OnPropertyChanged(nameof(ImageCount));
        OnPropertyChanged(nameof(CreateActionLabel));
        OnPropertyChanged(nameof(CanCreatePdf));
        OnPropertyChanged(nameof(CanRetryLastImageOcr));
        OnPropertyChanged(nameof(HasWorkflowDuration));
        ExecuteImageOcrCommand.NotifyCanExecuteChanged();
        RetryImageOcrCommand.NotifyCanExecuteChanged();
        ChooseOutputLocationCommand.NotifyCanExecuteChanged();
    }

    private void RefreshQueueSummary()
    {
        if (Files.Count == 0)
        {
            TotalSizeFormatted = "0 B";
            QueueSummary = TL("No images selected.");
            return;
        }

        // Example: two images and one PDF give "3 file(s) ready for OCR and optimization (2
        // image(s), 1 PDF(s))", with TotalSizeFormatted built from the summed FileSizeBytes.
        var totalBytes = 0L;
        foreach (var file in Files)
        {
            totalBytes += file.FileSizeBytes;
        }

        TotalSizeFormatted = PdfFileInfo.FormatFileSize(totalBytes);
        var pdfCount = Files.Count(file => file.IsPdf);
        var imageCount = Files.Count - pdfCount;
        QueueSummary = string.Format(TL("{0} file(s) ready for OCR and optimization ({1} image(s), {2} PDF(s))."), Files.Count, imageCount, pdfCount);
    }

    private void RefreshSelectedFile()
    {
        // A selection that is still in the queue is kept. Otherwise the first file takes over, or
        // null for an empty queue.
        if (_selectedFile != null && Files.Contains(_selectedFile))
        {
            return;
        }

        SelectedFile = Files.FirstOrDefault();
    }

    /// <summary>
    /// Returns the view to Idle and stops the elapsed-time loop. The stopwatch itself is not
    /// stopped here, only the loop that updates the text.
    /// </summary>
    private void ClearOcrOutcome()
    {
        ClearMessages();
        CompletedOutputPath = string.Empty;
        WorkflowState = ToolWorkflowState.Idle;
        WorkflowTitle = string.Empty;
        WorkflowMessage = string.Empty;
        WorkflowDurationText = string.Empty;
        StopWorkflowTimerLoop();
    }

    private void SetWorkflowState(ToolWorkflowState state, string title, string message)
    {
        WorkflowState = state;
        WorkflowTitle = title;
        WorkflowMessage = message;
    }

    private bool HasValidRetryPath()
    {
        if (string.IsNullOrWhiteSpace(_lastResolvedOutputPath))
        {
            return false;
        }

        var outputDirectory = Path.GetDirectoryName(_lastResolvedOutputPath);
        return !string.IsNullOrWhiteSpace(outputDirectory) && Directory.Exists(outputDirectory);
    }

    /// <summary>
    /// Prefers the folder of the last output, then the stored suggestion if that folder still
    /// exists, and otherwise returns null.
    /// </summary>
    private string? GetSuggestedOutputDirectory()
    {
        if (HasValidRetryPath())
        {
            return Path.GetDirectoryName(_lastResolvedOutputPath);
        }

        return Directory.Exists(_suggestedOutputDirectory) ? _suggestedOutputDirectory : null;
    }

    private void StartWorkflowTimer()
    {
        StopWorkflowTimerLoop();
        // Restart zeroes and starts the stopwatch, and the text is written at once so "Elapsed
        // 00:00" shows before the first tick.
        _workflowStopwatch.Restart();
        UpdateWorkflowDurationText(isFinal: false, success: false);

        var cancellation = new CancellationTokenSource();
        _workflowTimerCancellation = cancellation;
        // The loop is started without awaiting it; it ends only when this source is cancelled
        // through StopWorkflowTimerLoop.
        _ = RunWorkflowTimerAsync(cancellation.Token);
    }

    private void StopWorkflowTimer(bool success)
    {
        if (_workflowStopwatch.IsRunning)
        {
            _workflowStopwatch.Stop();
        }

        // Writes "Completed in" or "Stopped after" with the frozen elapsed time, then ends the
        // loop so no later tick overwrites it.
        UpdateWorkflowDurationText(isFinal: true, success: success);
        StopWorkflowTimerLoop();
    }

    private void StopWorkflowTimerLoop()
    {
        if (_workflowTimerCancellation == null)
        {
            return;
        }

        if (!_workflowTimerCancellation.IsCancellationRequested)
        {
            _workflowTimerCancellation.Cancel();
        }

        // The source is disposed and cleared after cancelling, so a second call returns at once.
        _workflowTimerCancellation.Dispose();
        _workflowTimerCancellation = null;
    }

    private async Task RunWorkflowTimerAsync(CancellationToken cancellationToken)
    {
        try
        {
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            // Cancellation makes WaitForNextTickAsync throw OperationCanceledException. That is
            // the normal way this loop ends, so the exception is swallowed.
            while (await timer.WaitForNextTickAsync(cancellationToken))
            {
                UpdateWorkflowDurationText(isFinal: false, success: false);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private void UpdateWorkflowDurationText(bool isFinal, bool success)
    {
        var elapsed = _workflowStopwatch.Elapsed;
        // Hours appear only from one hour up. Example: 75 s gives "01:15", and 3725 s gives
        // "01:02:05".
        var formatted = elapsed.TotalHours >= 1
            ? elapsed.ToString(@"hh\:mm\:ss")
            : elapsed.ToString(@"mm\:ss");

        WorkflowDurationText = isFinal
            ? (success ? string.Format(TL("Completed in {0}"), formatted) : string.Format(TL("Stopped after {0}"), formatted))
            : string.Format(TL("Elapsed {0}"), formatted);
    }
}
