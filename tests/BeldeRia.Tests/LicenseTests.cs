// Activation against the licence-server stand-in, the licence checks and the free-plan rules.
using System.Diagnostics;
using Avalonia.Headless.XUnit;
using BeldeRia.Core.Services;
using BeldeRia.Core.ViewModels;

namespace BeldeRia.Tests;

/// <summary>
/// These tests share the process-wide LicenseService.Current and FreemiumPolicyService.Current
/// instances. Their results therefore depend on no licence having been registered. TestHost turns
/// off parallel test runs, so these checks run one at a time.
/// </summary>
public class LicenseTests
{
    [AvaloniaFact]
    public async Task Activation_is_refused_by_the_server_and_stays_on_the_free_plan()
    {
        // Starts the Python activation server on the port that TestHost chose and wrote into
        // BELDERIA_ACTIVATION_URL. The null-forgiving operator assumes Process.Start returned a
        // process. The using statement disposes the handle, and the finally block kills the
        // process.
        using var server = Process.Start(new ProcessStartInfo("python3")
        {
            ArgumentList = { Path.Combine(TestHost.RepoRoot, "stubs", "activation-server", "server.py"), TestHost.ActivationPort.ToString() },
            UseShellExecute = false
        })!;
        try
        {
            var viewModel = TestHost.Create<ActivationViewModel>();

            // This first call runs with ProductKey unset, so the expected status is the prompt for
            // a key.
            await viewModel.ActivateAsync();
            Assert.Equal("Please enter your Product Key.", viewModel.StatusMessage);

            viewModel.ProductKey = "ABCD-EFGH-IJKL-MNOP";
            // The server process may still be starting, so activation is retried up to 50 times,
            // 100 ms apart, for about 5 seconds. The loop stops once the status reports the key as
            // not valid; any other status leads to another attempt.
            for (var attempt = 0; attempt < 50 && !viewModel.StatusMessage.Contains("not valid"); attempt++)
            {
                await viewModel.ActivateAsync();
                await Task.Delay(100);
            }

            // A refused key must leave the view model unlicensed and on the free trial.
            Assert.Equal("This product key is not valid.", viewModel.StatusMessage);
            Assert.False(viewModel.IsSuccess);
            Assert.False(viewModel.IsLicensed);
            Assert.True(viewModel.IsFreeTrial);

            // Removing the licence while none is held must still set the free-trial description,
            // and no license.key file may exist in app data.
            viewModel.RemoveLicenseCommand.Execute(null);
            Assert.Equal("This device is using the free trial with branding and document limits.", viewModel.LicenseStatusDescription);
            Assert.False(File.Exists(AppStoragePaths.GetAppDataFilePath("license.key")));
        }
        finally
        {
            // Runs in finally, so a failed assertion does not leave the server process running and
            // holding the port.
            server.Kill();
        }
    }

    /// <summary>
    /// Each of the three inputs must fail both validation and registration. None of them may give
    /// the shared service premium status.
    /// </summary>
    [Theory]
    [InlineData("not-a-licence-key")]
    [InlineData("YmVsZGVyaWE=.c2lnbmF0dXJl")]
    [InlineData("YmVsZGVyaWF8YUBiLmN8QU5ZfGxpZmV0aW1lfDMxNTUzNzg5NzU5OTk5OTk5OTl8MQ==.c2lnbmF0dXJl")]
    public void A_garbled_unsigned_or_tampered_key_is_rejected_and_not_stored(string key)
    {
        // Failure is reported through the return value, and the out parameter stays null.
        Assert.False(LicenseService.Current.ValidateLicense(key, out var info));
        Assert.Null(info);
        // RegisterLicense must refuse the same key, and IsPremium must still be false afterwards.
        Assert.False(LicenseService.Current.RegisterLicense(key));
        Assert.False(LicenseService.Current.IsPremium);
    }

    [Fact]
    public void Free_plan_caps_hold_at_their_edges()
    {
        // Each free-plan limit is checked on both sides of its edge. The one-page file serves only
        // as the input path.
        var policy = FreemiumPolicyService.Current;
        var pdf = TestHost.MakePdf(Path.Combine(TestHost.NewFolder(), "in.pdf"), 1);

        // Merge accepts a batch of 3 files and refuses 4.
        Assert.True(policy.EvaluateBatch(FreemiumFeature.Merge, 3).IsAllowed);
        Assert.False(policy.EvaluateBatch(FreemiumFeature.Merge, 4).IsAllowed);
        // The third argument decides the result even though the file has one page. Watermark
        // allows 10 and refuses 11, while Merge has no cap at 11.
        Assert.True(policy.EvaluatePdfInput(FreemiumFeature.Watermark, pdf, 10).IsAllowed);
        Assert.False(policy.EvaluatePdfInput(FreemiumFeature.Watermark, pdf, 11).IsAllowed);
        Assert.True(policy.EvaluatePdfInput(FreemiumFeature.Merge, pdf, 11).IsAllowed);
        // The optimisation cap belongs to the Extreme profile: a value of 4 is refused there but
        // allowed with Standard.
        Assert.True(policy.EvaluateOptimize(pdf, 3, FreemiumOptimizationProfile.Extreme).IsAllowed);
        Assert.False(policy.EvaluateOptimize(pdf, 4, FreemiumOptimizationProfile.Extreme).IsAllowed);
        Assert.True(policy.EvaluateOptimize(pdf, 4, FreemiumOptimizationProfile.Standard).IsAllowed);
        // These features are trimmed rather than refused. ConvertToWord on 12 pages keeps 3,
        // PdfToImages on 2 keeps both, and ExtractImages on 40 keeps 5 items.
        Assert.Equal(3, policy.EvaluatePdfInput(FreemiumFeature.ConvertToWord, pdf, 12).LimitedPages);
        Assert.Equal(2, policy.EvaluatePdfInput(FreemiumFeature.PdfToImages, pdf, 2).LimitedPages);
        Assert.Equal(5, policy.EvaluatePdfInput(FreemiumFeature.ExtractImages, pdf, 40).LimitedItems);
        // Called without a count, a free-plan Merge must still require branding.
        Assert.True(policy.EvaluatePdfInput(FreemiumFeature.Merge, pdf).RequiresBranding);
    }
}
