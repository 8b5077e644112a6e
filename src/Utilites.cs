/*
 * Small helpers that compute travel time as distance over speed and split CamelCase names into
 * spaced words.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public static class Utilites
{
    public static float GetTime(float distance, float speed) => distance / speed;
    public static float GetTime(Vector2 from, Vector2 to, float speed)
    {
        float distance = Vector2.Distance(from, to);
        return distance / speed;
    }
    /// <summary>
    /// The first pass splits before the last capital of a run, so "HTMLParser" becomes "HTML
    /// Parser". The second pass splits between a lowercase letter and a following capital, so
    /// "AdWatched" becomes "Ad Watched".
    /// </summary>
    public static string SplitCamelCase(string str)
    {
        return Regex.Replace(
                Regex.Replace(
                    str,
                    @"(\P{Ll})(\P{Ll}\p{Ll})",
                    "$1 $2"
                ),
                @"(\p{Ll})(\P{Ll})",
                "$1 $2"
                );
    }
}
