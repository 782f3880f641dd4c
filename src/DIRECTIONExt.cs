/// <summary>
/// Helpers on DIRECTION.
/// </summary>
public static class DIRECTIONExt {
    public static readonly DIRECTION[] ALL = {
        DIRECTION.NORTH, DIRECTION.SOUTH, DIRECTION.WEST, DIRECTION.EAST, DIRECTION.UP, DIRECTION.DOWN
    };

    public static DIRECTION reverse(this DIRECTION d) {
        return d.NSEWUDSwitch(DIRECTION.SOUTH, DIRECTION.NORTH, DIRECTION.WEST, DIRECTION.EAST, DIRECTION.DOWN, DIRECTION.UP);
    }

    /// <summary>
    /// Picks the argument for d, in the order north, south, east, west, up, down; def otherwise.
    /// </summary>
    public static T NSEWUDSwitch<T>(this DIRECTION d, T n, T s, T e, T w, T u, T dn, T def = default(T)) {
        switch (d) {
            case DIRECTION.NORTH: return n;
            case DIRECTION.SOUTH: return s;
            case DIRECTION.EAST: return e;
            case DIRECTION.WEST: return w;
            case DIRECTION.UP: return u;
            case DIRECTION.DOWN: return dn;
            default: return def;
        }
    }
}
