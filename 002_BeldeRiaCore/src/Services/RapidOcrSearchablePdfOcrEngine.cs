using System.Runtime.Versioning;

namespace BeldeRia.Core.Services;

[SupportedOSPlatform("windows")]
public sealed class RapidOcrSearchablePdfOcrEngine : ISearchablePdfOcrEngine
{
    public Task CreateSearchablePdfAsync(SearchablePdfOcrRequest request, string outputPath, CancellationToken cancellationToken = default)
        => throw new NotImplementedException();

    public bool IsAvailableFor(SearchablePdfOcrRequest request, out string reason) => throw new NotImplementedException();
}
