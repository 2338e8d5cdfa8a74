/*
 * Builds two small strings for a PDF page change: a JSON object with an optional presentationId
 * plus oldPageNumber, and a "Page N" label. For example, Format(null, 3) gives
 * {"oldPageNumber":3}. PageUri(0) gives "Page 1", because Math.Max raises values below 1.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using GdPicture14;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.ViewModels;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Content.Viewer.Pdf
{
    public static class PdfChangePageEventData
    {
        // presentationData = { "presentationId": <id>, "oldPageNumber": <n> }
        // presentationId is omitted when it is not known.
        public static string Format(int? presentationId, int oldPageNumber)
        {
            if (presentationId is not int id)
                return $"{{\"oldPageNumber\":{oldPageNumber}}}";
            return $"{{\"presentationId\":{id},\"oldPageNumber\":{oldPageNumber}}}";
        }

        public static string PageUri(int displayPage1)
            => $"Page {Math.Max(1, displayPage1)}";
    }
}
