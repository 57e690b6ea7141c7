/*
 * Theme choices for the theme service; the explicit values keep each member's number fixed even if
 * members are reordered.
 */
namespace BeldeRia.Core.Abstractions;

public enum AppTheme
{
    System = 0,
    Light = 1,
    Dark = 2,
}
