/*
 * Names each tool that feature access can be checked for, and the two optimization profiles that
 * this check distinguishes.
 */
using BeldeRia.Core.Abstractions;

namespace BeldeRia.Core.Services;

public enum FreemiumFeature
{
    Merge,
    Split,
    Rotate,
    RemovePages,
    Reorder,
    Metadata,
    ImagesToPdf,
    ImageOcr,
    ExtractImages,
    Watermark,
    Security,
    PageNumbering,
    ConvertToWord,
    PdfToImages,
    Optimize
}

/// <summary>
/// Has only two strengths here, while OptimizationLevel has four.
/// </summary>
public enum FreemiumOptimizationProfile
{
    Standard,
    Extreme
}
