/*
 * Checks the static rules that pick the file a presentation opens, find an HTML entry page on
 * disk, decide export eligibility and the text of the save dialog, measure download progress and
 * build the label filter options. Each test instance gets a fresh temporary directory. File builds
 * in-memory file rows with presentation code c1, and Write creates real files under the temporary
 * directory so path checks see actual disk state. No database or server is used.
 */
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Tests.AppLogic;

/// <summary>Which file a presentation opens and exports, and how its download is measured.</summary>
public class PresentationContentRulesTests : IDisposable
{
    /// <summary>
    /// A per-instance temporary directory, deleted recursively in Dispose.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("zn-pres-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void ContentFile_MainPathWins_PdfSkipsThumbnail_UnknownTypeJudgedByExtension()
    {
        var thumb = File(1, "thumb.png");
        var pdf = File(2, "presentation.pdf");
        var other = File(3, "appendix.pdf");

        var pres = new PresentationEntity { Type = "PDF", Code = "c1" };
        // With type PDF and no MainPath, the file named presentation.pdf is chosen over the
        // thumbnail and the other PDF, whatever the list order.
        Assert.Same(pdf, PresentationContentResolver.SelectContentFile(pres, [thumb, other, pdf]));
        // MainPath is matched to a file's path with its leading slash ignored, and it takes
        // precedence over the default name.
        pres.MainPath = "/appendix.pdf";
        Assert.Same(other, PresentationContentResolver.SelectContentFile(pres, [thumb, pdf, other]));
        // A PDF presentation whose only file is a thumbnail has no content file.
        Assert.Null(PresentationContentResolver.SelectContentFile(new PresentationEntity { Type = "PDF" }, [thumb]));

        var unknown = new PresentationEntity { Type = "Mystery" };
        // The path is empty, so the extension comes from the URL with its query dropped, ignoring
        // case.
        var video = File(4, "", url: "https://cdn.example/v/clip.MP4?sig=1");
        // For an unknown type the file is judged by its extension: the .txt file is skipped and
        // the video is picked.
        Assert.Same(video, PresentationContentResolver.SelectContentFile(unknown, [File(5, "notes.txt"), video]));
        Assert.Equal(ViewerContentType.Video, PresentationContentResolver.DetectContentType(unknown, video));
        // The type text is matched loosely, so "ms word" still maps to Office.
        Assert.Equal(ViewerContentType.Office, PresentationContentResolver.DetectContentType(new PresentationEntity { Type = "ms word" }, null));
        // An unrecognised type with an external URL is shown as HTML.
        Assert.Equal(ViewerContentType.Html, PresentationContentResolver.DetectContentType(new PresentationEntity { Type = "?", ExternalUrl = "https://x" }, null));
        // An unknown type with no file falls through to Unsupported.
        Assert.Equal(ViewerContentType.Unsupported, PresentationContentResolver.DetectContentType(unknown, null));
    }

    [Fact]
    public void HtmlEntry_MainPathFileOrFolder_ThenRootIndex_ThenShallowestIndex()
    {
        // There is no root index yet, and site/index.html sits shallower than deep/a/index.html,
        // so it is chosen.
        Write("deep/a/index.html");
        Write("site/index.html");
        Assert.Equal(Path.Combine(_dir, "site", "index.html"), PresentationContentResolver.FindMainHtmlFile(_dir, null));
        // A MainPath naming a folder resolves to that folder's index file.
        Assert.Equal(Path.Combine(_dir, "site", "index.html"), PresentationContentResolver.FindMainHtmlFile(_dir, "site"));
        Write("start.htm");
        // A leading slash on MainPath is stripped before the file is looked up.
        Assert.Equal(Path.Combine(_dir, "start.htm"), PresentationContentResolver.FindMainHtmlFile(_dir, "/start.htm"));
        Write("index.htm");
        // A MainPath that climbs out of the directory is ignored, and the root index.htm written
        // just before is used.
        Assert.Equal(Path.Combine(_dir, "index.htm"), PresentationContentResolver.FindMainHtmlFile(_dir, "../outside.html"));
        // A directory that does not exist gives no entry file.
        Assert.Null(PresentationContentResolver.FindMainHtmlFile(Path.Combine(_dir, "missing"), null));
        // a/../../x.pdf resolves above the directory, so no local path is returned.
        Assert.Null(PresentationContentResolver.GetMainFileLocalPath(new PresentationEntity { MainPath = "a/../../x.pdf" }, _dir));
    }

    [Fact]
    public void MainContentOnDisk_ChecksTheFileTheViewerOpens()
    {
        var pdf = File(1, "presentation.pdf");
        var pres = new PresentationEntity { Type = "PDF" };
        // Maps a file row to its location under the temporary directory, as the viewer would open
        // it.
        string Local(PresentationFileEntity f) => Path.Combine(_dir, f.Path);

        // Before the file is written the check fails, so it reads the disk rather than the rows.
        Assert.False(PresentationContentResolver.IsMainContentOnDisk(pres, [pdf], Local, _dir));
        Write("presentation.pdf");
        Assert.True(PresentationContentResolver.IsMainContentOnDisk(pres, [pdf], Local, _dir));
        // A URL presentation with an external URL counts as available with no files at all.
        Assert.True(PresentationContentResolver.IsMainContentOnDisk(new PresentationEntity { Type = "URL", ExternalUrl = "https://x" }, [], Local, _dir));
        // An HTML presentation needs an HTML entry on disk; the PDF row does not count for it.
        Assert.False(PresentationContentResolver.IsMainContentOnDisk(new PresentationEntity { Type = "HTML" }, [pdf], Local, _dir));
    }

    [Fact]
    public void Export_OnlyAllowedSingleFileTypes_PicksFileOnDisk_NamesAndFoldersForTheDialog()
    {
        // Export needs CanBeExported and a single-file type; HTML stays refused even when it is
        // allowed.
        Assert.True(PresentationExport.IsAllowed(new PresentationEntity { Type = "PDF", CanBeExported = true }));
        Assert.False(PresentationExport.IsAllowed(new PresentationEntity { Type = "PDF" }));
        Assert.False(PresentationExport.IsAllowed(new PresentationEntity { Type = "HTML", CanBeExported = true }));

        var pres = new PresentationEntity { Type = "PowerPoint", Name = "Q3: Results?" };
        var pptx = File(1, "presentation.pptx");
        var ppt = File(2, "old/deck.ppt");
        // The first delegate gives each file's path and the second says whether that path exists.
        // Only deck.ppt "exists", so it wins over presentation.pptx.
        Assert.Same(ppt, PresentationExport.SelectExportFile(pres, [pptx, ppt], f => "/p/" + f.Path, p => p.EndsWith(".ppt")));
        // When no candidate exists on disk there is nothing to export.
        Assert.Null(PresentationExport.SelectExportFile(pres, [pptx], f => "/p/" + f.Path, _ => false));

        // The ":" and "?" in the name become "_", and the extension is taken from the chosen path.
        Assert.Equal("Q3_ Results_.pptx", PresentationExport.SuggestedFileName(pres, "/p/presentation.pptx"));
        // A name made only of dots and spaces falls back to the file's own name.
        Assert.Equal("deck.pdf", PresentationExport.SuggestedFileName(new PresentationEntity { Name = " .. " }, "/p/deck.pdf"));
        // The extension is matched ignoring case and gives a typed filter, followed by All files.
        Assert.Equal("PDF document (*.pdf)|*.pdf|All files (*.*)|*.*", PresentationExport.BuildFilter("/p/a.PDF"));
        // With no extension, only All files is offered.
        Assert.Equal("All files (*.*)|*.*", PresentationExport.BuildFilter("/p/README"));
        // "/gone" fails the existence check, so the next candidate "/dl" is used.
        Assert.Equal("/dl", PresentationExport.ResolveInitialDirectory("/gone", "/dl", "/docs", d => d != "/gone"));
        // A blank directory is not remembered.
        Assert.Null(PresentationExport.DirectoryToRemember("  "));
    }

    [Fact]
    public void DownloadProgress_SkipsUnknownSizes_StaysWithinZeroAndOne()
    {
        // The unknown size -1 is skipped: 100 + 200 = 300.
        Assert.Equal(300, PresentationDownloadProgress.SumExpectedBytes([File(1, "a", size: 100), File(2, "b", size: -1), File(3, "c", size: 200)]));
        // 150 / 300 = 0.5.
        Assert.Equal(0.5, PresentationDownloadProgress.FromBytes(150, 300));
        // More bytes than expected is clamped to 1.0.
        Assert.Equal(1.0, PresentationDownloadProgress.FromBytes(400, 300));
        // An expected total of zero gives 0.0 and no division.
        Assert.Equal(0.0, PresentationDownloadProgress.FromBytes(50, 0));
    }

    [Fact]
    public void LabelFilter_OptionsDeduplicatedAndSorted_SearchMatchesNameOrSlug()
    {
        // Labels are trimmed, de-duplicated ignoring case (" alpha " kept over "ALPHA"), stripped
        // of blanks and nulls, and sorted ignoring case, with "All labels" first.
        Assert.Equal(["All labels", "alpha", "Beta"], PresentationLabelFilter.Options(["Beta", " alpha ", "ALPHA", "", null]));
        // A case-insensitive substring of the name is enough.
        Assert.True(PresentationLabelFilter.MatchesNameOrSlug("Cardiology", "cardio-2024", "CARDIO"));
        // The slug is searched as well when the name does not match.
        Assert.True(PresentationLabelFilter.MatchesNameOrSlug("Heart", "cardio-2024", "2024"));
        // Blank search text matches nothing.
        Assert.False(PresentationLabelFilter.MatchesNameOrSlug("Heart", null, "  "));
    }

    /// <summary>
    /// Builds an in-memory row; a missing URL becomes an empty string.
    /// </summary>
    private static PresentationFileEntity File(int id, string path, string? url = null, long size = 0) =>
        new() { Id = id, Path = path, Url = url ?? string.Empty, Size = size, PresentationCode = "c1" };

    private void Write(string relative)
    {
        var full = Path.Combine(_dir, relative);
        // Creates the parent folders so nested paths can be written.
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        System.IO.File.WriteAllText(full, "x");
    }
}
