/*
 * Holds one leaderboard row and sorts rows by rank, so ascending sorts put lower rank numbers
 * first.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

internal sealed class HighscoreEntry : IComparable
{
    internal int PlayerId;
    internal int Rank;
    internal int Score;
    internal String Name;

    public override string ToString()
    {
        return Name + ": Score=" + Score + ", Rank=" + Rank;
    }

    /// <summary>
    /// A null argument is ordered before this entry. Any object that is not an entry throws.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj == null)
            return 1;

        HighscoreEntry otherRankGuiElement = obj as HighscoreEntry;
        if (otherRankGuiElement != null)
            return Rank.CompareTo(otherRankGuiElement.Rank);

        throw new ArgumentException("Object is not a RankGuiElement");
    }
}
