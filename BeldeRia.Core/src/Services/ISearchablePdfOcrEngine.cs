/*
 * A Windows-only contract that turns an OCR request into a searchable PDF written to outputPath,
 * and can be cancelled.
 */
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRia.Core.Services;

[SupportedOSPlatform("windows")]
public interface ISearchablePdfOcrEngine
{
    Task CreateSearchablePdfAsync(SearchablePdfOcrRequest request, string outputPath, CancellationToken cancellationToken = default);
}
