/*
 * Translates the fixed texts of a window into the language of LanguageService.Current. Localize
 * walks the root and its visual descendants, Apply chooses which text properties each control type
 * carries, and LocalizeGetterSetter translates each one from the text first seen on it. Those
 * first-seen texts are remembered per control and property, so calling Localize again after a
 * language change translates from the source text and not from an earlier translation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.VisualTree;
using BeldeRia.Avalonia.Controls;
using BeldeRia.Core.Services;

namespace BeldeRia.Avalonia.Services;

public static class UiLocalizationService
{
    /// <summary>
    /// Per-control map from a property key, such as "ToolTip.Tip" or "Text", to its first non-blank
    /// text; held weakly, so an entry goes away with its control.
    /// </summary>
    private static readonly ConditionalWeakTable<object, Dictionary<string, string>> OriginalValues = new();

    public static void Localize(Control root)
    {
        Apply(root);
        // Only controls already in the visual tree are reached; ones added later keep their text
        // until Localize runs again.
        foreach (var visual in root.GetVisualDescendants())
        {
            if (visual is Control control)
                Apply(control);
        }
    }

    private static void Apply(Control control)
    {
        var language = LanguageService.Current;
        // With no current language every text is left as it is.
        if (language is null)
            return;

        // Only tooltips given as plain text are translated; the tip is read once here and the
        // closure hands that text to LocalizeGetterSetter.
        if (ToolTip.GetTip(control) is string toolTipText)
        {
            LocalizeGetterSetter(
                control,
                ToolTip.TipProperty,
                "ToolTip.Tip",
                () => toolTipText,
                value => ToolTip.SetTip(control, language.TranslateLiteral(value)));
        }

        // A control matches the first fitting case only, so it gets at most one group of
        // properties besides its tooltip.
        switch (control)
        {
            // A TextBlock that a ContentPresenter made for a string Content shows that Content,
            // which its control's own case translates; it is left to follow it.
            case TextBlock textBlock when textBlock.Parent is not ContentControl { Content: string }:
                LocalizeGetterSetter(
                    textBlock,
                    TextBlock.TextProperty,
                    nameof(TextBlock.Text),
                    () => textBlock.Text,
                    value => textBlock.Text = language.TranslateLiteral(value));
                break;

            case TextBox textBox:
                LocalizeGetterSetter(
                    textBox,
                    TextBox.PlaceholderTextProperty,
                    nameof(TextBox.PlaceholderText),
                    () => textBox.PlaceholderText,
                    value => textBox.PlaceholderText = language.TranslateLiteral(value));
                break;

            // Content that is not a string, such as nested controls, is skipped; those controls
            // are visited by Localize in their own right.
            case CheckBox checkBox when checkBox.Content is string:
                LocalizeGetterSetter(
                    checkBox,
                    ContentControl.ContentProperty,
                    nameof(ContentControl.Content),
                    () => checkBox.Content as string,
                    value => checkBox.Content = language.TranslateLiteral(value));
                break;

            case Button button when button.Content is string:
                LocalizeGetterSetter(
                    button,
                    ContentControl.ContentProperty,
                    nameof(ContentControl.Content),
                    () => button.Content as string,
                    value => button.Content = language.TranslateLiteral(value));
                break;

            case SectionCard sectionCard:
                LocalizeGetterSetter(
                    sectionCard,
                    SectionCard.HeaderProperty,
                    nameof(SectionCard.Header),
                    () => sectionCard.Header,
                    value => sectionCard.Header = language.TranslateLiteral(value));

                LocalizeGetterSetter(
                    sectionCard,
                    SectionCard.DescriptionProperty,
                    nameof(SectionCard.Description),
                    () => sectionCard.Description,
                    value => sectionCard.Description = language.TranslateLiteral(value));
                break;

            case StatBadge statBadge:
                LocalizeGetterSetter(
                    statBadge,
                    StatBadge.LabelProperty,
                    nameof(StatBadge.Label),
                    () => statBadge.Label,
                    value => statBadge.Label = language.TranslateLiteral(value));
                break;

            case ToolCard toolCard:
                LocalizeGetterSetter(
                    toolCard,
                    ToolCard.TitleProperty,
                    nameof(ToolCard.Title),
                    () => toolCard.Title,
                    value => toolCard.Title = language.TranslateLiteral(value));

                LocalizeGetterSetter(
                    toolCard,
                    ToolCard.DescriptionProperty,
                    nameof(ToolCard.Description),
                    () => toolCard.Description,
                    value => toolCard.Description = language.TranslateLiteral(value));
                break;
        }
    }

    private static void LocalizeGetterSetter(
        AvaloniaObject target,
        AvaloniaProperty property,
        string key,
        Func<string?> getter,
        Action<string> setter)
    {
        // A property driven by a binding is left to the binding, so a translated literal never
        // overwrites bound data.
        if (BindingOperations.GetBindingExpressionBase(target, property) is not null)
            return;

        var original = GetOriginal(target, key, getter);
        if (string.IsNullOrWhiteSpace(original))
            return;

        // Each setter translates the text it is handed, so it gets the original.
        setter(original);
    }

    private static string? GetOriginal(object target, string key, Func<string?> getter)
    {
        var values = OriginalValues.GetOrCreateValue(target);
        // A stored original wins over the current value; a Button first seen as "Open" is
        // translated from "Open" each time, even while its Content shows an earlier translation.
        if (values.TryGetValue(key, out var original))
            return original;

        original = getter();
        // Blank values are not stored, so a text set later can still become the original.
        if (string.IsNullOrWhiteSpace(original))
            return original;

        values[key] = original;
        return original;
    }
}
