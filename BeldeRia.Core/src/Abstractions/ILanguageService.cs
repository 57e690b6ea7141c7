/*
 * Defines the localisation service, which holds the current language, reports changes through both
 * an event and property-change notification, and turns keys or text into translated strings.
 */
using System;

namespace BeldeRia.Core.Abstractions;

public interface ILanguageService : System.ComponentModel.INotifyPropertyChanged
{
    event Action<AppLanguage>? LanguageChanged;
    AppLanguage CurrentLanguage { get; }
    string CurrentLanguageCode { get; }
    string ToggleLabel { get; }
    string this[string key] { get; }
    void SetLanguage(AppLanguage language);
    void ToggleLanguage();
    string Translate(string key);
    string TranslateLiteral(string text);
    string TranslateText(string text);
}
