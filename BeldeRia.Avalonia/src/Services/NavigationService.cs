/*
 * Holds the current section and raises SectionChanged only on a real change; navigating to the
 * section already shown does nothing.
 */
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Navigation;

namespace BeldeRia.Avalonia.Services;

public class NavigationService : INavigationService
{
    private AppSection _currentSection;
    public AppSection CurrentSection => _currentSection;
    public event Action<AppSection>? SectionChanged;
    public void Navigate(AppSection section)
    {
        if (_currentSection == section) return;
        _currentSection = section;
        SectionChanged?.Invoke(section);
    }
}
