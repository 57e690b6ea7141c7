/*
 * Decides whether a free-trial user may run a tool on a given input, and how much of the output is
 * kept. It also builds the translated messages shown to the user. Every evaluation first checks
 * the license through IsPremium, and a premium license allows everything. Otherwise fixed caps on
 * file size, batch count and page count apply. Results come back as FreemiumDecision values, which
 * callers read for permission, page or item caps and branding, and later pass to BuildResultNote
 * to describe what was cut. One shared instance is exposed through Current.
 */
namespace BeldeRia.Core.Services;

public sealed class FreemiumPolicyService
{
    /// <summary>
    /// 25 × 1024 × 1024 = 26,214,400 bytes. The messages quote the same limit as a literal 25.
    /// </summary>
    private const long FreeMaxPdfInputBytes = 25L * 1024L * 1024L;
    private const int FreeMaxBatchInputCount = 3;
    private const int FreeMaxPdfPageCount = 10;
    private const int FreeMaxExtremeOptimizePages = 3;
    private const int FreeDocxPageLimit = 3;
    private const int FreeImageExportPageLimit = 3;
    private const int FreeExtractedImageLimit = 5;
    private static readonly Lazy<FreemiumPolicyService> _instance = new(() => new FreemiumPolicyService());
    /// <summary>
    /// These tools are refused outright, not truncated, when a document has more than
    /// FreeMaxPdfPageCount pages.
    /// </summary>
    private static readonly HashSet<FreemiumFeature> PageLimitedPdfFeatures =
    [
        FreemiumFeature.PageNumbering,
      FreemiumFeature.Reorder,
        FreemiumFeature.Security,
        FreemiumFeature.Watermark
    ];

    public static FreemiumPolicyService Current => _instance.Value;

    /// <summary>
    /// Read from the license service on every call, so a license change takes effect on the next
    /// evaluation.
    /// </summary>
    public bool IsPremium => LicenseService.Current.IsPremium;

    public bool RequiresBranding => !IsPremium;

    /// <summary>
    /// The feature argument does not affect the result. On the free plan, 3 files pass and 4 are
    /// denied.
    /// </summary>
    public FreemiumDecision EvaluateBatch(FreemiumFeature feature, int itemCount)
    {
        if (IsPremium || itemCount <= FreeMaxBatchInputCount)
        {
            return Allow();
        }

        return Deny(F("Free trial supports up to {0} files per batch. Activate Premium for larger batches.", FreeMaxBatchInputCount));
    }

    public FreemiumDecision EvaluatePdfInput(FreemiumFeature feature, string inputPath, int? pageCount = null)
    {
        if (IsPremium)
        {
            return Allow();
        }

        // Size is checked only when the path points to an existing file. A blank or missing path
        // skips this check instead of being denied.
        if (!string.IsNullOrWhiteSpace(inputPath) &&
            File.Exists(inputPath) &&
            new FileInfo(inputPath).Length > FreeMaxPdfInputBytes)
        {
            return Deny(F("Free trial supports PDF files up to {0} MB. Activate Premium for larger files.", 25));
        }

        // Page rules apply only when the caller supplies a count. Word and image export are never
        // denied but have their output capped: a 12-page document converted to Word gives
        // LimitedPages 3, and a 2-page one gives 2.
        if (pageCount is int totalPages)
        {
            if (feature == FreemiumFeature.ConvertToWord)
            {
                return AllowWithPages(Math.Min(totalPages, FreeDocxPageLimit));
            }

            if (feature == FreemiumFeature.PdfToImages)
            {
                return AllowWithPages(Math.Min(totalPages, FreeImageExportPageLimit));
            }

            if (PageLimitedPdfFeatures.Contains(feature) && totalPages > FreeMaxPdfPageCount)
            {
                return Deny(F("Free trial supports up to {0} pages for this tool. Activate Premium to process the full document.", FreeMaxPdfPageCount));
            }
        }

        // Image extraction is capped at five items whatever the page count. It is reached only
        // when no earlier rule has returned.
        if (feature == FreemiumFeature.ExtractImages)
        {
            return new FreemiumDecision
            {
                IsPremium = false,
                RequiresBranding = true,
                IsAllowed = true,
                LimitedItems = FreeExtractedImageLimit
            };
        }

        return Allow();
    }

    /// <summary>
    /// Runs the general input check first, so its size and page rules still apply, then adds the
    /// extreme-profile page cap. An extreme run on 4 pages is denied and one on 3 pages is allowed.
    /// Without a page count, the extreme cap is skipped.
    /// </summary>
    public FreemiumDecision EvaluateOptimize(string inputPath, int? pageCount, FreemiumOptimizationProfile profile)
    {
        if (IsPremium)
        {
            return Allow();
        }

        var baseDecision = EvaluatePdfInput(FreemiumFeature.Optimize, inputPath, pageCount);
        if (!baseDecision.IsAllowed)
        {
            return baseDecision;
        }

        if (profile == FreemiumOptimizationProfile.Extreme &&
            pageCount is int totalPages &&
            totalPages > FreeMaxExtremeOptimizePages)
        {
            return Deny(F("Free trial supports the most aggressive optimization on up to {0} pages. Activate Premium for full extreme optimization.", FreeMaxExtremeOptimizePages));
        }

        return Allow();
    }

    /// <summary>
    /// Premium decisions get an empty note. If a when guard fails because the expected cap is
    /// missing, matching falls to the default arm, which still returns the branding note for
    /// non-premium decisions.
    /// </summary>
    public string BuildResultNote(FreemiumFeature feature, FreemiumDecision decision)
    {
        if (decision.IsPremium)
        {
            return string.Empty;
        }

        return feature switch
        {
            FreemiumFeature.ConvertToWord when decision.LimitedPages is int pages => F("Free trial exported the first {0} page(s). Activate Premium to convert the full document and remove all limits.", pages),
            FreemiumFeature.PdfToImages when decision.LimitedPages is int pages => F("Free trial exported the first {0} page(s) as images. Activate Premium to export the full document.", pages),
            FreemiumFeature.ExtractImages when decision.LimitedItems is int items => F("Free trial extracted the first {0} image(s). Activate Premium to extract all embedded assets.", items),
            FreemiumFeature.Optimize => TL("Free trial output keeps BeldeRia branding. Activate Premium to remove branding and unlock all optimization limits."),
            _ => decision.RequiresBranding ? TL("Free trial output includes BeldeRia branding. Activate Premium to remove branding and unlock all limits.") : string.Empty
        };
    }

    public string GetFreePlanSummary(FreemiumFeature feature)
    {
        if (IsPremium)
        {
            return TL("Premium license active. Full output and limits unlocked.");
        }

        return feature switch
        {
            FreemiumFeature.ConvertToWord => F("Free trial converts up to {0} page(s) per document.", FreeDocxPageLimit),
            FreemiumFeature.PdfToImages => F("Free trial exports up to {0} page(s) as images.", FreeImageExportPageLimit),
            FreemiumFeature.ExtractImages => F("Free trial extracts up to {0} image(s) per run.", FreeExtractedImageLimit),
            FreemiumFeature.Optimize => F("Free trial supports files up to {0} MB and brands the output. Extreme mode is limited to {1} page(s).", 25, FreeMaxExtremeOptimizePages),
            FreemiumFeature.Merge or FreemiumFeature.ImagesToPdf or FreemiumFeature.ImageOcr => F("Free trial supports up to {0} files per batch and brands the output.", FreeMaxBatchInputCount),
            FreemiumFeature.Reorder or FreemiumFeature.Watermark or FreemiumFeature.Security or FreemiumFeature.PageNumbering => F("Free trial supports documents up to {0} page(s) and brands the output.", FreeMaxPdfPageCount),
            _ => F("Free trial supports PDF files up to {0} MB and brands the output.", 25)
        };
    }

    private static string TL(string text) => LanguageService.Current?.TranslateLiteral(text) ?? text;

    /// <summary>
    /// The template is translated before formatting, so translations must keep the numbered
    /// placeholders.
    /// </summary>
    private static string F(string template, params object?[] args) => string.Format(TL(template), args);

    /// <summary>
    /// IsAllowed keeps its default of true. The premium and branding flags mirror the current
    /// license state.
    /// </summary>
    private FreemiumDecision Allow() => new()
    {
        IsPremium = IsPremium,
        RequiresBranding = RequiresBranding
    };

    /// <summary>
    /// Always marks the result as non-premium and branded. That holds because this is reached only
    /// after IsPremium returned false.
    /// </summary>
    private FreemiumDecision AllowWithPages(int pages) => new()
    {
        IsPremium = false,
        RequiresBranding = true,
        IsAllowed = true,
        LimitedPages = pages
    };

    private FreemiumDecision Deny(string message) => new()
    {
        IsPremium = IsPremium,
        RequiresBranding = RequiresBranding,
        IsAllowed = false,
        UserMessage = message
    };
}

public sealed class FreemiumDecision
{
    public bool IsPremium { get; init; }

    public bool RequiresBranding { get; init; }

    public int? LimitedPages { get; init; }

    public int? LimitedItems { get; init; }

    public bool IsAllowed { get; init; } = true;

    public string UserMessage { get; init; } = string.Empty;
}
