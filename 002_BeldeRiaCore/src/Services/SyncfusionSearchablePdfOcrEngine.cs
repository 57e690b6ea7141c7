using System.Runtime.Versioning;

namespace BeldeRia.Core.Services;

[SupportedOSPlatform("windows")]
public sealed class SyncfusionSearchablePdfOcrEngine : ISearchablePdfOcrEngine
{
    public Task CreateSearchablePdfAsync(SearchablePdfOcrRequest request, string outputPath, CancellationToken cancellationToken = default)
        => throw new NotImplementedException();

}
