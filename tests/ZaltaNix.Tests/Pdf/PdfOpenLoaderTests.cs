/*
 * Gives PdfOpenLoader.LoadInMemory a temp file holding plain text and expects no document back
 * with a GdPicture status other than OK. The file is deleted in the finally block.
 */
using GdPicture14;
using ZaltaNix.Views.Content.Viewer.Pdf;

namespace ZaltaNix.Tests.Pdf;

public class PdfOpenLoaderTests
{
    [Fact]
    public void LoadInMemory_GivesNoDocumentOnFailure()
    {
        var notPdf = Path.GetTempFileName();
        try
        {
            File.WriteAllText(notPdf, "plain text");
            var failed = PdfOpenLoader.LoadInMemory(notPdf);
            Assert.Null(failed.Pdf);
            Assert.NotEqual(GdPictureStatus.OK, failed.Status);
        }
        finally
        {
            File.Delete(notPdf);
        }
    }
}
