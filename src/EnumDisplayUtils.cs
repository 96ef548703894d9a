using System;
using System.Text;
using UnityEngine;

/// <summary>
/// CAGE_CREW becomes "Cage Crew". Only spaces start a new word, so digits or symbols inside a word
/// are only lower-cased.
/// </summary>
public static class EnumDisplayUtils
{
    /// <summary>
    /// Converts Enum.ToString() into a Title Case string,
    /// replacing underscores with spaces
    ///
    /// Example:
    /// CAGE_CREW -> Cage Crew
    /// </summary>
    public static string ToDisplayName(this Enum value)
    {
        string raw = value.ToString().Replace("_", " ");

        return ToTitleCase(raw);
    }

    /// <summary>
    /// Converts:
    /// "CAGE CREW"
    ///
    /// into:
    /// "Cage Crew"
    /// </summary>
    private static string ToTitleCase(string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;

        StringBuilder result = new StringBuilder(input.Length);

        bool capitalizeNext = true;

        foreach (char c in input)
        {
            if (c == ' ')
            {
                // Consecutive spaces are kept as they are.
                capitalizeNext = true;
                result.Append(c);
                continue;
            }

            result.Append(
                capitalizeNext
                    ? char.ToUpper(c)
                    : char.ToLower(c)
            );

            capitalizeNext = false;
        }

        return result.ToString();
    }
}
