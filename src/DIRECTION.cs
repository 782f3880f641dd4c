/*
 * Six directions numbered 0 to 5, with UP and DOWN last.
 */
using UnityEngine;

public enum DIRECTION
{
    NORTH = 0,
    SOUTH,
    WEST,
    EAST,
    UP,
    DOWN
}
