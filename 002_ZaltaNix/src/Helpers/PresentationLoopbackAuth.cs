/*
 * Creates a per-run secret, puts it into a page script that attaches it to API requests, and
 * checks it when requests arrive. The value from CreateSecret goes both into DocumentStartScript
 * and into SecretsMatch as the expected value, and ReadPresentedSecret supplies the presented one.
 * IsProtectedApiPath picks the paths that need the check.
 */
namespace ZaltaNix.Helpers;

using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

using GenHTTP.Api.Protocol;

/// <summary>
/// Per-run shared secret for the loopback web-asset host. The in-page fetch/XHR shim forwards it as
/// the `X-ML-LOOPBACK` header on same-origin `/zaltanix/api/...` calls; it may also arrive as a
/// query parameter or cookie.
/// </summary>
internal static class PresentationLoopbackAuth
{
    public const string HeaderName = "X-ML-LOOPBACK";
    public const string QueryName = "ml_s";
    public const string CookieName = "ml_loopback";

    /// <summary>
    /// 32 random bytes become 64 uppercase hex characters, which hold no quote or backslash and so
    /// can sit directly inside the script's string literal.
    /// </summary>
    public static string CreateSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

    /// <summary>
    /// Matches the substring anywhere in the path, ignoring case, so "/x/ZaltaNix/API/items"
    /// counts; a null or empty path never does.
    /// </summary>
    public static bool IsProtectedApiPath(string? path) =>
        !string.IsNullOrEmpty(path)
        && path.Contains("/zaltanix/api", StringComparison.OrdinalIgnoreCase);

    public static bool SecretsMatch(string? expected, string? presented)
    {
        if (string.IsNullOrEmpty(expected) || string.IsNullOrEmpty(presented))
            return false;
        // FixedTimeEquals needs inputs of equal length; after this check it compares the strings'
        // UTF-16 bytes in time that does not depend on where they first differ.
        if (expected.Length != presented.Length)
            return false;
        return CryptographicOperations.FixedTimeEquals(
            MemoryMarshal.AsBytes(expected.AsSpan()),
            MemoryMarshal.AsBytes(presented.AsSpan()));
    }

    /// <summary>
    /// The header wins over the query, and the query over the cookie; an empty value falls through
    /// to the next source, and null means no source carried a value.
    /// </summary>
    public static string? ReadPresentedSecret(IRequest request)
    {
        var header = request.Header.Headers.GetEntry(HeaderName);
        if (!string.IsNullOrEmpty(header))
            return header;

        var query = request.Header.Query.GetEntry(QueryName);
        if (!string.IsNullOrEmpty(query))
            return query;

        var cookie = request.Header.Headers.GetCookie(CookieName);
        return string.IsNullOrEmpty(cookie) ? null : cookie;
    }

    /// <summary>
    /// The fetch wrapper takes headers from init or from a Request object and adds the secret only
    /// for URLs containing "/zaltanix/api". XHR records the URL in open and adds the header in
    /// send, swallowing any setRequestHeader error.
    /// </summary>
    public static string DocumentStartScript(string secret) =>
        "(function(){\r\n"
        + "  var s='" + secret + "';\r\n"
        + "  var origFetch=window.fetch;\r\n"
        + "  if (typeof origFetch==='function'){\r\n"
        + "    window.fetch=function(input,init){\r\n"
        + "      init=init||{};\r\n"
        + "      var headers=new Headers(init.headers||(input&&typeof input!=='string'&&input.headers)||{});\r\n"
        + "      var url=typeof input==='string'?input:(input&&input.url)||'';\r\n"
        + "      if (String(url).indexOf('/zaltanix/api')!==-1)\r\n"
        + "        headers.set('X-ML-LOOPBACK',s);\r\n"
        + "      init.headers=headers;\r\n"
        + "      return origFetch.call(this,input,init);\r\n"
        + "    };\r\n"
        + "  }\r\n"
        + "  var XO=XMLHttpRequest.prototype.open;\r\n"
        + "  var XS=XMLHttpRequest.prototype.send;\r\n"
        + "  XMLHttpRequest.prototype.open=function(method,url){\r\n"
        + "    this.__mlLoopbackUrl=url;\r\n"
        + "    return XO.apply(this,arguments);\r\n"
        + "  };\r\n"
        + "  XMLHttpRequest.prototype.send=function(){\r\n"
        + "    try{\r\n"
        + "      if (this.__mlLoopbackUrl && String(this.__mlLoopbackUrl).indexOf('/zaltanix/api')!==-1)\r\n"
        + "        this.setRequestHeader('X-ML-LOOPBACK',s);\r\n"
        + "    }catch(e){}\r\n"
        + "    return XS.apply(this,arguments);\r\n"
        + "  };\r\n"
        + "})();";
}
