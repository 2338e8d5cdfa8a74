using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZaltaNix.Helpers;

/// <summary>
/// Windows natural-sort order (<c>StrCmpLogicalW</c>): "Product 2" before "Product 10",
/// and digits compare as numbers rather than character by character. Nulls sort first.
/// </summary>
public sealed class LocalizedStandardComparer : IComparer<string>
{
    public static readonly LocalizedStandardComparer Instance = new();

    [DllImport("shlwapi.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
    private static extern int StrCmpLogicalW(string psz1, string psz2);

    public int Compare(string? x, string? y)
    {
        if (ReferenceEquals(x, y))
        {
            return 0;
        }

        // Null sorts before any string, including an empty one.
        if (x is null)
        {
            return -1;
        }

        if (y is null)
        {
            return 1;
        }

        // StrCmpLogicalW is culture-aware and ignores case, so two different strings can compare
        // as 0.
        return StrCmpLogicalW(x, y);
    }
}
