/*
 * Loads the page count of a chosen PDF and checks the start page, the start number and the
 * free-plan limits. It then asks for a save path and writes a numbered copy on a background
 * thread, showing the outcome as a workflow state (Idle, Processing, Success or Error) with a
 * title and a message. Changing any option clears the last outcome back to Idle. The last resolved
 * output path is kept so that retry can write the same file again while its folder still exists.
 * Position and alignment are held as displayed labels, but they are always mapped to the keys
 * "Top"/"Bottom" and "Left"/"Center"/"Right" before they reach PdfService.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Services;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;

namespace BeldeRia.Core.ViewModels
{
    public partial class PageNumberViewModel : ViewModelBase
    {
        /// <summary>
        /// Added before the input file name to suggest a save name, so "report.pdf" is offered as
        /// "numbered_report.pdf".
        /// </summary>
        private const string DefaultOutputPrefix = "numbered_";
        private readonly PdfService _pdfService;
        private readonly INotificationService _notifications;
        private readonly IFilePickerService _filePickerService;
        /// <summary>
        /// Set only after AddPageNumbersAsync has confirmed the output folder exists. Retry and the
        /// suggested folder both read it. SelectFile does not reset it, so a retry after picking
        /// another file still targets the last written path.
        /// </summary>
        private string _lastResolvedOutputPath = string.Empty;
        /// <summary>
        /// Starts as the folder of the selected input and is replaced by the folder of each
        /// attempted output. GetSuggestedOutputDirectory uses it when there is no usable retry
        /// path.
        /// </summary>
        private string _suggestedOutputDirectory = string.Empty;

        /// <summary>
        /// RefreshChoices fills both lists with displayed labels, and clears and refills them
        /// whenever the language changes.
        /// </summary>
        public ObservableCollection<string> Positions { get; } = new();
        public ObservableCollection<string> Alignments { get; } = new();

        [ObservableProperty]
        private PdfFileInfo? _selectedFile;

        [ObservableProperty]
        private string _inputPath = string.Empty;

        /// <summary>
        /// The literal default is mapped to its displayed form by RefreshChoices during
        /// construction.
        /// </summary>
        [ObservableProperty]
        private string _selectedPosition = "Bottom";

        [ObservableProperty]
        private string _selectedAlignment = "Center";
        [ObservableProperty]
        private string _startPageText = "1";
        [ObservableProperty]
        private string _startNumberText = "1";

        /// <summary>
        /// Busy state drives the CanExecute of the three commands and the CanEditInputs flag, so
        /// the options are locked while a write runs.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ExecuteAddPageNumbersCommand))]
        [NotifyCanExecuteChangedFor(nameof(RetryAddPageNumbersCommand))]
        [NotifyCanExecuteChangedFor(nameof(ChooseOutputLocationCommand))]
        [NotifyPropertyChangedFor(nameof(CanEditInputs))]
        private bool _isBusy = false;

        [ObservableProperty]
        private string _completedOutputPath = string.Empty;

        /// <summary>
        /// Each change raises the four Is*State flags, so a view can switch panels from boolean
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

        public PageNumberViewModel(
            PdfService pdfService,
            INotificationService notifications,
            IFilePickerService filePickerService)
        {
            _pdfService = pdfService;
            _notifications = notifications;
            _filePickerService = filePickerService;
            // Runs before any binding so that both lists are filled and the literal defaults
            // become displayed labels.
            RefreshChoices();
        }

        public bool CanEditInputs => !IsBusy;
        public bool IsIdleState => WorkflowState == ToolWorkflowState.Idle;
        public bool IsProcessingState => WorkflowState == ToolWorkflowState.Processing;
        public bool IsSuccessState => WorkflowState == ToolWorkflowState.Success;
        public bool IsErrorState => WorkflowState == ToolWorkflowState.Error;
        public bool HasSelectedFile => SelectedFile is not null;
        public bool CanAddPageNumbers => !IsBusy && SelectedFile is not null;
        /// <summary>
        /// Checks the disk each time it is read. Because a folder can disappear without any
        /// property changing, the command state refreshes only when NotifyActionStateChanged runs.
        /// </summary>
        public bool CanRetryLastPageNumbers => !IsBusy && SelectedFile is not null && HasValidRetryPath();
        public string PlacementSummary => $"{SelectedPosition} / {SelectedAlignment}";
        public string FreePlanSummary => FreemiumPolicy.GetFreePlanSummary(FreemiumFeature.PageNumbering);
        public string SelectedFileDisplay => SelectedFile?.FileName ?? TL("Not selected");

        protected override void OnLanguageChanged()
        {
            // Choices are rebuilt first so the current selections are re-mapped onto the new
            // labels before the derived strings are raised again.
            RefreshChoices();
            OnPropertyChanged(nameof(PlacementSummary));
            OnPropertyChanged(nameof(FreePlanSummary));
            OnPropertyChanged(nameof(SelectedFileDisplay));
            WorkflowTitle = TT(WorkflowTitle);
            WorkflowMessage = TT(WorkflowMessage);
        }

        [RelayCommand]
        private async Task PickInputFileAsync()
        {
            var filePath = await _filePickerService.PickPdfFileAsync();
            // A cancelled picker gives an empty or null path and leaves all state unchanged.
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                await SelectFile(filePath);
            }
        }

        [RelayCommand]
        public async Task SelectFile(string path)
        {
            try
            {
                // InputPath is set before the page count is read, so after a failure it still
                // holds the rejected path while SelectedFile is null.
                InputPath = path;
                // The page count is read on the thread pool. Any exception it throws is caught
                // below and reported as an Error state.
                var pageCount = await Task.Run(() => _pdfService.GetPageCount(path));
                SelectedFile = new PdfFileInfo(path, pageCount);
                // Saving defaults to the folder of the input PDF, and retry no longer writes to the
                // previous file's output.
                _suggestedOutputDirectory = Path.GetDirectoryName(path) ?? string.Empty;
                _lastResolvedOutputPath = string.Empty;
                ClearPageNumberOutcome();
                NotifyActionStateChanged();
            }
            catch (Exception ex)
            {
                SelectedFile = null;
                NotifyActionStateChanged();
                var message = $"{TL("We couldn't load that PDF:")} {ex.Message}";
                _notifications.Error(message, "Error");
                SetValidation(message);
                SetWorkflowState(ToolWorkflowState.Error, TL("Open file failed"), message);
            }
        }

        [RelayCommand(CanExecute = nameof(CanAddPageNumbers))]
        public async Task ExecuteAddPageNumbers()
        {
            // Validation runs first, so bad input never opens the save dialog.
            if (!ValidateInputs(out var startPage, out var startNumber))
            {
                return;
            }

            var outputPath = await PickOutputPathAsync();
            // An empty path means the dialog was cancelled, so the method returns without changing
            // state.
            if (string.IsNullOrWhiteSpace(outputPath))
            {
                return;
            }

            await AddPageNumbersAsync(outputPath, startPage, startNumber);
        }

        [RelayCommand(CanExecute = nameof(CanRetryLastPageNumbers))]
        public async Task RetryAddPageNumbers()
        {
            if (!ValidateInputs(out var startPage, out var startNumber))
            {
                return;
            }

            // If the remembered folder is gone, retry falls back to asking for a new location.
            // Otherwise it writes the same path again, which then counts as an overwrite.
            if (!HasValidRetryPath())
            {
                var retryPath = await PickOutputPathAsync();
                if (string.IsNullOrWhiteSpace(retryPath))
                {
                    return;
                }

                await AddPageNumbersAsync(retryPath, startPage, startNumber);
                return;
            }

            await AddPageNumbersAsync(_lastResolvedOutputPath, startPage, startNumber);
        }

        [RelayCommand(CanExecute = nameof(CanAddPageNumbers))]
        public async Task ChooseOutputLocation()
        {
            // Follows the same validate, pick and write sequence as ExecuteAddPageNumbers.
            if (!ValidateInputs(out var startPage, out var startNumber))
            {
                return;
            }

            var outputPath = await PickOutputPathAsync();
            if (string.IsNullOrWhiteSpace(outputPath))
            {
                return;
            }

            await AddPageNumbersAsync(outputPath, startPage, startNumber);
        }

        [RelayCommand]
        public void ResetPageNumberState()
        {
            ClearPageNumberOutcome();
        }

        /// <summary>
        /// Checks run in a fixed order. The first failure sends a notification, sets validation
        /// text and an Error state, and returns false. The out values are meaningful only when the
        /// result is true: "0" parses but fails the minimum of 1, and "abc" fails to parse.
        /// </summary>
        private bool ValidateInputs(out int startPage, out int startNumber)
        {
            startPage = 0;
            startNumber = 0;

            if (string.IsNullOrWhiteSpace(InputPath) || !File.Exists(InputPath))
            {
                var message = TL("Please select a PDF file.");
                _notifications.Info(message, "Information");
                SetValidation(message);
                SetWorkflowState(ToolWorkflowState.Error, TL("Page numbering failed"), message);
                return false;
            }

            if (!int.TryParse(StartPageText, out startPage) || startPage < 1)
            {
                var message = TL("Start page must be a number greater than or equal to 1.");
                _notifications.Info(message, "Information");
                SetValidation(message);
                SetWorkflowState(ToolWorkflowState.Error, TL("Page numbering failed"), message);
                return false;
            }

            if (!int.TryParse(StartNumberText, out startNumber) || startNumber < 1)
            {
                var message = TL("Start number must be a number greater than or equal to 1.");
                _notifications.Info(message, "Information");
                SetValidation(message);
                SetWorkflowState(ToolWorkflowState.Error, TL("Page numbering failed"), message);
                return false;
            }

            // The free-plan check runs last and receives the page count, which is null when no
            // file is loaded.
            var freeDecision = FreemiumPolicy.EvaluatePdfInput(FreemiumFeature.PageNumbering, InputPath, SelectedFile?.PageCount);
            if (!freeDecision.IsAllowed)
            {
                _notifications.Info(freeDecision.UserMessage, "Information");
                SetValidation(freeDecision.UserMessage);
                SetWorkflowState(ToolWorkflowState.Error, TL("Trial limit reached"), freeDecision.UserMessage);
                return false;
            }

            return true;
        }

        private async Task<string?> PickOutputPathAsync()
        {
            var suggestedFileName = DefaultOutputPrefix + Path.GetFileName(InputPath);
            var outputPath = await _filePickerService.PickSavePdfFileAsync(
                suggestedFileName,
                GetSuggestedOutputDirectory(),
                TL("Save Numbered PDF"));
            // Returns null both for a cancelled dialog and for an empty result, and callers treat
            // either as a cancel.
            if (string.IsNullOrWhiteSpace(outputPath))
            {
                return null;
            }

            // "out" becomes "out.pdf", while "A.PDF" is kept as is because the check ignores case.
            return EnsurePdfExtension(outputPath);
        }

        private async Task AddPageNumbersAsync(string outputPath, int startPage, int startNumber)
        {
            // Checked again here because a retry path can point to a folder that has since been
            // removed. A path with no directory part also fails this check.
            var outputDirectory = Path.GetDirectoryName(outputPath);
            if (string.IsNullOrWhiteSpace(outputDirectory) || !Directory.Exists(outputDirectory))
            {
                var message = TL("The selected save location is no longer available.");
                _notifications.Info(message, "Information");
                SetValidation(message);
                SetWorkflowState(ToolWorkflowState.Error, TL("Page numbering failed"), message);
                return;
            }

            try
            {
                // Whether the file already exists is captured before the write and passed to the
                // service as the overwrite flag.
                var overwriteExisting = File.Exists(outputPath);
                // Remembered before writing, so a failed write still leaves this path as the retry
                // target.
                _lastResolvedOutputPath = outputPath;
                _suggestedOutputDirectory = outputDirectory;
                // Busy is set first so the commands are disabled. The old outcome is then cleared
                // before the Processing state is shown.
                IsBusy = true;
                ClearPageNumberOutcome();
                SetWorkflowState(ToolWorkflowState.Processing, TL("Adding page numbers..."), TL("Writing a new PDF copy with page numbers applied."));
                // Yielding lets the UI show the Processing state before the background work
                // starts.
                await Task.Yield();

                // The displayed labels are normalized so PdfService only ever receives the fixed
                // keys.
                await Task.Run(() => _pdfService.AddPageNumbers(
                    InputPath,
                    outputPath,
                    NormalizePosition(SelectedPosition),
                    NormalizeAlignment(SelectedAlignment),
                    startPage,
                    startNumber,
                    overwriteExisting));

                var result = $"{TL("Operation completed successfully.")}\n{TL("Saved to")} {outputPath}";
                // The free-plan check is evaluated again to build a note. The note is appended to
                // the success text only when it is not blank.
                var resultNote = FreemiumPolicy.BuildResultNote(
                    FreemiumFeature.PageNumbering,
                    FreemiumPolicy.EvaluatePdfInput(FreemiumFeature.PageNumbering, InputPath, SelectedFile?.PageCount));
                if (!string.IsNullOrWhiteSpace(resultNote))
                {
                    result = $"{result}\n{resultNote}";
                }

                // The Success state carries an empty message, and the full result text goes
                // through SetResult instead.
                CompletedOutputPath = outputPath;
                SetResult(result);
                SetWorkflowState(ToolWorkflowState.Success, TL("Page numbering complete"), string.Empty);
            }
            catch (Exception ex)
            {
                var message = $"{TL("We couldn't add page numbers:")} {ex.Message}";
                _notifications.Error(message, "Error");
                CompletedOutputPath = string.Empty;
                SetValidation(message);
                SetWorkflowState(ToolWorkflowState.Error, TL("Page numbering failed"), message);
            }
            finally
            {
                // Always runs, so busy is cleared even after a failure. Retry can then become
                // available again now that the last resolved path has changed.
                IsBusy = false;
                NotifyActionStateChanged();
            }
        }

        /// <summary>
        /// Clears the outcome so an old success never describes other settings. Because
        /// RefreshChoices reassigns this value, a language switch that changes the label also
        /// clears the outcome.
        /// </summary>
        partial void OnSelectedPositionChanged(string value)
        {
            OnPropertyChanged(nameof(PlacementSummary));
            ClearPageNumberOutcome();
        }

        partial void OnSelectedAlignmentChanged(string value)
        {
            OnPropertyChanged(nameof(PlacementSummary));
            ClearPageNumberOutcome();
        }

        partial void OnStartPageTextChanged(string value)
        {
            ClearPageNumberOutcome();
        }

        partial void OnStartNumberTextChanged(string value)
        {
            ClearPageNumberOutcome();
        }

        /// <summary>
        /// Only the display name is refreshed here. Command availability is updated separately
        /// through NotifyActionStateChanged.
        /// </summary>
        partial void OnSelectedFileChanged(PdfFileInfo? value)
        {
            OnPropertyChanged(nameof(SelectedFileDisplay));
        }

        /// <summary>
        /// Returns the screen to Idle with an empty title, message and completed path.
        /// </summary>
        private void ClearPageNumberOutcome()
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
        /// Needed because the CanAdd and CanRetry values depend on SelectedFile and the retry path,
        /// which do not raise these notifications by themselves.
        /// </summary>
        private void NotifyActionStateChanged()
        {
            OnPropertyChanged(nameof(HasSelectedFile));
            OnPropertyChanged(nameof(CanAddPageNumbers));
            OnPropertyChanged(nameof(CanRetryLastPageNumbers));
            ExecuteAddPageNumbersCommand.NotifyCanExecuteChanged();
            RetryAddPageNumbersCommand.NotifyCanExecuteChanged();
            ChooseOutputLocationCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Valid only when a path was remembered and its folder exists now. The file itself does
        /// not need to exist.
        /// </summary>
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
        /// Prefers the folder of the last output if it still exists, then the stored folder, and
        /// otherwise returns null. An empty stored folder fails Directory.Exists and so also gives
        /// null.
        /// </summary>
        private string? GetSuggestedOutputDirectory()
        {
            if (HasValidRetryPath())
            {
                return Path.GetDirectoryName(_lastResolvedOutputPath);
            }

            if (!Directory.Exists(_suggestedOutputDirectory))
            {
                return null;
            }

            return _suggestedOutputDirectory;
        }

        private static string EnsurePdfExtension(string path)
        {
            return path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? path : path + ".pdf";
        }

        /// <summary>
        /// The selections are normalized before the lists are cleared, so they can be mapped onto
        /// the new labels; TT first turns a label of the previous language into the current one.
        /// Unknown values fall back to Bottom and Center.
        /// </summary>
        private void RefreshChoices()
        {
            var normalizedPosition = NormalizePosition(TT(SelectedPosition));
            var normalizedAlignment = NormalizeAlignment(TT(SelectedAlignment));

            Positions.Clear();
            Positions.Add(TL("Top"));
            Positions.Add(TL("Bottom"));

            Alignments.Clear();
            Alignments.Add(TL("Left"));
            Alignments.Add(TL("Center"));
            Alignments.Add(TL("Right"));

            SelectedPosition = normalizedPosition == "Top" ? TL("Top") : TL("Bottom");
            SelectedAlignment = normalizedAlignment switch
            {
                "Left" => TL("Left"),
                "Right" => TL("Right"),
                _ => TL("Center")
            };
        }

        /// <summary>
        /// Accepts either the TL label or the English word, ignoring case, so "top" becomes "Top".
        /// Anything else, including an empty string, becomes "Bottom".
        /// </summary>
        private string NormalizePosition(string value)
        {
            return string.Equals(value, TL("Top"), StringComparison.OrdinalIgnoreCase) || string.Equals(value, "Top", StringComparison.OrdinalIgnoreCase)
                ? "Top"
                : "Bottom";
        }

        /// <summary>
        /// Matches the same way as NormalizePosition, checking Left before Right. Any other value,
        /// including an empty string, becomes "Center".
        /// </summary>
        private string NormalizeAlignment(string value)
        {
            if (string.Equals(value, TL("Left"), StringComparison.OrdinalIgnoreCase) || string.Equals(value, "Left", StringComparison.OrdinalIgnoreCase))
            {
                return "Left";
            }

            if (string.Equals(value, TL("Right"), StringComparison.OrdinalIgnoreCase) || string.Equals(value, "Right", StringComparison.OrdinalIgnoreCase))
            {
                return "Right";
            }

            return "Center";
        }
    }
}
