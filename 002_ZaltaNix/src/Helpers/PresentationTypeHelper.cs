/*
 * Turns a presentation's raw type text into the PresentationType enum by case-insensitive exact
 * match. It also offers predicates that group those types, such as the PDF-like and Office kinds,
 * and a readiness check for opening. Blank or unrecognized text becomes Unknown.
 */
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

public static class PresentationTypeHelper
{
    public static PresentationType Parse(string? raw)
    {
        // Input is not trimmed, so " PDF" or "PDF " fails every test below and returns Unknown.
        if (string.IsNullOrEmpty(raw))
        {
            return PresentationType.Unknown;
        }

        if (raw.Equals("HTML", StringComparison.OrdinalIgnoreCase))
        {
            return PresentationType.Html;
        }

        if (raw.Equals("PDF", StringComparison.OrdinalIgnoreCase))
        {
            return PresentationType.Pdf;
        }

        if (raw.Equals("EPUB", StringComparison.OrdinalIgnoreCase))
        {
            return PresentationType.EPub;
        }

        if (raw.Equals("VIDEO", StringComparison.OrdinalIgnoreCase))
        {
            return PresentationType.Video;
        }

        if (raw.Equals("POWERPOINT", StringComparison.OrdinalIgnoreCase))
        {
            return PresentationType.PowerPoint;
        }

        // The spreadsheet and document kinds use two-word labels with a single space, so plain
        // "EXCEL" or "WORD" maps to Unknown.
        if (raw.Equals("MS EXCEL", StringComparison.OrdinalIgnoreCase))
        {
            return PresentationType.Excel;
        }

        if (raw.Equals("URL", StringComparison.OrdinalIgnoreCase))
        {
            return PresentationType.Url;
        }

        if (raw.Equals("MS WORD", StringComparison.OrdinalIgnoreCase))
        {
            return PresentationType.Word;
        }

        if (raw.Equals("IMAGE", StringComparison.OrdinalIgnoreCase))
        {
            return PresentationType.Image;
        }

        return PresentationType.Unknown;
    }

    /// <summary>
    /// EPub counts as a PDF type alongside Pdf.
    /// </summary>
    public static bool IsPdfType(PresentationType type)
        => type is PresentationType.Pdf or PresentationType.EPub;

    public static bool IsOfficeType(PresentationType type)
        => type is PresentationType.PowerPoint or PresentationType.Excel or PresentationType.Word;

    public static bool IsVideoType(PresentationType type)
        => type == PresentationType.Video;

    public static bool IsHtmlType(PresentationType type)
        => type == PresentationType.Html;

    public static bool IsUrlType(PresentationType type)
        => type == PresentationType.Url;

    /// <summary>
    /// This overload checks the raw text without parsing it, so "url" gives true and " URL" gives
    /// false, the same as Parse would.
    /// </summary>
    public static bool IsUrlType(string? raw)
        => raw is not null && raw.Equals("URL", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True when the player can open the entry: hosted URLs are always ready, file-backed
    /// presentations require a completed local install pack.
    /// </summary>
    public static bool IsReadyToOpen(PresentationEntity presentation)
    {
        // A null presentation throws here instead of counting as not ready.
        ArgumentNullException.ThrowIfNull(presentation);
        return IsUrlType(presentation.Type) || presentation.Installed;
    }

    public static bool IsImageType(PresentationType type)
        => type == PresentationType.Image;
}
