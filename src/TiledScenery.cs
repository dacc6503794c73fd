/*
 * Holds three lists of scenery tile prefabs and picks a uniformly random tile from the requested
 * list, returning null when that list is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class TiledScenery : MonoBehaviour
{
    public List<Scenery> startTiles = new List<Scenery>();
    public List<Scenery> endTiles = new List<Scenery>();
    public List<Scenery> tiles = new List<Scenery>();

    public int zLayer = 1;

    internal Scenery getRandomStartTile()
    {
        if (startTiles.Count == 0)
        {
            return null;
        }
        else
        {
            // Random.Range with ints excludes the upper bound, so every index from 0 to Count-1
            // can come out. The zLayer is written onto the picked prefab itself, so the change
            // stays on it.
            Scenery tile = startTiles[Random.Range(0, startTiles.Count)];
            tile.zLayer = zLayer;
            return tile;
        }
    }

    internal Scenery getRandomEndTile()
    {
        if (endTiles.Count == 0)
        {
            return null;
        }
        else
        {
            Scenery tile = endTiles[Random.Range(0, endTiles.Count)];
            tile.zLayer = zLayer;
            return tile;
        }
    }

    internal Scenery getRandomTile()
    {
        if (tiles.Count == 0)
        {
            return null;
        }
        else
        {
            Scenery tile = tiles[Random.Range(0, tiles.Count)];
            tile.zLayer = zLayer;
            return tile;
        }
    }
}
