// Stand-in for GdPicture14.GdPicturePDF (GdPicture.NET is not served by NuGet here): the reading members this program
// calls, handed on to the PdfPig reader so they return what the file holds.
using System.IO;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Outline;

namespace GdPicture14;

/// <summary>
/// One PDF document. Bookmark and action identifiers are the 1-based positions of the outline items in document order
/// (an item's action shares its identifier); 0 means none.
/// </summary>
public sealed class GdPicturePDF : IDisposable
{
    private PdfDocument? _document;
    private byte[]? _bytes;
    private List<(BookmarkNode Node, IReadOnlyList<BookmarkNode> Siblings, int Index)>? _outline;
    private Dictionary<BookmarkNode, int>? _outlineIds;
    private readonly Dictionary<int, (double Width, double Height)> _pageSizes = [];

    /// <summary>
    /// Opens a PDF file. The stand-in always reads the whole file into memory, so the file on disk is never held open,
    /// whatever <paramref name="loadInMemory"/> says.
    /// </summary>
    public GdPictureStatus LoadFromFile(string filePath, bool loadInMemory) => Load(filePath, string.Empty);

    internal GdPictureStatus Load(string filePath, string password)
    {
        CloseDocument();
        if (!File.Exists(filePath))
            return GdPictureStatus.FileNotFound;
        try
        {
            var bytes = File.ReadAllBytes(filePath);
            _document = PdfDocument.Open(bytes, new ParsingOptions { Password = password ?? string.Empty });
            _bytes = bytes;
            return GdPictureStatus.OK;
        }
        catch
        {
            CloseDocument();
            return GdPictureStatus.GenericError;
        }
    }

    internal int PageCount => _document?.NumberOfPages ?? 0;

    /// <summary>Page size in points (1/72 inch); 1-based page number. Kept per page, as PdfPig parses the page to tell.</summary>
    internal (double Width, double Height) PageSize(int page)
    {
        if (!_pageSizes.TryGetValue(page, out var size))
        {
            var p = _document!.GetPage(page);
            _pageSizes[page] = size = (p.Width, p.Height);
        }

        return size;
    }

    /// <summary>
    /// The text of the page as its words separated by single spaces, in reading order as PdfPig extracts them.
    /// </summary>
    internal string PageText(int page) => string.Join(' ', _document!.GetPage(page).GetWords().Select(w => w.Text));

    internal GdPictureStatus SaveToFile(string filePath)
    {
        if (_bytes is null)
            return GdPictureStatus.WrongState;
        File.WriteAllBytes(filePath, _bytes);
        return GdPictureStatus.OK;
    }

    /// <summary>Number of outline items at every level.</summary>
    public int GetBookmarkCount() => Outline().Count;

    /// <summary>The first top-level outline item, or 0 when the document has no outline.</summary>
    public int GetBookmarkRootID() => Outline().Count > 0 ? 1 : 0;

    public string? GetBookmarkTitle(int bookmarkId) => Item(bookmarkId)?.Node.Title;

    public int GetBookmarkFirstChildID(int bookmarkId) =>
        Item(bookmarkId) is { } item && item.Node.Children.Count > 0 ? _outlineIds![item.Node.Children[0]] : 0;

    public int GetBookmarkNextID(int bookmarkId) =>
        Item(bookmarkId) is { } item && item.Index + 1 < item.Siblings.Count ? _outlineIds![item.Siblings[item.Index + 1]] : 0;

    public int GetBookmarkActionID(int bookmarkId) => Item(bookmarkId) is null ? 0 : bookmarkId;

    /// <summary>
    /// The page of a go-to action in this document; the view (type, coordinates, zoom) is left as given, since the
    /// program reads only the page. Actions to another file or a web address fail with InvalidParameter.
    /// </summary>
    public GdPictureStatus GetActionPageDestination(int actionId, ref PdfDestinationType destinationType, ref int page,
        ref float left, ref float bottom, ref float right, ref float top, ref float zoom)
    {
        if (Item(actionId)?.Node is not DocumentBookmarkNode node)
            return GdPictureStatus.InvalidParameter;

        page = node.PageNumber;
        return GdPictureStatus.OK;
    }

    private (BookmarkNode Node, IReadOnlyList<BookmarkNode> Siblings, int Index)? Item(int id)
    {
        var outline = Outline();
        return id >= 1 && id <= outline.Count ? outline[id - 1] : null;
    }

    private List<(BookmarkNode Node, IReadOnlyList<BookmarkNode> Siblings, int Index)> Outline()
    {
        if (_outline is not null)
            return _outline;

        _outline = [];
        _outlineIds = new Dictionary<BookmarkNode, int>(ReferenceEqualityComparer.Instance);
        // Items whose page cannot be looked up are kept, so one broken entry does not hide the whole outline.
        if (_document is not null && _document.TryGetBookmarks(out var bookmarks, true))
            Number(bookmarks.Roots);
        return _outline;
    }

    private void Number(IReadOnlyList<BookmarkNode> siblings)
    {
        for (var i = 0; i < siblings.Count; i++)
        {
            _outline!.Add((siblings[i], siblings, i));
            _outlineIds![siblings[i]] = _outline.Count;
            Number(siblings[i].Children);
        }
    }

    private void CloseDocument()
    {
        _document?.Dispose();
        _document = null;
        _bytes = null;
        _outline = null;
        _outlineIds = null;
        _pageSizes.Clear();
    }

    public void Dispose() => CloseDocument();
}
