/*
 * Drives the screen that adds or removes a PDF password. Picking a file loads its page count, and
 * then ValidateInputs checks the input path, the password and the trial rules before any save
 * dialog opens. RunSecurityAsync then has PdfService write a new copy on a worker thread.
 * WorkflowState, WorkflowTitle and WorkflowMessage carry the Idle, Processing, Success or Error
 * outcome, while IsBusy and NotifyActionStateChanged keep the three run commands enabled or
 * disabled to match. The last output path is remembered so a retry can reuse it without asking.
 * The mode is stored as display text, and NormalizeMode maps it back to Protect or Unlock.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;
using BeldeRia.Core.Services;

namespace BeldeRia.Core.ViewModels;

// 보안 화면의 상태를 관리하는 ViewModel
public partial class SecurityViewModel : ViewModelBase
{
    /// <summary>
    /// Put before the input file name to suggest a save name, so report.pdf is offered as
    /// protected_report.pdf or unlocked_report.pdf.
    /// </summary>
    private const string ProtectPrefix = "protected_";
    private const string UnlockPrefix = "unlocked_";
    private readonly PdfService _pdfService;
    private readonly INotificationService _notifications;
    private readonly IFilePickerService _filePickerService;
    /// <summary>
    /// Set only after RunSecurityAsync has confirmed the folder exists, and set before the write
    /// starts, so a failed run can still be retried to the same path.
    /// </summary>
    private string _lastResolvedOutputPath = string.Empty;
    /// <summary>
    /// Folder of the selected input, later replaced by the folder of the last output; used as the
    /// dialog folder when no retry path is usable.
    /// </summary>
    private string _suggestedOutputDirectory = string.Empty;

    // 파일 정보
    [ObservableProperty]
    private PdfFileInfo? _selectedFile;

    [ObservableProperty]
    private string _inputPath = string.Empty;

    // UI 바인딩 상태
    [ObservableProperty]
    private string _selectedMode = "Protect";

    [ObservableProperty]
    private string _password = string.Empty;

    /// <summary>
    /// The CanExecute properties also read IsBusy, so each change re-evaluates all three run
    /// commands and CanEditInputs.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanEditInputs))]
    [NotifyCanExecuteChangedFor(nameof(ExecuteSecurityCommand))]
    [NotifyCanExecuteChangedFor(nameof(RetrySecurityCommand))]
    [NotifyCanExecuteChangedFor(nameof(ChooseOutputLocationCommand))]
    private bool _isBusy;

    /// <summary>
    /// Every change raises the four Is*State flags, so the view only ever sees one of them true.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdleState))]
    [NotifyPropertyChangedFor(nameof(IsProcessingState))]
    [NotifyPropertyChangedFor(nameof(IsSuccessState))]
    [NotifyPropertyChangedFor(nameof(IsErrorState))]
    private ToolWorkflowState _workflowState = ToolWorkflowState.Idle;

    [ObservableProperty]
    private string _completedOutputPath = string.Empty;

    [ObservableProperty]
    private string _workflowTitle = string.Empty;

    [ObservableProperty]
    private string _workflowMessage = string.Empty;

    // 보안 모드 목록
    public ObservableCollection<string> Modes { get; } = [];

    public SecurityViewModel(PdfService pdfService, INotificationService notifications, IFilePickerService filePickerService)
    {
        _pdfService = pdfService;
        _notifications = notifications;
        _filePickerService = filePickerService;
        // Fills Modes and replaces the initial "Protect" in SelectedMode with the TL form, so the
        // selection matches a list entry.
        RefreshModes();
    }

    public bool CanEditInputs => !IsBusy;

    public bool IsIdleState => WorkflowState == ToolWorkflowState.Idle;

    public bool IsProcessingState => WorkflowState == ToolWorkflowState.Processing;

    public bool IsSuccessState => WorkflowState == ToolWorkflowState.Success;

    public bool IsErrorState => WorkflowState == ToolWorkflowState.Error;

    public bool HasSelectedFile => SelectedFile is not null;

    /// <summary>
    /// SelectedFile and Password changes do not raise this automatically; NotifyActionStateChanged
    /// and OnPasswordChanged raise it by hand.
    /// </summary>
    public bool CanRunSecurity =>
        !IsBusy && SelectedFile is not null && !string.IsNullOrWhiteSpace(Password);

    public bool CanRetryLastSecurity =>
        !IsBusy && SelectedFile is not null && HasValidRetryPath() && !string.IsNullOrWhiteSpace(Password);

    public string ModeSummary
    {
        get
        {
            return IsProtectMode()
                ? TL("Protect the selected PDF with the password you provide.")
                : TL("Unlock the selected PDF with the password you provide.");
        }
    }

    public string FreePlanSummary =>
        FreemiumPolicy.GetFreePlanSummary(FreemiumFeature.Security);

    public string SelectedFileDisplay => SelectedFile?.FileName ?? TL("Not selected");

    /// <summary>
    /// RefreshModes runs first so SelectedMode matches the rebuilt list. If the mode text changes,
    /// OnSelectedModeChanged clears the outcome before the title and message are passed through TT.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        RefreshModes();
        OnPropertyChanged(nameof(ModeSummary));
        OnPropertyChanged(nameof(FreePlanSummary));
        OnPropertyChanged(nameof(SelectedFileDisplay));
        WorkflowTitle = TT(WorkflowTitle);
        WorkflowMessage = TT(WorkflowMessage);
    }

    [RelayCommand]
    private async Task PickInputFileAsync()
    {
        var filePath = await _filePickerService.PickPdfFileAsync();
        if (string.IsNullOrWhiteSpace(filePath))
            return;

        await SelectFile(filePath);
    }

    // 보안 대상 파일 선택
    [RelayCommand]
    public async Task SelectFile(string? path)
    {
        try
        {
            // InputPath is set before loading, so if loading throws, it keeps the new path while
            // SelectedFile is cleared and CanRunSecurity stays false.
            InputPath = path!;
            // Reads the page count on the thread pool; any exception, such as an unreadable PDF,
            // lands in the catch.
            var pageCount = await Task.Run(() => _pdfService.GetPageCount(path!));
            SelectedFile = new PdfFileInfo(path!, pageCount);
            // The input's folder becomes the default save folder, and retry no longer writes to the
            // previous file's output.
            _suggestedOutputDirectory = Path.GetDirectoryName(path!) ?? string.Empty;
            _lastResolvedOutputPath = string.Empty;
            ClearSecurityOutcome();
            NotifyActionStateChanged();
        }
        catch (Exception ex)
        {
            SelectedFile = null;
            NotifyActionStateChanged();
            var message = TL("We couldn't load that PDF:") + $" {ex.Message}";
            _notifications.Error(message, "Error");
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Open file failed"), message);
        }
    }

    // 보안 작업 실행
    [RelayCommand(CanExecute ="CanRunSecurity")]
    public async Task ExecuteSecurity()
    {
        // Validation runs before the save dialog, so the user is never asked for a location when
        // input, password or trial checks fail.
        if (!ValidateInputs())
            return;

        var outputPath = await PickOutputPathAsync();
        if (string.IsNullOrWhiteSpace(outputPath))
            return;

        await RunSecurityAsync(outputPath);
    }

    [RelayCommand(CanExecute = "CanRetryLastSecurity")]
    public async Task RetrySecurity()
    {
        if (!ValidateInputs())
            return;

        // If the remembered folder no longer exists, ask for a new location instead of failing on
        // the old one.
        if (!HasValidRetryPath())
        {
            var savePath = await PickOutputPathAsync();
            if (string.IsNullOrWhiteSpace(savePath))
                return;

            await RunSecurityAsync(savePath);
            return;
        }

        // Writes to the same path again; if the earlier run created the file, overwriteExisting
        // will be true this time.
        await RunSecurityAsync(_lastResolvedOutputPath);
    }

    [RelayCommand(CanExecute = "CanRunSecurity")]
    public async Task ChooseOutputLocation()
    {
        if (!ValidateInputs())
            return;

        var outputPath = await PickOutputPathAsync();
        if (string.IsNullOrWhiteSpace(outputPath))
            return;

        await RunSecurityAsync(outputPath);
    }

    [RelayCommand]
    public void ResetSecurityState() => ClearSecurityOutcome();

    private bool ValidateInputs()
    {
        // Checks the disk rather than SelectedFile, so a file deleted after selection is caught
        // here.
        if (string.IsNullOrWhiteSpace(InputPath) || !File.Exists(InputPath))
        {
            var message = TL("Please select a PDF file.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Security failed"), message);
            return false;
        }

        if (string.IsNullOrWhiteSpace(Password))
        {
            var message = TL("Please enter a password.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Security failed"), message);
            return false;
        }

        // PageCount is null when the last load failed and is passed on as is.
        var freemiumDecision = FreemiumPolicy.EvaluatePdfInput(FreemiumFeature.Security, InputPath, SelectedFile?.PageCount);
        if (!freemiumDecision.IsAllowed)
        {
            _notifications.Info(freemiumDecision.UserMessage, "Information");
            SetValidation(freemiumDecision.UserMessage);
            SetWorkflowState(ToolWorkflowState.Error, TL("Trial limit reached"), freemiumDecision.UserMessage);
            return false;
        }

        return true;
    }

    private async Task<string?> PickOutputPathAsync()
    {
        var selectedPath = await _filePickerService.PickSavePdfFileAsync(
            GetSuggestedFileName(),
            GetSuggestedOutputDirectory(),
            GetSaveDialogTitle());

        if (string.IsNullOrWhiteSpace(selectedPath))
            return null;

        // A name without the extension gets it appended, so "out" becomes "out.pdf", while
        // "OUT.PDF" is kept unchanged.
        return EnsurePdfExtension(selectedPath);
    }

    private async Task RunSecurityAsync(string outputPath)
    {
        var outputDirectory = Path.GetDirectoryName(outputPath);
        // The folder is checked again because a retry path can point to a folder removed since the
        // last run. This returns before IsBusy is set, so the finally block is not involved.
        if (string.IsNullOrWhiteSpace(outputDirectory) || !Directory.Exists(outputDirectory))
        {
            var message = TL("The selected save location is no longer available.");
            _notifications.Info(message, "Information");
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, TL("Security failed"), message);
            return;
        }

        try
        {
            // Existence is recorded before the write starts and passed to the service with the
            // output path.
            var overwriteExisting = File.Exists(outputPath);
            _lastResolvedOutputPath = outputPath;
            _suggestedOutputDirectory = outputDirectory;
            IsBusy = true;
            // ClearSecurityOutcome sets Idle, and the next line moves straight to Processing.
            ClearSecurityOutcome();
            SetWorkflowState(ToolWorkflowState.Processing, IsProtectMode() ? TL("Protecting PDF...") : TL("Unlocking PDF..."), TL("Applying the selected security action to a new output copy."));
            // Yields once so the Processing state is raised before the work is queued.
            await Task.Yield();

            if (IsProtectMode())
            {
                await Task.Run(() => _pdfService.ProtectPdfToPath(InputPath, outputPath, Password, overwriteExisting));
            }
            else
            {
                await Task.Run(() => _pdfService.UnlockPdfToPath(InputPath, outputPath, Password, overwriteExisting));
            }

            var summary = TL("Operation completed successfully.") + $"\n{TL("Saved to")} {outputPath}";
            // The trial rules are evaluated again after the write, and any note they return is
            // appended to the summary.
            var freemiumDecision = FreemiumPolicy.EvaluatePdfInput(FreemiumFeature.Security, InputPath, SelectedFile?.PageCount);
            var resultNote = FreemiumPolicy.BuildResultNote(FreemiumFeature.Security, freemiumDecision);
            if (!string.IsNullOrWhiteSpace(resultNote))
                summary += "\n" + resultNote;

            CompletedOutputPath = outputPath;
            SetResult(summary);
            // The success message stays empty because the saved path and any trial note go through
            // SetResult.
            SetWorkflowState(ToolWorkflowState.Success, IsProtectMode() ? TL("Protect complete") : TL("Unlock complete"), string.Empty);
        }
        catch (Exception ex)
        {
            var message = TL("Security operation failed:") + $" {ex.Message}";
            _notifications.Error(message, "Error");
            CompletedOutputPath = string.Empty;
            SetValidation(message);
            SetWorkflowState(ToolWorkflowState.Error, IsProtectMode() ? TL("Protect failed") : TL("Unlock failed"), message);
        }
        finally
        {
            // Runs on success and failure alike, so the commands re-enable even when the service
            // throws.
            IsBusy = false;
            NotifyActionStateChanged();
        }
    }

    private void ClearSecurityOutcome()
    {
        ClearMessages();
        CompletedOutputPath = string.Empty;
        WorkflowState = ToolWorkflowState.Idle;
        WorkflowTitle = string.Empty;
        WorkflowMessage = string.Empty;
    }

    // 선택 파일 정보 갱신
    partial void OnSelectedFileChanged(PdfFileInfo? value) => OnPropertyChanged(nameof(SelectedFileDisplay));

    // 보안 모드 변경시 UI 반영
    partial void OnSelectedModeChanged(string value)
    {
        OnPropertyChanged(nameof(ModeSummary));
        // Changing the mode clears the shown outcome so a result from the other mode does not
        // linger.
        ClearSecurityOutcome();
    }

    partial void OnPasswordChanged(string value)
    {
        // Password has no NotifyCanExecuteChangedFor attributes, so the command and property
        // updates are raised by hand here.
        OnPropertyChanged(nameof(CanRunSecurity));
        OnPropertyChanged(nameof(CanRetryLastSecurity));
        ExecuteSecurityCommand.NotifyCanExecuteChanged();
        RetrySecurityCommand.NotifyCanExecuteChanged();
        ChooseOutputLocationCommand.NotifyCanExecuteChanged();
        ClearSecurityOutcome();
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
        OnPropertyChanged(nameof(CanRunSecurity));
        OnPropertyChanged(nameof(CanRetryLastSecurity));
        ExecuteSecurityCommand.NotifyCanExecuteChanged();
        RetrySecurityCommand.NotifyCanExecuteChanged();
        ChooseOutputLocationCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Any text not recognized as Unlock, including null, counts as Protect.
    /// </summary>
    private bool IsProtectMode() =>
        string.Equals(NormalizeMode(SelectedMode), "Protect", StringComparison.OrdinalIgnoreCase);

    private bool HasValidRetryPath()
    {
        if (string.IsNullOrWhiteSpace(_lastResolvedOutputPath))
            return false;

        var directory = Path.GetDirectoryName(_lastResolvedOutputPath);
        return !string.IsNullOrWhiteSpace(directory) && Directory.Exists(directory);
    }

    private string? GetSuggestedOutputDirectory()
    {
        // Preference order is the retry folder, then the input folder, then null, which leaves the
        // folder choice to the dialog.
        if (HasValidRetryPath())
            return Path.GetDirectoryName(_lastResolvedOutputPath);

        return Directory.Exists(_suggestedOutputDirectory)
            ? _suggestedOutputDirectory
            : null;
    }
    
    private string GetSuggestedFileName()
    {
        var originalFileName = Path.GetFileName(InputPath);
        return IsProtectMode()
            ? $"{ProtectPrefix}{originalFileName}"
            : $"{UnlockPrefix}{originalFileName}";
    }
    
    private string GetSaveDialogTitle() =>
        IsProtectMode() ? TL("Save Protected PDF") : TL("Save Unlocked PDF");

    private static string EnsurePdfExtension(string path) =>
        path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? path : $"{path}.pdf";

    // 현재 언어에 맞게 보안 모드 목록 갱신
    private void RefreshModes()
    {
        // The mode is normalized before Clear, while SelectedMode still holds text from the
        // previous language, which TT turns into the current one.
        var currentMode = NormalizeMode(TT(SelectedMode));
        Modes.Clear();
        Modes.Add(TL("Protect"));
        Modes.Add(TL("Unlock"));

        SelectedMode = currentMode == "Unlock" ? TL("Unlock") : TL("Protect");
    }

    private string NormalizeMode(string? value)
    {
        // Accepts both the TL form and the literal "Unlock" in any case.
        if (string.Equals(value, TL("Unlock"), StringComparison.OrdinalIgnoreCase)
            || string.Equals(value, "Unlock", StringComparison.OrdinalIgnoreCase))
        {
            return "Unlock";
        }

        return "Protect";
    }
}
