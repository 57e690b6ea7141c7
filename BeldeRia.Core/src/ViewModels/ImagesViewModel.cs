/*
 * Keeps an ordered queue of image files that the user can add to, reorder, remove from or reset,
 * and turns it into one PDF by calling PdfService on a background task. Every change to Files goes
 * through a single CollectionChanged handler, which renumbers the items and refreshes counts, the
 * summary and the selection, so the commands only change the collection. Editing the queue also
 * clears the last outcome and returns the workflow to Idle. The three create commands share
 * validation, the save picker and CreatePdfAsync, which records the output path and folder that
 * retries and later picker suggestions reuse.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;
using BeldeRia.Core.Services;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

namespace BeldeRia.Core.ViewModels;

public partial class ImagesViewModel : ViewModelBase
{
    /// <summary>
    /// Name offered in the save dialog; if the user removes the extension, PickOutputPathAsync adds
    /// ".pdf" back.
    /// </summary>
    private const string DefaultOutputFileName = "images_output.pdf";

    private readonly PdfService _pdfService;
    private readonly INotificationService _notifications;
    private readonly IFilePickerService _filePickerService;
    private ImageFileInfo? _selectedFile;

    /// <summary>
    /// Set by CreatePdfAsync just before the conversion starts, so it holds the path even if that
    /// run fails. ClearImages resets it. HasValidRetryPath and GetSuggestedOutputDirectory read it.
    /// </summary>
    private string _lastResolvedOutputPath = string.Empty;
    /// <summary>
    /// Filled from the first added image's folder while empty, replaced by each attempted output
    /// folder, and emptied by ClearImages.
    /// </summary>
    private string _suggestedOutputDirectory = string.Empty;
    /// <summary>
    /// True only while CreatePdfAsync is converting; its finally block resets it so a thrown
    /// exception never leaves the commands disabled.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ExecuteImagesToPdfCommand))]
    [NotifyCanExecuteChangedFor(nameof(RetryImagesToPdfCommand))]
    [NotifyCanExecuteChangedFor(nameof(ChooseOutputLocationCommand))]
    [NotifyPropertyChangedFor(nameof(CanEditInputs))]
    [NotifyPropertyChangedFor(nameof(CanInteractWithQueue))]
    private bool _isBusy;

    [ObservableProperty]
    private bool _hasFiles;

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

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasWorkflowDuration))]
    private string _workflowDurationText = string.Empty;

    [ObservableProperty]
    private string _queueSummary = "No images selected.";

    [ObservableProperty]
    private string _totalSizeFormatted = "0 B";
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
    /// Checks on every read whether the last output folder still exists, but nothing raises a
    /// change when that folder disappears; the change is raised only when RefreshFileState runs.
    /// </summary>
    public bool CanRetryLastImagesToPdf => !IsBusy && Files.Count > 0 && HasValidRetryPath();
    public string FreePlanSummary => FreemiumPolicy.GetFreePlanSummary(FreemiumFeature.ImagesToPdf);
    public string PickActionLabel => TL("Select Images");
    public string QueueDescription => TL("Add images in the order you want them to appear in the output PDF.");
    public string EmptyStateTitle => TL("No images loaded");
    public string EmptyStateMessage => TL("Drag image files here, or browse to start building the PDF queue.");
    public string IdleActionSummary => TL("Standard mode creates a PDF from the image queue without OCR.");
    public string SuccessTitle => TL("PDF created");
    public string WorkflowKindLabel => "IMG";
    /// <summary>
    /// Keeps the model-side IsSelected flag on at most one item by clearing the previous item's
    /// flag before setting the new one.
    /// </summary>
    public ImageFileInfo? SelectedFile
    {
        get => _selectedFile;
        set
        {
            // Returns early for the same instance; otherwise the next step would clear IsSelected
            // on the item that stays selected.
            if (ReferenceEquals(_selectedFile, value))
                return;

            if (_selectedFile is not null)
                _selectedFile.IsSelected = false;

            if (SetProperty(ref _selectedFile, value) && _selectedFile is not null)
                _selectedFile.IsSelected = true;

            OnPropertyChanged(nameof(SelectedFileLabelDisplay));
            OnPropertyChanged(nameof(SelectedFileDetailsDisplay));
        }
    }
    public string SelectedFileLabelDisplay => SelectedFile?.FileName ?? TL("Select an image from the queue.");
    public string SelectedFileDetailsDisplay => SelectedFile?.FilePath ?? TL("The selected image details will appear here.");

    /// <summary>
    /// Example: with three queued images this yields the translated "Create PDF from {0} Images"
    /// with 3 filled in.
    /// </summary>
    public string CreateActionLabel => ImageCount switch
    {
        0 => TL("Create PDF"),
        1 => TL("Create PDF from 1 Image"),
        _ => string.Format(TL("Create PDF from {0} Images"), ImageCount)
    };

    protected override void OnLicenseChanged()
    {
        OnPropertyChanged(nameof(FreePlanSummary));
    }

    /// <summary>
    /// Raises changes for every text computed through TL. The stored workflow strings are passed
    /// through TT because they hold text rather than being recomputed.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        RefreshQueueSummary();
        OnPropertyChanged(nameof(PickActionLabel));
        OnPropertyChanged(nameof(QueueDescription));
        OnPropertyChanged(nameof(EmptyStateTitle));
        OnPropertyChanged(nameof(EmptyStateMessage));
        OnPropertyChanged(nameof(IdleActionSummary));
        OnPropertyChanged(nameof(SuccessTitle));
        OnPropertyChanged(nameof(CreateActionLabel));
        OnPropertyChanged(nameof(FreePlanSummary));
        OnPropertyChanged(nameof(SelectedFileLabelDisplay));
        OnPropertyChanged(nameof(SelectedFileDetailsDisplay));
        WorkflowTitle = TT(WorkflowTitle);
        WorkflowMessage = TT(WorkflowMessage);
        WorkflowDurationText = TT(WorkflowDurationText);
    }
    public ImagesViewModel(PdfService pdfService, INotificationService notifications, IFilePickerService filePickerService)
    {
        _pdfService = pdfService;
        _notifications = notifications;
        _filePickerService = filePickerService;
        Files = [];
        // Single point where queue edits update derived state. Numbers are set first, then counts
        // and command availability, the summary and finally the fallback selection.
        Files.CollectionChanged += (_, _) =>
        {
            RefreshOrderNumbers();
            RefreshFileState();
            RefreshQueueSummary();
            RefreshSelectedFile();
        };

        // Runs once here because CollectionChanged does not fire for the initial empty collection.
        RefreshQueueSummary();
    }

    /// <summary>
    /// Opens the native file picker so the user can select image files to add to the PDF output.
    /// </summary>
    [RelayCommand]
    private async Task PickImagesAsync()
    {
        var selectedPaths = await _filePickerService.PickImageFilesAsync();

        // An empty result means the picker was cancelled, so nothing changes.
        if (selectedPaths.Count == 0)
            return;

        // Duplicates are re-selected rather than added. They are counted so the user sees one
        // combined notice instead of one per file.
        var duplicateCount = 0;
        foreach (var selectedPath in selectedPaths)
        {
            if (!AddImageInternal(selectedPath))
                duplicateCount++;
        }

        if (duplicateCount == 1)
            _notifications.Info(TL("1 image was already in the queue."), "Information");
        else if (duplicateCount > 1)
            _notifications.Info(string.Format(TL("{0} images were already in the queue."), duplicateCount), "Information");
    }

    /// <summary>
    /// Adds an image to the queue from a file-picker selection or an external drop action.
    /// </summary>
    [RelayCommand]
    public Task AddImage(string? path)
    {
        // Passes true so a single dropped duplicate is reported at once; the added/duplicate
        // result is not used here.
        AddImageInternal(path, true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Removes the specified image entry from the tracked queue.
    /// </summary>
    [RelayCommand]
    private void RemoveImage(ImageFileInfo? file)
    {
        // The index is captured before removal so the selection can move to the item that slides
        // into that slot. Remove triggers RefreshSelectedFile, which picks the first item, and the
        // code below then overrides that choice.
        var removedIndex = Files.IndexOf(file!);
        var removedSelectedFile = ReferenceEquals(SelectedFile, file);
        Files.Remove(file!);
        ClearImagesOutcome();
        if (!removedSelectedFile)
            return;

        if (Files.Count == 0)
        {
            SelectedFile = null;
            return;
        }

        // Example: removing the selected last item of three leaves two items, Clamp(2, 0, 1) gives
        // 1, and the new last item is selected.
        var nextIndex = Math.Clamp(removedIndex, 0, Files.Count - 1);
        SelectedFile = Files[nextIndex];
    }

    /// <summary>
    /// Removes every queued image entry.
    /// </summary>
    [RelayCommand]
    private void ClearImages()
    {
        Files.Clear();
        SelectedFile = null;
        // Forgets the retry target and the suggested folder so the next save dialog does not start
        // in a folder that belonged to the cleared queue.
        _lastResolvedOutputPath = string.Empty;
        _suggestedOutputDirectory = string.Empty;
        ClearImagesOutcome();
    }

    [RelayCommand]
    private void ResetOrder()
    {
        // OrderBy is stable, so items with equal AddedOrder keep their current relative order.
        var orderedFiles = Files.OrderBy(file => file.AddedOrder).ToList();

        // Moves items into place one position at a time, and each Move fires CollectionChanged.
        // Example: [C(3), A(1), B(2)] becomes [A, C, B] and then [A, B, C].
        for (int targetIndex = 0; targetIndex < orderedFiles.Count; targetIndex++)
        {
            var sourceIndex = Files.IndexOf(orderedFiles[targetIndex]);

            if (sourceIndex != targetIndex)
                Files.Move(sourceIndex, targetIndex);
        }

        if (SelectedFile is null)
            SelectedFile = Files.FirstOrDefault();

        ClearImagesOutcome();
    }

    /// <summary>
    /// Asks where the combined PDF should be saved and then writes the queued images into a single PDF document.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCreatePdf))]
    public async Task ExecuteImagesToPdf()
    {
        // Always asks for a location, unlike RetryImagesToPdf.
        if (!ValidateInputs())
            return;

        var outputPath = await PickOutputPathAsync();

        if (string.IsNullOrWhiteSpace(outputPath))
            return;

        await CreatePdfAsync(outputPath);
    }

    /// <summary>
    /// Retries image-to-PDF generation using the last known output location.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRetryLastImagesToPdf))]
    public async Task RetryImagesToPdf()
    {
        if (!ValidateInputs())
            return;

        // The saved folder can vanish after CanExecute was evaluated, so this falls back to asking
        // for a new location.
        if (!HasValidRetryPath())
        {
            var outputPath = await PickOutputPathAsync();

            if (string.IsNullOrWhiteSpace(outputPath))
                return;

            await CreatePdfAsync(outputPath);
            return;
        }

        // Reuses the exact previous path; CreatePdfAsync detects that the file exists and passes
        // the overwrite flag.
        await CreatePdfAsync(_lastResolvedOutputPath);
    }

    /// <summary>
    /// Lets the user pick a new output location, then generates the PDF there.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCreatePdf))]
    public async Task ChooseOutputLocation()
    {
        if (!ValidateInputs())
            return;

        var outputPath = await PickOutputPathAsync();

        if (string.IsNullOrWhiteSpace(outputPath))
            return;

        await CreatePdfAsync(outputPath);
    }

    [RelayCommand]
    public void ResetImagesState()
    {
        ClearImagesOutcome();
    }

    [RelayCommand]
    private void MoveImageUp(ImageFileInfo? file)
    {
        // Does nothing for the first item; a successful move keeps the moved item selected.
        if (file is null) return;
        var index = Files.IndexOf(file);
        if (index > 0)
        {
            MoveFile(index, index - 1);
            SelectedFile = file;
        }
    }

    [RelayCommand]
    private void MoveImageDown(ImageFileInfo? file)
    {
        if (file is null) return;
        var index = Files.IndexOf(file);
        // index >= 0 ignores an item that is no longer in the queue.
        if (index >= 0 && index < Files.Count - 1)
        {
            MoveFile(index, index + 1);
            SelectedFile = file;
        }
    }

    /// <summary>
    /// Moves an image between two queue positions.
    /// </summary>
    public void MoveFile(int oldIndex, int newIndex)
    {
        // Out-of-range or identical indexes are ignored silently, so callers such as drag-and-drop
        // need no bounds checks.
        if (oldIndex < 0 || oldIndex >= Files.Count ||
            newIndex < 0 || newIndex >= Files.Count ||
            oldIndex == newIndex)
            return;

        Files.Move(oldIndex, newIndex);
        ClearImagesOutcome();
    }
    /// <summary>
    /// Reports each failure three ways: a notification, a validation message and an Error workflow
    /// state. The Error state stays until the queue changes or the state is reset.
    /// </summary>
    private bool ValidateInputs()
    {
        if (Files.Count == 0)
        {
            var message = TL("Please select at least one image file.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, GetFailureTitle(), message);
            return false;
        }

        // Rejects any queued item whose IsPdf is true.
        if (Files.Any(file => file.IsPdf))
        {
            var message = TL("PDF inputs are not supported in Image to PDF. Use Searchable PDF for scanned PDF files.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, GetFailureTitle(), message);
            return false;
        }

        return true;
    }

    private async Task<string?> PickOutputPathAsync()
    {
        var outputPath = await _filePickerService.PickSavePdfFileAsync(
            DefaultOutputFileName,
            GetSuggestedOutputDirectory(),
            TL("Save PDF from Images"));

        if (string.IsNullOrWhiteSpace(outputPath))
            return null;

        // Adds the extension only when it is missing, ignoring case: "report" becomes "report.pdf"
        // and "Scan.PDF" is kept as it is.
        return outputPath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? outputPath : $"{outputPath}.pdf";
    }

    /// <summary>
    /// Common PDF creation logic shared by ExecuteImagesToPdf, RetryImagesToPdf, and ChooseOutputLocation.
    /// </summary>
    private async Task CreatePdfAsync(string outputPath)
    {
        // Checked before any state changes, which matters most on retry, where the remembered
        // folder may have been deleted or unmounted.
        var outputDirectory = Path.GetDirectoryName(outputPath);
        if (string.IsNullOrWhiteSpace(outputDirectory) || !Directory.Exists(outputDirectory))
        {
            var message = TL("The selected save location is no longer available.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, GetFailureTitle(), message);
            return;
        }

        try
        {
            // Paths are copied into a list on the UI thread so the background task never reads the
            // observable collection.
            var imagePaths = Files.Select(file => file.FilePath).ToList();
            var overwriteExisting = File.Exists(outputPath);
            // Remembered before converting so a failed run can still be retried to the same
            // location.
            _lastResolvedOutputPath = outputPath;
            _suggestedOutputDirectory = outputDirectory;
            IsBusy = true;
            // Clears the previous outcome first so the Processing state does not show an older
            // result or duration.
            ClearImagesOutcome();
            SetWorkflowState(
                ToolWorkflowState.Processing,
                TL("Creating PDF..."),
                TL("Combining the queued images into a single PDF."));
            // Let the UI paint the processing state before heavy work starts.
            await Task.Yield();

            // ── Run CPU-bound work off the UI thread ──
            await Task.Run(() => _pdfService.ImagesToPdf(imagePaths, outputPath, overwriteExisting));

            CompletedOutputPath = outputPath;
            var finalMessage = TL("Images to PDF complete");
            // Free-trial users get the plan note on a new line after the completion text.
            if (IsFreeTrial)
                finalMessage += "\n" + FreemiumPolicy.BuildResultNote(FreemiumFeature.ImagesToPdf,
                    new FreemiumDecision { IsPremium = false, RequiresBranding = true });
            SetResult(finalMessage);
            // The success state has an empty message because the result text is delivered through
            // SetResult.
            SetWorkflowState(ToolWorkflowState.Success, SuccessTitle, string.Empty);
        }
        catch (Exception ex)
        {
            // Appends the exception's own message so the user sees the underlying cause.
            var message = TL("We couldn't create the PDF:") + " " + ex.Message;
            _notifications.Error(message, "Error");
            CompletedOutputPath = string.Empty;
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, GetFailureTitle(), message);
        }
        finally
        {
            // RefreshFileState re-raises CanExecute for all three commands, which matters because
            // retry may have just become available once _lastResolvedOutputPath was set.
            IsBusy = false;
            RefreshFileState();
        }
    }

    /// <summary>
    /// Adds a validated image file to the queue when it is not already present.
    /// </summary>
    private bool AddImageInternal(string? path, bool notifyOnDuplicate = false)
    {
        // Duplicates are matched by full path, ignoring case; a match selects the existing item
        // instead of adding a second copy.
        var existingItem = Files.FirstOrDefault(file =>
            string.Equals(file.FilePath, path, StringComparison.OrdinalIgnoreCase));

        if (existingItem is not null)
        {
            SelectedFile = existingItem;
            OnPropertyChanged(nameof(SelectedFile));
            if (notifyOnDuplicate)
                _notifications.Info(TL("That image is already in the queue."), "Information");
            return false;
        }

        // AddedOrder is one past the highest in the queue, which ResetOrder later uses to
        // restore the order in which items were added.
        var fileInfo = new ImageFileInfo(path!)
        {
            AddedOrder = Files.Select(file => file.AddedOrder).DefaultIfEmpty().Max() + 1
        };

        Files.Add(fileInfo);
        // Selects the new item only when nothing is selected, so a batch add keeps the current
        // selection.
        SelectedFile ??= fileInfo;

        // The first image's folder becomes the default save folder until an output path replaces
        // it.
        if (string.IsNullOrWhiteSpace(_suggestedOutputDirectory))
            _suggestedOutputDirectory = Path.GetDirectoryName(path!) ?? string.Empty;
        ClearImagesOutcome();
        return true;
    }

    /// <summary>
    /// Keeps the displayed queue order numbers aligned with the current collection order.
    /// </summary>
    private void RefreshOrderNumbers()
    {
        // Only items whose displayed number differs are written, so an unchanged position gets no
        // update.
        for (var i = 0; i < Files.Count; i++)
        {
            var expectedOrder = i + 1;
            if (Files[i].OrderNumber != expectedOrder)
                Files[i].OrderNumber = expectedOrder;
        }
    }

    /// <summary>
    /// Refreshes queue-derived state and raises the related action button notifications.
    /// </summary>
    private void RefreshFileState()
    {
        // Raises the computed properties and command states that depend on the queue count, since
        // they have no backing fields to notify on their own.
        HasFiles = Files.Count > 0;
        OnPropertyChanged(nameof(ImageCount));
        OnPropertyChanged(nameof(CreateActionLabel));
        OnPropertyChanged(nameof(CanCreatePdf));
        OnPropertyChanged(nameof(CanRetryLastImagesToPdf));
        OnPropertyChanged(nameof(HasWorkflowDuration));

        ExecuteImagesToPdfCommand.NotifyCanExecuteChanged();
        RetryImagesToPdfCommand.NotifyCanExecuteChanged();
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

        // Sums the byte sizes of all queued files and formats the total through
        // PdfFileInfo.FormatFileSize.
        long totalBytes = 0;
        foreach (var file in Files)
            totalBytes += file.FileSizeBytes;

        TotalSizeFormatted = PdfFileInfo.FormatFileSize(totalBytes);
        QueueSummary = string.Format(TL("{0} image(s) ready for PDF export."), Files.Count);
    }

    private void RefreshSelectedFile()
    {
        // Keeps the selection if it is still queued; otherwise selects the first item, or null
        // when the queue is empty.
        if (SelectedFile is not null && Files.Contains(SelectedFile))
            return;

        SelectedFile = Files.FirstOrDefault();
    }

    /// <summary>
    /// Returns the workflow to Idle and clears every outcome field; almost every queue edit calls
    /// this so a stale result is never shown against a changed queue.
    /// </summary>
    private void ClearImagesOutcome()
    {
        ClearMessages();
        CompletedOutputPath = string.Empty;
        WorkflowState = ToolWorkflowState.Idle;
        WorkflowTitle = string.Empty;
        WorkflowMessage = string.Empty;
        WorkflowDurationText = string.Empty;
    }

    private void SetWorkflowState(ToolWorkflowState state, string title, string message)
    {
        WorkflowState = state;
        WorkflowTitle = title;
        WorkflowMessage = message;
    }

    /// <summary>
    /// Checks only that the folder of the last path still exists; the file itself may be absent,
    /// and then it is simply created.
    /// </summary>
    private bool HasValidRetryPath()
    {
        if (string.IsNullOrWhiteSpace(_lastResolvedOutputPath))
            return false;

        var directory = Path.GetDirectoryName(_lastResolvedOutputPath);
        return !string.IsNullOrWhiteSpace(directory) && Directory.Exists(directory);
    }

    /// <summary>
    /// Prefers the last output folder, then the remembered input folder if it still exists, and
    /// otherwise returns null so the picker uses its own default.
    /// </summary>
    private string? GetSuggestedOutputDirectory()
    {
        if (HasValidRetryPath())
            return Path.GetDirectoryName(_lastResolvedOutputPath);

        if (!Directory.Exists(_suggestedOutputDirectory))
            return null;

        return _suggestedOutputDirectory;
    }

    private string GetFailureTitle() => TL("Images to PDF failed");
}
