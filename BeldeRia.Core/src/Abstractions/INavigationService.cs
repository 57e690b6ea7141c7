/*
 * Tracks the current app section and announces moves between sections through SectionChanged.
 */
using BeldeRia.Core.Navigation;
using System;

namespace BeldeRia.Core.Abstractions;

public interface INavigationService
{
    AppSection CurrentSection { get; }

    event Action<AppSection>? SectionChanged;

    void Navigate(AppSection section);
}
