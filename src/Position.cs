using UnityEngine;

/// <summary>
/// A cell of the level grid. North is +x, west is +y, up is +z. A value type: it keys
/// dictionaries and is copied into move histories.
/// </summary>
public struct Position {
    public sbyte x, y, z;

    public static Position from(int x, int y, int z) {
        Position p;
        p.x = (sbyte)x;
        p.y = (sbyte)y;
        p.z = (sbyte)z;
        return p;
    }

    public sbyte X() { return x; }
    public sbyte Y() { return y; }
    public sbyte Z() { return z; }

    public void set(Position p) {
        x = p.x;
        y = p.y;
        z = p.z;
    }

    public static Position operator +(Position p, DIRECTION d) {
        return d.NSEWUDSwitch(
            from(p.x + 1, p.y, p.z), from(p.x - 1, p.y, p.z),
            from(p.x, p.y - 1, p.z), from(p.x, p.y + 1, p.z),
            from(p.x, p.y, p.z + 1), from(p.x, p.y, p.z - 1), p);
    }

    public static Position operator -(Position a, Position b) {
        return from(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static bool operator ==(Position a, Position b) {
        return a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public static bool operator !=(Position a, Position b) {
        return !(a == b);
    }

    public override bool Equals(object o) {
        return o is Position && this == (Position)o;
    }

    public override int GetHashCode() {
        return (byte)x | (byte)y << 8 | (byte)z << 16;
    }

    /// <summary>
    /// Squared length of this offset.
    /// </summary>
    public int sqdistance() {
        return x * x + y * y + z * z;
    }

    public int sqdistance(Position p) {
        return (this - p).sqdistance();
    }

    /// <summary>
    /// True when this offset is one step in one direction.
    /// </summary>
    public bool isDirection() {
        return sqdistance() == 1;
    }

    public DIRECTION toDirection() {
        foreach (DIRECTION d in DIRECTIONExt.ALL) {
            if (from(0, 0, 0) + d == this)
                return d;
        }
        throw new System.ArgumentException("not a direction: " + this);
    }

    /// <summary>
    /// 'from' moved toward 'to' by at most step on each axis.
    /// </summary>
    public static Position movetowards(Position from, Position to, int step) {
        return Position.from(
            from.x + Mathf.Clamp(to.x - from.x, -step, step),
            from.y + Mathf.Clamp(to.y - from.y, -step, step),
            from.z + Mathf.Clamp(to.z - from.z, -step, step));
    }

    public T indexGet<T>(T[,,] a) {
        return a[x, y, z];
    }

    /// <summary>
    /// World position of the cell: (-5x, 2.7z, -3y).
    /// </summary>
    public Vector3 toWorld() {
        return Vector3.Scale(new Vector3(x, z, -y), TITSBlock.BLOCK_STEP_R);
    }

    public override string ToString() {
        return string.Format("[{0},{1},{2}]", x, y, z);
    }
}
