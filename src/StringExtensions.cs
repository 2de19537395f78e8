/*
 * Invariant-culture case-insensitive helpers: ContainsIgnoreCase gives false for a null source,
 * and EqualsIgnoreCase treats two nulls as equal.
 */
using System;

namespace ObroVio;

public static class StringExtensions
{
    public static bool ContainsIgnoreCase(this string source, string toCheck)
    {
        return source?.IndexOf(toCheck, StringComparison.InvariantCultureIgnoreCase) >= 0;
    }

    public static bool EqualsIgnoreCase(this string source, string toCheck)
    {
        return string.Equals(source, toCheck, StringComparison.InvariantCultureIgnoreCase);
    }
}
