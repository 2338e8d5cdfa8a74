using GdPicture14;

namespace ZaltaNix.Views.Content.Viewer.Pdf;

/// <summary>
/// Loads a PDF. <see cref="GdPicturePDF.LoadFromFile(string, bool)"/> with
/// <c>true</c> reads the file into RAM so another process can delete or replace it later.
/// </summary>
internal static class PdfOpenLoader
{
    public readonly record struct Result(GdPicturePDF? Pdf, GdPictureStatus Status);

    public static Result LoadInMemory(string path)
    {
        var doc = new GdPicturePDF();
        // The second argument true loads the file into memory, so the file on disk is not held
        // open.
        var status = doc.LoadFromFile(path, true);
        if (status != GdPictureStatus.OK)
        {
            // On failure the document is disposed here and Pdf is null. On success the caller owns
            // the returned document and must dispose it.
            doc.Dispose();
            return new Result(null, status);
        }

        return new Result(doc, status);
    }
}
