using System;
using System.Collections.Generic;

namespace ZaltaNix.Helpers;

/// <summary>
/// Order-sensitive int-ID equality.
/// <para>
/// Returns <c>true</c> when both sequences have the same length and the same element at
/// every index; operands are never mutated. This is not a set comparison: duplicates
/// count, so <c>[1, 1]</c> versus <c>[1, 2]</c> returns <c>false</c>.
/// </para>
/// </summary>
internal static class IntIdSequence
{
    public static bool Equal(IReadOnlyList<int> a, IReadOnlyList<int> b)
    {
        ArgumentNullException.ThrowIfNull(a);
        ArgumentNullException.ThrowIfNull(b);

        // Same instance needs no element walk.
        if (ReferenceEquals(a, b))
        {
            return true;
        }

        int count = a.Count;
        // Different lengths differ even when one is a prefix of the other.
        if (count != b.Count)
        {
            return false;
        }

        for (int i = 0; i < count; i++)
        {
            if (a[i] != b[i])
            {
                return false;
            }
        }

        return true;
    }
}
