/*
 * Holds the tag name constant Piece for item lookups.
 */
using UnityEngine;

public static class ItemTags
{
    public const string Piece = "Piece";
}
