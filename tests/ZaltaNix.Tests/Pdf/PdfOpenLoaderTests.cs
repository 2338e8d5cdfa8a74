using GdPicture14;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Outline;
using UglyToad.PdfPig.Outline.Destinations;
using UglyToad.PdfPig.Writer;
using ZaltaNix.Views.Content.Viewer.Pdf;

namespace ZaltaNix.Tests.Pdf;

public class PdfOpenLoaderTests
{
    [Fact]
    public void LoadInMemory_GivesNoDocumentOnFailure_AndADocumentThatOutlivesItsFile()
    {
        var dir = Directory.CreateTempSubdirectory("pdf-open-");
        try
        {
            var notPdf = Path.Combine(dir.FullName, "not.pdf");
            File.WriteAllText(notPdf, "plain text");
            var failed = PdfOpenLoader.LoadInMemory(notPdf);
            Assert.Null(failed.Pdf);
            Assert.NotEqual(GdPictureStatus.OK, failed.Status);

            var path = Path.Combine(dir.FullName, "outline.pdf");
            File.WriteAllBytes(path, TwoPagesWithOutline());
            var loaded = PdfOpenLoader.LoadInMemory(path);
            using var pdf = loaded.Pdf;
            Assert.Equal(GdPictureStatus.OK, loaded.Status);

            // Loaded into memory: the package file can go away while the document is open.
            File.Delete(path);
            Assert.Equal(2, pdf!.GetBookmarkCount());
            Assert.Equal("Chapter", pdf.GetBookmarkTitle(pdf.GetBookmarkRootID()));
        }
        finally
        {
            dir.Delete(true);
        }
    }

    private static byte[] TwoPagesWithOutline()
    {
        using var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        for (var i = 1; i <= 2; i++)
            builder.AddPage(595, 842).AddText($"Page {i}", 12, new PdfPoint(50, 700), font);
        var section = new DocumentBookmarkNode("Section", 1,
            new ExplicitDestination(2, ExplicitDestinationType.FitPage, ExplicitDestinationCoordinates.Empty), []);
        builder.Bookmarks = new Bookmarks([
            new DocumentBookmarkNode("Chapter", 0,
                new ExplicitDestination(1, ExplicitDestinationType.FitPage, ExplicitDestinationCoordinates.Empty), [section]),
        ]);
        return builder.Build();
    }
}
