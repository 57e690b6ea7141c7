/*
 * Holds a validation message and a result summary as bindable strings; Clear empties both.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace BeldeRia.Core.State;

public partial class OperationState : ObservableObject
{
    [ObservableProperty]
    private string _validationMessage = string.Empty;

    [ObservableProperty]
    private string _resultSummary = string.Empty;

    public void Clear()
    {
        ValidationMessage = string.Empty;
        ResultSummary = string.Empty;
    }
}
