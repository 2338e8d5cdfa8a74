/*
 * Callbacks the presentation server raises into the native shell; some pass results back through a
 * completion action taking a string-keyed dictionary.
 */
using System.Collections.Generic;

namespace ZaltaNix.Services;

/// <summary>Presentation-server callbacks into the native shell.</summary>
public interface IPresentationWebServerDelegate
{
    void ServerDidRequestDismiss();
    void ServerDidRequestShowToolbar();
    /// <summary>
    /// The chosen result arrives later through completion, not as a return value.
    /// </summary>
    void ServerDidRequestOpenCustomerPicker(System.Action<Dictionary<string, object>> completion);
    void ServerDidRequestOpenVideo(string path, Dictionary<string, object> options, System.Action<Dictionary<string, object>> completion);
    void ServerDidRequestOpenBadgeScanner(int eventId, System.Action<Dictionary<string, object>> completion);
    void ServerDidRequestOpenPresentation(int id);
    void ServerDidRequestOpenPresentationByName(string name);
    void ServerDidRequestOpenPresentationPicker();
    /// <summary>
    /// Takes a parsed Uri, unlike ServerDidRequestOpenPdf, which takes a string.
    /// </summary>
    void ServerDidRequestOpenSafari(System.Uri url);
    void ServerDidRequestReloadWebView();
    /// <summary>Open a PDF (absolute path or URI).</summary>
    void ServerDidRequestOpenPdf(string uri);
}
