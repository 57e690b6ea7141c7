/*
 * Lists the two interface languages that the language service can switch between.
 */
namespace BeldeRia.Core.Abstractions;

public enum AppLanguage
{
    English,
    Indonesian,
}
