/*
 * Checks and measures movement across a LevelMap grid. IsNavigable gathers the positions of blocks
 * that are known, not dirty and not decor, then flood-fills from the first of them; it succeeds
 * when every other gathered position is reached. shortestPathDist runs a Dijkstra search with unit
 * steps from one position. Both move only between neighbours whose shared faces pass the
 * block-level canNavigate.
 */
using System.Collections.Generic;
using UnityEngine;

internal static class MapNavigator {
  static private bool TRACE = false;

  internal static bool IsNavigable (LevelMap map) {
    var path = new List<Position>();
    int blocks = map.getBlockCount();
    UTILS.Array3Parse<LevelMap.Block>(map.map, (LevelMap.Block b) => {
      if (b != null && b.getState() != LevelMap.Block.BLOCK_STATE.UNKNOWN &&
        b.getState() != LevelMap.Block.BLOCK_STATE.DIRTY &&
        b.getBlock().decor == false) {
        path.Add(b.position);
      }
    });
    if (TRACE) Debug.LogFormat("Path {0} ({1})", path.Count, blocks);
    if (TRACE) Debug.LogFormat("     {0}", UTILS.ArrayToString(path.ToArray()));
    // An empty map leaves path empty, and path[0] throws ArgumentOutOfRangeException.
    var from = path[0];
    path.RemoveAt(0);
    if (!canNavigate(map, from, path, new List<Position>())) {
      return false;
    }
    return true;
  }

  /// <summary>
  /// Depth-first fill: each reachable neighbour is struck from path and added to avoid, and both
  /// lists are shared across the recursion. The outcome is therefore read from path being empty,
  /// not from the recursive returns. Decor cells are never in path, but they can still be crossed.
  /// </summary>
  internal static bool canNavigate (
    LevelMap map, 
    Position from,
    List<Position> path,
    List<Position> avoid,
    int depth = 0) {
    if (path.Count < 1) return true;
    if (TRACE) Debug.LogFormat("Check pos {0} ({1}) remains", from, path.Count);
    foreach(DIRECTION dir in DIRECTIONExt.ALL) {
      var next = from + dir;
      if (!map.isInBounds(next)) continue;
      if (avoid.Contains(next)) continue;
      if (next.indexGet(map.map).getState() == LevelMap.Block.BLOCK_STATE.UNKNOWN) continue;
      if (next.indexGet(map.map).getState() == LevelMap.Block.BLOCK_STATE.DIRTY) continue;
      if (TRACE) Debug.LogFormat("Check move {0}.{1}", from, dir);
      if (!canNavigate(from.indexGet(map.map).getBlock(), dir, next.indexGet(map.map).getBlock())) {
        continue;
      }
      path.Remove(next);
      avoid.Add(next);
      canNavigate(map, next, path, avoid, depth + 1);
    }
    if (path.Count < 1) return true;
    if (TRACE) Debug.LogFormat("Recursion ends with : {0}", UTILS.ArrayToString(path.ToArray()));
    return false;
  }

  /// <summary>
  /// Passage needs both faces open: from's side dir and to's side dir.reverse() must each be
  /// something other than UNKNOWN, UNOCCLUDED_WALL or BLOCKED.
  /// </summary>
  internal static bool canNavigate(TITSBlock from, DIRECTION dir, TITSBlock to) {
    if (from.getNav(dir) == TITSBlock.BLOCK_NAV.UNKNOWN ||
        from.getNav(dir) == TITSBlock.BLOCK_NAV.UNOCCLUDED_WALL ||
        from.getNav(dir) == TITSBlock.BLOCK_NAV.BLOCKED) {
      return false;
    }
    if (to.getNav(dir.reverse()) == TITSBlock.BLOCK_NAV.UNKNOWN ||
        to.getNav(dir.reverse()) == TITSBlock.BLOCK_NAV.UNOCCLUDED_WALL ||
        to.getNav(dir.reverse()) == TITSBlock.BLOCK_NAV.BLOCKED) {
      return false;
    }
    return true;
  }

  /// <summary>
  /// Unlike IsNavigable, dirty blocks are included here. Cells that are never reached keep
  /// int.MaxValue.
  /// </summary>
  internal static Dictionary<Position, int> shortestPathDist (LevelMap map, Position from) {
    Dictionary<Position, int> distances = new Dictionary<Position, int> ();
    List<Position> q = new List<Position>();
    UTILS.Array3Parse<LevelMap.Block> (map.map, (LevelMap.Block b) => {
      if (b.getState() != LevelMap.Block.BLOCK_STATE.UNKNOWN && !b.getBlock().decor){
        q.Add(b.position);
        distances.Add(b.position, int.MaxValue);
      }
    });
    distances [from] = 0;
    while (q.Count > 0) {
      Position u = new Position();
      int dmin = int.MaxValue;
      foreach(var i in q) {
        // Ties are not skipped, so an entry at int.MaxValue is still picked and u is always a real
        // queue member; among equal entries the last one wins.
        if (distances[i] > dmin) continue;
        dmin = distances[i];
        u = i;
      }
      q.Remove(u);
      foreach (var dir in DIRECTIONExt.ALL) {
        var nextp = u + dir;
        if (!map.isInBounds(nextp)) continue;
        if (nextp.indexGet (map.map).getState () == LevelMap.Block.BLOCK_STATE.UNKNOWN)
          continue;
        if (!canNavigate (u.indexGet (map.map).getBlock (), dir, nextp.indexGet (map.map).getBlock ()))
          continue;
        // A dequeued cell at int.MaxValue is unreachable and leaves its neighbours as they are,
        // so unreachable cells stay at int.MaxValue.
        if (distances [u] < int.MaxValue && distances [nextp] > (distances [u] + 1)) {
          distances[nextp] = distances[u] + 1;
        }
      }
    }

    return distances;
  }
}
