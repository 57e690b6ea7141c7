/*
 * Lists the sections the navigation service can move to: home, one section per tool, activation
 * and settings.
 */
using System;

namespace BeldeRia.Core.Navigation;

public enum AppSection
{
    Home,
    Merge,
    Split,
    Reorder,
    RemovePages,
    Rotate,
    Metadata,
    Optimize,
    Watermark,
    Security,
    PageNumber,
    Images,
    ImageOcr,
    Convert,
    ExtractImages,
    Activation,
    Settings
}
