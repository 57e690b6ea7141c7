/*
 * Home screen model whose single command hands the chosen AppSection to the navigation service.
 */
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Navigation;

namespace BeldeRia.Core.ViewModels;

public partial class HomeViewModel : ViewModelBase
{
    private readonly INavigationService _navigationService;

    public HomeViewModel(INavigationService navigationService)
    {
        _navigationService = navigationService;
    }

    /// <summary>
    /// The section comes from the view and is passed on unchecked.
    /// </summary>
    [RelayCommand]
    private void Navigate(AppSection section)
    {
        _navigationService.Navigate(section);
    }
}
