// Merge, Split, Reorder, Remove pages and Rotate through their view models as the program builds
// them, on real files; the rules they rest on; and their screens with pages loaded or with none.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BeldeRia.Avalonia.Controls;
using BeldeRia.Avalonia.Views;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Services;
using BeldeRia.Core.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace BeldeRia.Tests;

/// <summary>
/// Each test builds its source PDFs with a distinct width per page. Reading the widths back with
/// Widths then shows which source page landed where in an output file.
/// </summary>
public class PageToolsTests
{
    /// <summary>Each page's width in points, which the tests give a different value per source page.</summary>
    private static int[] Widths(string path)
    {
        // Import mode opens the file for reading its pages. The using statement disposes the
        // document once the array is built.
        using var document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        // Rounding turns 210.0 points back into 210, so the widths compare equal to the integers
        // they were created from.
        return document.Pages.Cast<PdfPage>().Select(page => (int)Math.Round(page.Width.Point)).ToArray();
    }

    /// <summary>
    /// Every page is 400 points high and only the width varies. For example, widths 220 and 221
    /// give a two-page file of 220x400 and 221x400.
    /// </summary>
    private static string Source(string folder, string name, params int[] widths)
        => TestHost.MakePdf(Path.Combine(folder, name), widths.Select(width => ((double)width, 400.0)).ToArray());

    [AvaloniaFact]
    public async Task Merge_writes_all_pages_in_queue_order_and_a_fourth_file_gets_the_free_plan_batch_message()
    {
        var folder = TestHost.NewFolder();
        var a = Source(folder, "a.pdf", 210);
        var b = Source(folder, "b.pdf", 220, 221);
        var c = Source(folder, "c.pdf", 230);
        var output = Path.Combine(folder, "merged.pdf");
        // The picker answers in queue order: the three sources for PickFiles, then the merged
        // output path, then four.pdf for the second merge.
        var viewModel = TestHost.Create<MergeViewModel>(new AnsweringPicker(new List<string> { a, b, c }, output, Path.Combine(folder, "four.pdf")));

        await viewModel.PickFilesCommand.ExecuteAsync(null);
        // Moving the first file down swaps it with b, giving b, a, c.
        viewModel.MoveFileDownCommand.Execute(viewModel.Files[0]); // b, a, c
        // MoveFile(2, 0) brings c from index 2 to the front, giving c, b, a. The output should
        // then read 230, b's 220 and 221, then 210.
        viewModel.MoveFile(2, 0);                                  // c, b, a: the drop of a drag
        await viewModel.MergeFiles();

        Assert.True(viewModel.IsSuccessState);
        Assert.Equal(output, viewModel.CompletedOutputPath);
        Assert.Equal([230, 220, 221, 210], Widths(output));
        // OrderNumber is renumbered from 1 after the moves, so it matches queue position.
        Assert.Equal([1, 2, 3], viewModel.Files.Select(file => file.OrderNumber));

        // A fourth file exceeds the free-plan batch of 3. The merge must end in the error state,
        // and four.pdf, the next picker answer, must not exist.
        await viewModel.AddFile(Source(folder, "d.pdf", 240));
        await viewModel.MergeFiles();

        Assert.True(viewModel.IsErrorState);
        Assert.Contains("up to 3 files per batch", viewModel.WorkflowMessage);
        Assert.False(File.Exists(Path.Combine(folder, "four.pdf")));
    }

    [AvaloniaFact]
    public async Task Split_writes_one_file_per_page_into_the_chosen_folder()
    {
        var folder = TestHost.NewFolder();
        var target = TestHost.NewFolder();
        // The picker supplies the target folder, and the dialog answers Overwrite if it is asked
        // about existing files.
        var viewModel = TestHost.Create<SplitViewModel>(new AnsweringPicker(target), new AnsweringDialog());

        await viewModel.SelectFile(Source(folder, "doc.pdf", 210, 220, 230));
        await viewModel.ExecuteSplit();

        Assert.True(viewModel.IsSuccessState);
        // Output names are the source stem plus _page and a number counted from 1. Order() removes
        // any dependence on the order of the directory listing.
        Assert.Equal(["doc_page1.pdf", "doc_page2.pdf", "doc_page3.pdf"], Directory.GetFiles(target).Select(Path.GetFileName).Order());
        // The second output file holds only the source's second page, which is 220 points wide.
        Assert.Equal([220], Widths(Path.Combine(target, "doc_page2.pdf")));
    }

    /// <summary>
    /// Runs once per answer to the existing-file question. The question is always raised here
    /// because out.pdf already exists.
    /// </summary>
    [AvaloniaTheory]
    [InlineData(ExistingFileResolution.Overwrite)]
    [InlineData(ExistingFileResolution.SaveAsCopy)]
    [InlineData(ExistingFileResolution.Cancel)]
    public async Task Reorder_saves_pages_in_the_moved_order_and_an_existing_output_follows_the_answer(ExistingFileResolution answer)
    {
        var folder = TestHost.NewFolder();
        // The output is created beforehand as one 500-point page, so its width shows whether the
        // save replaced it.
        var output = Source(folder, "out.pdf", 500);
        // The file name expected from SaveAsCopy: the stem with _1 appended.
        var copy = Path.Combine(folder, "out_1.pdf");
        var viewModel = TestHost.Create<ReorderViewModel>(new AnsweringPicker(output), new AnsweringDialog(answer));

        await viewModel.SelectFile(Source(folder, "doc.pdf", 210, 220, 230));
        // Moving page 3 to the front gives the widths 230, 210, 220.
        viewModel.MovePage(2, 0);
        // Records CanExecute at each CanExecuteChanged raised from here on, including during the
        // save.
        var chooseButton = TestHost.ButtonStates(viewModel.ChooseOutputLocationCommand);
        await viewModel.SaveReorder();

        int[] reordered = [230, 210, 220];
        switch (answer)
        {
            case ExistingFileResolution.Overwrite:
                Assert.Equal(reordered, Widths(output));
                Assert.False(File.Exists(copy));
                // The choose-output button was seen disabled at the first change and enabled at
                // the second.
                Assert.Equal([false, true], chooseButton);
                break;
            // SaveAsCopy leaves the original untouched and writes the reordered pages to
            // out_1.pdf, which becomes the completed path.
            case ExistingFileResolution.SaveAsCopy:
                Assert.Equal([500], Widths(output));
                Assert.Equal(reordered, Widths(copy));
                Assert.Equal(copy, viewModel.CompletedOutputPath);
                break;
            // Cancel writes nothing and leaves the view model in the error state.
            default:
                Assert.Equal([500], Widths(output));
                Assert.False(File.Exists(copy));
                Assert.True(viewModel.IsErrorState);
                break;
        }
    }

    [AvaloniaFact]
    public async Task Remove_pages_saves_without_the_chosen_pages()
    {
        var folder = TestHost.NewFolder();
        var output = Path.Combine(folder, "out.pdf");
        var viewModel = TestHost.Create<RemovePagesViewModel>(new AnsweringPicker(output));

        await viewModel.SelectFile(Source(folder, "doc.pdf", 210, 220, 230, 240, 250, 260));
        // Pages 2, 3 and 5 become the pattern "2-3,5"; a save location can be chosen from the first mark on.
        var chooseButton = TestHost.ButtonStates(viewModel.ChooseOutputLocationCommand);
        // Marks are made out of numeric order, and the button must already be enabled after each
        // single mark.
        foreach (var number in new[] { 5, 2, 3 })
        {
            // Pages are looked up by OriginalNumber, their number in the source, not by their
            // position in the list.
            viewModel.RemovePage(viewModel.Pages.Single(page => page.OriginalNumber == number));
            Assert.True(chooseButton.Last());
        }

        await viewModel.ExecuteRemove();

        Assert.True(viewModel.IsSuccessState);
        // Pages 1, 4 and 6 remain, with widths 210, 240 and 260.
        Assert.Equal([210, 240, 260], Widths(output));
    }

    [AvaloniaFact]
    public async Task Remove_pages_keeps_its_document_on_screen_when_every_page_is_marked()
    {
        // No picker or dialog is given, because this test only selects and marks pages and never
        // saves.
        var viewModel = TestHost.Create<RemovePagesViewModel>();
        await viewModel.SelectFile(Source(TestHost.NewFolder(), "doc.pdf", 210, 220));
        var view = new RemovePagesView();
        var window = new Window { Content = view, DataContext = viewModel, Width = 1400, Height = 900 };
        window.Show();
        // Loops over a snapshot of Pages, so marking a page cannot disturb the enumeration.
        foreach (var page in viewModel.Pages.ToList())
        {
            viewModel.RemovePage(page);
        }

        // Runs pending UI-thread work so that bindings and visibility reflect the marks before the
        // visual tree is read.
        Dispatcher.UIThread.RunJobs();
        // Only TextBlocks that are effectively visible count as shown, meaning they and all their
        // ancestors are visible.
        var shown = view.GetVisualDescendants().OfType<TextBlock>().Where(text => text.IsEffectivelyVisible).Select(text => text.Text).ToList();
        // With every page marked, the view keeps the document and its Restore All button on screen
        // instead of the empty message. Removal itself is disabled, since no page would remain.
        Assert.DoesNotContain("No PDF loaded", shown);
        Assert.Contains("Restore All", shown);
        Assert.False(viewModel.CanRemovePages);
        // Restoring clears the marks, and both pages stay listed.
        viewModel.RestoreAllPages();
        Assert.Equal(2, viewModel.Pages.Count);
        window.Close();
    }

    /// <summary>
    /// Cases run on six pages of widths 210 to 260. "-2, 5-" removes 1–2 and 5–6, leaving pages 3
    /// and 4. "4-3, 9, x" removes 3–4 and drops the out-of-range 9 and the non-number x. A blank
    /// pattern removes nothing.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("-2, 5-", new[] { 230, 240 })]
    [InlineData("4-3, 9, x", new[] { 210, 220, 250, 260 })]
    [InlineData(" ", new[] { 210, 220, 230, 240, 250, 260 })]
    public void Page_patterns_take_numbers_ranges_and_open_ends_and_drop_the_rest(string pattern, int[] remaining)
    {
        var folder = TestHost.NewFolder();
        var output = Path.Combine(folder, "out.pdf");

        // Calls PdfService from the container directly, so each pattern reaches the service
        // exactly as written.
        TestHost.Services.GetRequiredService<PdfService>().RemovePages(Source(folder, "doc.pdf", 210, 220, 230, 240, 250, 260), output, pattern);

        Assert.Equal(remaining, Widths(output));
    }

    [AvaloniaFact]
    public void Removing_every_page_is_refused_and_writes_nothing()
    {
        var folder = TestHost.NewFolder();
        var output = Path.Combine(folder, "out.pdf");

        // "1-" covers both pages of the two-page file, and the service must throw with the message
        // checked below.
        var error = Assert.Throws<InvalidOperationException>(() => TestHost.Services.GetRequiredService<PdfService>().RemovePages(Source(folder, "doc.pdf", 210, 220), output, "1-"));

        Assert.Equal("Cannot remove all pages from the PDF. At least one page must remain.", error.Message);
        // The refusal leaves no output file behind.
        Assert.False(File.Exists(output));
    }

    [AvaloniaFact]
    public void Free_plan_output_carries_the_branding()
    {
        var folder = TestHost.NewFolder();
        var output = Path.Combine(folder, "out.pdf");

        // Merges two one-page files with the free plan in effect, so the output has two pages.
        TestHost.Services.GetRequiredService<PdfService>().MergePdfs([Source(folder, "a.pdf", 300), Source(folder, "b.pdf", 400)], output);

        // Reads the output's text with pdftotext, written to standard output through "-".
        var text = DocumentToolsTests.Tool("pdftotext", output, "-").Output;
        // Splitting on the branding line gives one more piece than there are occurrences, so a
        // count of 2 means one branding line per page.
        Assert.Equal(2, text.Split("Generated with BeldeRia Free Version").Length - 1);
    }

    [AvaloniaFact]
    public async Task Rotate_saves_each_page_with_its_chosen_angle()
    {
        var folder = TestHost.NewFolder();
        var output = Path.Combine(folder, "out.pdf");
        var viewModel = TestHost.Create<RotateViewModel>(new AnsweringPicker(output), new AnsweringDialog());

        await viewModel.SelectFile(Source(folder, "doc.pdf", 210, 220, 230, 240));
        // Page index i is turned i times, so indices 0 to 3 get 0 to 3 quarter turns, which the
        // file should store as 0, 90, 180 and 270.
        for (var page = 1; page < 4; page++)
        {
            for (var turn = 0; turn < page; turn++)
            {
                viewModel.RotatePage(viewModel.Pages[page]);
            }
        }

        await viewModel.ExecuteRotate();

        // Reads each page's saved Rotate value back from the output.
        using (var document = PdfReader.Open(output, PdfDocumentOpenMode.Import))
        {
            Assert.Equal([0, 90, 180, 270], document.Pages.Cast<PdfPage>().Select(page => page.Rotate));
        }

        // With every rotation reset there is nothing to retry.
        var retryButton = TestHost.ButtonStates(viewModel.RetryRotateCommand);
        // The recorder is attached before the reset, so its last entry is CanExecute as read after
        // the reset.
        viewModel.ResetRotationState();
        Assert.False(retryButton.Last());
    }

    [AvaloniaFact]
    public async Task The_screens_show_their_loaded_pages_as_cards_and_previews_are_page_images()
    {
        // One two-page file, 300x400 and 200x400 points, is loaded into all four page screens.
        var folder = TestHost.NewFolder();
        var pdf = Source(folder, "doc.pdf", 300, 200);
        var merge = TestHost.Create<MergeViewModel>();
        var reorder = TestHost.Create<ReorderViewModel>();
        var remove = TestHost.Create<RemovePagesViewModel>();
        var rotate = TestHost.Create<RotateViewModel>();
        await merge.AddFile(pdf);
        await reorder.SelectFile(pdf);
        await remove.SelectFile(pdf);
        await rotate.SelectFile(pdf);

        (Control View, object ViewModel, Type Card)[] screens =
        [
            (new MergeView(), merge, typeof(FileQueueItem)),
            (new ReorderView(), reorder, typeof(ReorderPageCard)),
            (new RemovePagesView(), remove, typeof(RemovePagesPageCard)),
            (new RotateView(), rotate, typeof(Border)),
        ];
        // Each screen is shown in a 1400x900 window. The content of its first ListBoxItem must be
        // the screen's card type, which for RotateView is a plain Border.
        foreach (var (view, viewModel, card) in screens)
        {
            var window = new Window { Content = view, DataContext = viewModel, Width = 1400, Height = 900 };
            window.Show();
            // Runs pending UI work so that layout and item generation finish before the tree is
            // searched.
            Dispatcher.UIThread.RunJobs();
            Assert.IsType(card, view.GetVisualDescendants().OfType<ListBoxItem>().First().Presenter!.Child);
            window.Close();
        }

        // Page 2 of the file is 200 by 400 points, so a 100-pixel-wide preview is 200 high.
        var frame = TestHost.Services.GetRequiredService<IPdfPreviewRenderer>().RenderPagePreview(pdf, 1, 100)!;
        // Index 1 is the second page, so page indices here count from 0.
        Assert.Equal((100, 200), (frame.Width, frame.Height));
        // A value below 128 among the pixels shows the rendered page is not entirely blank.
        Assert.Contains(frame.Pixels, value => value < 128);
    }

    [AvaloniaFact]
    public void The_screens_with_nothing_loaded_show_their_empty_state_card_rounded()
    {
        (Control View, object ViewModel)[] screens =
        [
            (new ReorderView(), TestHost.Create<ReorderViewModel>()),
            (new ImageOcrView(), TestHost.Create<ImageOcrViewModel>()),
            (new ImagesView(), TestHost.Create<ImagesViewModel>()),
            (new MergeView(), TestHost.Create<MergeViewModel>()),
            (new RemovePagesView(), TestHost.Create<RemovePagesViewModel>()),
            (new RotateView(), TestHost.Create<RotateViewModel>()),
        ];
        // Each view gets a new view model with nothing loaded. The first Border with the
        // merge-empty-state class is taken as its empty-state card.
        foreach (var (view, viewModel) in screens)
        {
            var window = new Window { Content = view, DataContext = viewModel };
            window.Show();
            var card = view.GetVisualDescendants().OfType<Border>().First(border => border.Classes.Contains("merge-empty-state"));
            // The card's corner radius must be 20 on all corners.
            Assert.Equal(new CornerRadius(20), card.CornerRadius);
            window.Close();
        }
    }
}
