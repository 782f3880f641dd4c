/*
 * Holds a level as a three-dimensional grid of cells, each DIRTY until assigned, then SET to a
 * TITSBlock template or EMPTY. setBlock admits a cell only if its six faces agree with already-SET
 * neighbours and with the map border. Loading (FromJson, then rebuild) therefore replays the
 * serialized cells in x, y, z order, checking each against the cells placed before it. finalize,
 * which requires MapNavigator to accept the map, marks it complete and publishes it as the static
 * current level; draw then creates scene objects for the SET cells. occlusionPass walks outward
 * from the player's cell in rings and stores a per-cell wallcount and direct flag, which
 * getWallCount and isDirect read.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelMap {

	/// <summary>
	/// Logs accepted placements; being readonly and false, its branches in setBlock and draw never
	/// run.
	/// </summary>
	public static readonly bool TRACE = false;
	/// <summary>
	/// Logs rejected placements; setBlock copies it into a local at the start of each call.
	/// </summary>
	public static bool TRACE_ERR = false;

	/// <summary>
	/// The last map that passed finalize; getLevel returns it, and it stays null until some map
	/// finalizes.
	/// </summary>
	protected static LevelMap levelmap;

    /// <summary>
    /// Work lists shared by the occlusionPass overloads: unprocessed holds cells not yet given a
    /// wallcount, and processed collects the current ring so those cells are removed only after the
    /// ring is done.
    /// </summary>
    protected List<Block> unprocessed = new List<Block>();
    protected List<Block> processed = new List<Block>();
    /// <summary>
    /// Set only by finalize after the navigability check; draw refuses to run while it is false.
    /// </summary>
    private bool complete;

	/// <summary>
	/// Indexed [x, y, z]. Entries start null and are filled lazily by getBlock and affect, so
	/// methods that index the array directly require those cells to exist already.
	/// </summary>
	internal Block[,,] map;
	/// <summary>
	/// Axis sizes are bytes, so an axis holds at most 255 cells and valid indices run from 0 to
	/// size - 1.
	/// </summary>
	protected byte sx, sy, sz;
	protected Transform root;

	/// <summary>
	/// Allocates the grid but creates no cells; every entry stays null until touched.
	/// </summary>
	public LevelMap(byte x, byte y, byte z){
		this.sx = x; this.sy = y; this.sz = z;
		this.map = new Block[x, y, z];
	}

    /// <summary>
    /// Cached results of getBlockCount and getBlockCountNoDecor for this map.
    /// </summary>
    private int _lsize = -1, _lsizenodecor = -1;
    public Position getSize()
    {
        return Position.from(sx, sy, sz);
    }

    /// <summary>
    /// Calls f for each cell that has a game block; game blocks are made only when draw
    /// instantiates SET cells, so before draw f is never called.
    /// </summary>
    public void parseGameBlocks(System.Action<TITSGameBlock> f)
    {
        UTILS.Array3Parse(map, block =>
        {
            if(block.getGameBlock() != null)
            {
                f(block.getGameBlock());
            }
        });
    }

	public bool isInBounds(Position p) {
		if(p.X() >= sx || p.Y() >= sy || p.Z() >= sz ||
		   p.X() < 0 || p.Y() < 0 || p.Z() < 0) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Negative values arrive from callers that subtract 1 from a byte, which C# promotes to int,
	/// so x = 0 becomes -1 and is rejected.
	/// </summary>
	public bool isInBounds(int x, int y, int z) {
		if(x >= sx || y >= sy || z >= sz) {
			return false;
		}
		if(x < 0 || y < 0 || z < 0) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Goes through getBlock, so a missing in-bounds cell is created as DIRTY and reports true;
	/// outside the map getBlock gives null and the call throws, so callers test isInBounds first.
	/// </summary>
	public bool isDirty(int x, int y, int z) {
		return getBlock(x, y, z).isDirty();
	}

	/// <summary>
	/// Returns null at z = 0 and when the cell below is DIRTY; an EMPTY cell below also yields its
	/// null template, so null alone does not tell these cases apart.
	/// </summary>
	public TITSBlock getBlockBelow(int x, int y, int z) {
		Block b = getBlock(x,y,z-1);
		if(b == null)
			return null;
		if (b.isDirty ())
			return null;
		return b.getBlock ();
	}

	/// <summary>
	/// Validates block against the six neighbours, then stores it; a null block means an EMPTY
	/// cell. Going by the code, +x faces the block's n side, -x its s side, -y its e side, +y its w
	/// side, -z its d side and +z its u side. A SET neighbour must accept block through its facing
	/// peers and constraint, and block must accept it back. Placing null is refused beside a SET
	/// face whose constraint is BLOCK. DIRTY neighbours impose nothing, so each pair is checked
	/// once, when the second cell is placed. The first failure returns false with the map
	/// unchanged.
	/// </summary>
	public bool setBlock (TITSBlock block, byte x, byte y, byte z)
    {
		// This local shadows the static flag for the rest of the call.
		bool TRACE_ERR = LevelMap.TRACE_ERR;

		// The arithmetic is done in int, so x + 1 = 256 or x - 1 = -1 simply fall outside the map
		// and getBlock returns null.
		Block n = getBlock (x + 1, y, z);
		if(n != null && n.getState().Equals (Block.BLOCK_STATE.SET)) {
			if (block != null) {
				if (!TITSBlock.ConstraintMatch (block, n.getBlock ().s_peers, n.getBlock ().s_constraint)
					|| !TITSBlock.ConstraintMatch (n.getBlock (), block.n_peers, block.n_constraint)) {
					if (TRACE_ERR) {
						Debug.LogFormat (" ! [{2}+,{3},{4}] check: {0} reject: no match w/ {1}", block, n.getBlock (), x, y, z);
						Debug.Log ("  " + n.getBlock ().name + "/S " + TITSBlock.toString (n.getBlock ().s_peers));
					}
					return false;
				} else {
					if (TRACE) {
						Debug.LogFormat(" . [{2}+,{3},{4}] check {0} match w/ {1}", block, n.getBlock (), x, y, z);
					}
				}
			} else if (n.getBlock ().s_constraint.Equals (TITSBlock.BLOCK_CONSTRAINT.BLOCK)) {
				if (TRACE_ERR)
					Debug.LogFormat (" ! [{2}+,{3},{4}] check: {0} reject: no match w/ {1}", block, n.getBlock (), x, y, z);
				return false;
			}
		} else if(Block.isNullOrEmpty(n) && block != null && block.n_constraint.Equals(TITSBlock.BLOCK_CONSTRAINT.BLOCK)) {			
			if (TRACE_ERR)
				Debug.LogFormat (" ! [{2}+,{3},{4}] check: {0} reject: no match w/ {1}", block, "<null>", x, y, z);
			return false;
		}

		n = getBlock (x - 1, y, z);
		if(n != null && n.getState().Equals (Block.BLOCK_STATE.SET)) {
			if (block != null) {
				if(!TITSBlock.ConstraintMatch(block, n.getBlock().n_peers, n.getBlock().n_constraint)
					|| !TITSBlock.ConstraintMatch(n.getBlock(), block.s_peers, block.s_constraint)) {
					if (TRACE_ERR) {
						Debug.LogFormat (" ! [{2}-,{3},{4}] check: {0} reject: no match w/ {1}", block, n.getBlock (), x, y, z);
						Debug.Log ("  " + n.getBlock ().name + "/N " + TITSBlock.toString (n.getBlock ().n_peers));
					}
					return false;
				} else {
					if (TRACE) {
						Debug.LogFormat(" . [{2}-,{3},{4}] check {0} match w/ {1}", block, n.getBlock (), x, y, z);
					}
				}
			} else if (n.getBlock ().n_constraint.Equals (TITSBlock.BLOCK_CONSTRAINT.BLOCK)) {
				if (TRACE_ERR)
					Debug.LogFormat (" ! [{2}-,{3},{4}] check: {0} reject: no match w/ {1}", block, n.getBlock (), x, y, z);
				return false;
			}
		} else if(Block.isNullOrEmpty(n) && block != null && block.s_constraint.Equals(TITSBlock.BLOCK_CONSTRAINT.BLOCK)) {
			if (TRACE_ERR)
				Debug.LogFormat (" ! [{2}-,{3},{4}] check: {0} reject: no match w/ {1}", block, "<null>", x, y, z);
			return false;
		}

		n = getBlock (x, y - 1, z);
		if(n != null && n.getState().Equals(Block.BLOCK_STATE.SET)) {
			if (block != null) {
				if(!TITSBlock.ConstraintMatch(block, n.getBlock().w_peers, n.getBlock().w_constraint)
					|| !TITSBlock.ConstraintMatch(n.getBlock(), block.e_peers, block.e_constraint)) {
					if (TRACE_ERR) {
						Debug.LogFormat (" ! [{2},{3}-,{4}] check: {0} reject: no match w/ {1}", block, n.getBlock (), x, y, z);
						Debug.Log ("  " + n.getBlock ().name + "/W " + TITSBlock.toString (n.getBlock ().w_peers));
					}
					return false;
				} else {
					if (TRACE) {
						Debug.LogFormat(" . [{2},{3}-,{4}] check {0} match w/ {1}", block, n.getBlock (), x, y, z);
					}
				}
			} else if (n.getBlock ().w_constraint.Equals (TITSBlock.BLOCK_CONSTRAINT.BLOCK)) {
				if (TRACE_ERR)
					Debug.LogFormat (" ! [{2},{3}-,{4}] check: {0} reject: no match w/ {1}", block, n.getBlock (), x, y, z);
				return false;
			}
		} else if(Block.isNullOrEmpty(n) && block != null && block.e_constraint.Equals(TITSBlock.BLOCK_CONSTRAINT.BLOCK)) {
			if (TRACE_ERR)
				Debug.LogFormat (" ! [{2},{3}-,{4}] check: {0} reject: no match w/ {1}", block, "<null>", x, y, z);
			return false;
		}

		n = getBlock (x, y + 1, z);
		if(n != null && n.getState().Equals(Block.BLOCK_STATE.SET)) {
			if (block != null) {
				if(!TITSBlock.ConstraintMatch(block, n.getBlock().e_peers, n.getBlock().e_constraint)
					|| !TITSBlock.ConstraintMatch(n.getBlock(), block.w_peers, block.w_constraint)) {
					if (TRACE_ERR) {
						Debug.LogFormat (" ! [{2},{3}+,{4}] check: {0} reject: no match w/ {1}", block, n.getBlock (), x, y, z);
						Debug.Log ("  " + n.getBlock ().name + "/W " + TITSBlock.toString (n.getBlock ().e_peers));
					}
					return false;
				} else {
					if (TRACE) {
						Debug.LogFormat("  .  [{2},{3}+,{4}] check {0} match w/ {1}", block, n.getBlock (), x, y, z);
					}
				}
			} else if (n.getBlock ().e_constraint.Equals (TITSBlock.BLOCK_CONSTRAINT.BLOCK)) {
				if (TRACE_ERR)
					Debug.LogFormat (" ! [{2},{3}+,{4}] check: {0} reject: no match w/ {1}", block, n.getBlock (), x, y, z);
				return false;
			}
		} else if (isInBounds (x, y + 1, z) || (block != null && !block.w_constraint.Equals(TITSBlock.BLOCK_CONSTRAINT.BLOCKSOFT))) {
			// An in-bounds DIRTY neighbour is not empty, so it imposes nothing yet.
			if (Block.isNullOrEmpty(n) && block != null) {
				if (block.w_constraint.Equals(TITSBlock.BLOCK_CONSTRAINT.BLOCK)
					|| block.w_constraint.Equals (TITSBlock.BLOCK_CONSTRAINT.BLOCKSOFT)) {
					if (TRACE_ERR)
						Debug.LogFormat (" ! [{2},{3}+,{4}] check: {0} reject: no match w/ {1}", block, "<null>", x, y, z);
					
					return false;
				}
			}
		}

		n = getBlock (x, y, z - 1);
		if(n != null && n.getState().Equals(Block.BLOCK_STATE.SET)) {
			if (block != null) {
				if(!TITSBlock.ConstraintMatch(block, n.getBlock().u_peers, n.getBlock().u_constraint)
					|| !TITSBlock.ConstraintMatch(n.getBlock(), block.d_peers, block.d_constraint)) {
					if (TRACE_ERR) {
						Debug.LogFormat (" ! [{2},{3},{4}-] check: {0} reject: no match w/ {1}", block, n.getBlock (), x, y, z);
						Debug.Log ("  " + n.getBlock ().name + "/D " + TITSBlock.toString (n.getBlock ().u_peers));
					}
					return false;
				} else {
					if (TRACE) {
						Debug.LogFormat("  .  [{2},{3},{4}-] check {0} match w/ {1}", block, n.getBlock (), x, y, z);
					}
				}
			} else if (n.getBlock ().u_constraint.Equals (TITSBlock.BLOCK_CONSTRAINT.BLOCK)) {
				if (TRACE_ERR)
					Debug.LogFormat (" ! [{2},{3},{4}-] check: {0} reject: no match w/ {1}", block, n.getBlock (), x, y, z);
				return false;
			}
		} else if (isInBounds (x, y, z - 1) || (block != null && !block.d_constraint.Equals(TITSBlock.BLOCK_CONSTRAINT.BLOCKSOFT))) {
			if(Block.isNullOrEmpty(n) && block != null) {
				if(block.d_constraint.Equals(TITSBlock.BLOCK_CONSTRAINT.BLOCK)
					|| block.d_constraint.Equals (TITSBlock.BLOCK_CONSTRAINT.BLOCKSOFT)) {
					if (TRACE_ERR)
						Debug.LogFormat (" ! [{2},{3}+,{4}] check: {0} reject: no match w/ {1}", block, "<null>", x, y, z);
					
					return false;
				}
			}
		}

		n = getBlock (x, y, z + 1);
		if(n != null && n.getState().Equals(Block.BLOCK_STATE.SET)) {
			if (block != null) {
				if(!TITSBlock.ConstraintMatch(block, n.getBlock().d_peers, n.getBlock().d_constraint)
					|| !TITSBlock.ConstraintMatch(n.getBlock(), block.u_peers, block.u_constraint)) {
					if (TRACE_ERR) {
						Debug.LogFormat (" ! [{2},{3},{4}+] check: {0} reject: no match w/ {1}", block, n.getBlock (), x, y, z);
						Debug.Log ("  " + n.getBlock ().name + "/U " + TITSBlock.toString (n.getBlock ().d_peers));
					}
					return false;
				} else {
					if (TRACE) {
						Debug.LogFormat("  .  [{2},{3},{4}+] check {0} match w/ {1}", block, n.getBlock (), x, y, z);
					}
				}
			} else if (n.getBlock ().d_constraint.Equals (TITSBlock.BLOCK_CONSTRAINT.BLOCK)) {
				if (TRACE_ERR)
					Debug.LogFormat (" ! [{2},{3},{4}+] check: {0} reject: no match w/ {1}", block, n.getBlock (), x, y, z);
				return false;
			}
		} else if(Block.isNullOrEmpty(n) && block != null && block.u_constraint.Equals(TITSBlock.BLOCK_CONSTRAINT.BLOCK)) {
			if (TRACE_ERR)
				Debug.LogFormat (" ! [{2},{3}+,{4}] check: {0} reject: no match w/ {1}", block, "<null>", x, y, z);
			return false;
		}

		// Reached only when all six sides pass; stores the template, or marks the cell EMPTY for
		// null.
		affect (x, y, z, block);
		return true;
	}
		
	/// <summary>
	/// Creates the cell if needed; Block.affect sets SET for a template and EMPTY for null. The
	/// indices must be in bounds.
	/// </summary>
	protected void affect (int i, int j, int k, TITSBlock block) {
		if (map [i, j, k] == null)
			map [i, j, k] = new Block ((byte)i,(byte)j,(byte)k);
		map [i, j, k].affect (block);
	}

	/// <summary>
	/// Creates a DIRTY cell for any in-bounds position, so even read-only callers fill the grid;
	/// returns null only outside the map.
	/// </summary>
	protected Block getBlock (int i, int j, int k) {
		if(!isInBounds(i,j,k))
			return null;
		Block b = map [i, j, k];
		if (b == null) {
			b = new Block ((byte)i,(byte)j,(byte)k);
			map[i,j,k] = b;
		}
		return b;
	}

	/// <summary>
	/// Offsets the cell's position by the direction; the result is null past the edge.
	/// </summary>
	protected Block getNeighbourBlock(Block b, DIRECTION dir) {
		Position pos = b.position + dir;
		return getBlock (pos.X (), pos.Y (), pos.Z ());
	}

	
	/// <summary>
	/// Reads the array without creating cells, so an untouched position, or a cell not yet drawn,
	/// gives null.
	/// </summary>
	public TITSGameBlock getTITSBlock(Position p) {
		if (!isInBounds (p))
			return null;
		Block b = p.indexGet (map);
		if (b == null)
			return null;
		return b.getGameBlock ();
	}
	
	/// <summary>
	/// Reads a value stored by occlusionPass; the cell must exist, since a null entry makes the
	/// access throw.
	/// </summary>
	public byte getWallCount (Position p) {
		Block b = p.indexGet (map);
		return b.wallcount;
	}
	
	/// <summary>
	/// Likewise reads the direct flag stored by occlusionPass and needs an existing cell.
	/// </summary>
	public bool isDirect (Position p) {
		Block b = p.indexGet (map);
		return b.direct;
	}

	/// <summary>
	/// Overload for callers that only need the verdict.
	/// </summary>
	public bool check() {
		byte x, y, z;
		return check (out x, out y, out z);
	}
	
	/// <summary>
	/// Scans x, then y, then z, and reports the first DIRTY cell through the out parameters, which
	/// stay 0,0,0 when it returns true. Every cell must exist, because entries are indexed
	/// directly.
	/// </summary>
	public bool check(out byte x, out byte y, out byte z) {
		x = 0;
		y = 0;
		z = 0;
		for (byte i = 0; i < sx; i++) {
			for (byte j = 0; j < sy; j++) {
				for (byte k = 0; k < sz; k++) {
					if(map[i,j,k].isDirty()) {
						x = i;
						y = j;
						z = k;
						return false;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the cell to DIRTY and drops its template and game block; the cell must exist. The
	/// cached block counts are not recomputed.
	/// </summary>
	public void clear(byte x, byte y, byte z) {
		map[x,y,z].clear();
	}

	/// <summary>
	/// Looks for template tb in layer z = k using Unity object equality. getBlock creates any
	/// missing cells of that layer as a side effect, and an out-of-range k gives false.
	/// </summary>
	public bool hasblock(TITSBlock tb, byte k) {
		Block b = null;
		for (byte i = 0; i < sx; i++) {
			for (byte j = 0; j < sy; j++) {
				b = getBlock (i, j, k);
				if (b != null)
					if (b.getBlock () == tb)
						return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Checks only the x = 0 slice, scanning y and then z; a missing or DIRTY cell fails. On
	/// failure, y then moves forward over the run of DIRTY cells along y, so the outs mark the last
	/// cell of that run. Example: first failure at (0,2,1), with (0,3,1) and (0,4,1) DIRTY and
	/// (0,5,1) assigned, gives y = 4, z = 1.
	/// </summary>
	public bool check(out byte y, out byte z) {
		y = 0;
		z = 0;
		for (byte j = 0; j < sy; j++) {
			for (byte k = 0; k < sz; k++) {
				if(map[0,j,k] == null || map[0,j,k].isDirty()) {
					y = j;
					z = k;
					// isDirty creates cells lazily, so a missing cell here counts as DIRTY and
					// extends the run.
					while(isInBounds (0, y + 1, z) && isDirty (0, y + 1, z)) {
						y++;
					}
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Gathers the distinct non-empty posit strings of every non-EMPTY cell in layer k, and returns
	/// true only if they cover every string in TITSBlock.allposits(). Cells of the layer must exist
	/// and hold a template, since DIRTY cells also pass the state test.
	/// </summary>
	public bool checkposits(byte k) {
		List<string> posits = new List<string> ();
        
		Block b;
		for(byte x = 0; x < sx; x++) {
			for(byte y = 0; y < sy; y++) {
				if(((b = map [x, y, k]).getState()) != Block.BLOCK_STATE.EMPTY) {
					for(int i = 0; (b.getBlock().getPosits() != null) && (i < b.getBlock().getPosits().Count); i++) {
						string p = b.getBlock().getPosits()[i];
						if(!string.IsNullOrEmpty(p)) {
							if(!posits.Contains(p)) {
								posits.Add (p);
							}
						}
					}
				}
			}
		}
		foreach (string s in TITSBlock.allposits()) {	
			if(!posits.Contains (s)) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Counts DIRTY neighbours in ±x, ±y and +z; -z is never examined and fixedz drops +z as well,
	/// giving 0 to 5 (0 to 4 with fixedz). Out-of-range neighbours are skipped, and missing
	/// in-range ones are created and count as DIRTY.
	/// </summary>
	public int dirtyneighbours(byte x, byte y, byte z, bool fixedz=false) {
		int value = 0;
		if (isInBounds (x+1, y, z) && isDirty (x+1, y, z))
			value++;
		if (isInBounds (x-1, y, z) && isDirty (x-1, y, z))
			value++;
		if (isInBounds (x, y+1, z) && isDirty (x, y+1, z))
			value++;
		if (isInBounds (x, y-1, z) && isDirty (x, y-1, z))
			value++;
		if (!fixedz && isInBounds (x, y, z+1) && isDirty (x, y, z+1))
			value++;
		return value;
	}

	/// <summary>
	/// Builds one line per cell in x, y, z order, holding the template text or &lt;empty&gt;,
	/// prefixed by "dirty/total"; a 2x2x1 map with one DIRTY cell starts "1/4 ". getlevelstats and
	/// getChecksum hash this text, so any change to its format changes both.
	/// </summary>
	public string debug() {
		int count = 0;
		int dirty = 0;
		string dump = string.Empty;
		for (byte x = 0; x < sx; x++) {
			for (byte y = 0; y < sy; y++) {
				for (byte z = 0; z < sz; z++) {
					count++;
					if (map [x, y, z] != null && map [x, y, z].isDirty ())
						dirty++;
					dump += string.Format ("[{0},{1},{2}] {3}\n", x, y, z, map [x, y, z] != null && map [x, y, z].getBlock () != null ? map [x, y, z].getBlock ().ToString () : "<empty>");
				}
			}
		}
		return dirty + "/" + count + " " + dump;
	}

    /// <summary>
    /// The highlight 255,255,255 lies outside every map, because byte sizes keep indices at 254 or
    /// below, so no cell is highlighted.
    /// </summary>
    public string debugFloor(byte z)
    {
        return debugFloor(z, Position.from(255, 255, 255));
    }

    /// <summary>
    /// Writes one line per x row of layer z, with cells along y. The highlighted cell is wrapped in
    /// Unity rich-text color tags, and DIRTY cells show as &lt;undef&gt;.
    /// </summary>
    public string debugFloor(byte z, Position highlight)
    {
        string dump = string.Empty;
        for (byte x = 0; x < sx; x++)
        {
            dump += string.Format("[{0}][{1}] ", z, x);
            for (byte y = 0; y < sy; y++)
            {
                Block b = map[x, y, z];
                if (Position.from(x, y, z) == highlight)
                {
                    dump += "<color=red>";
                }
                if (b == null)
                {
                    dump += "    <empty>    ";
                }
                else if (b.isDirty())
                {
                    dump += "    <undef>    ";
                }
                else if (b.getBlock() == null)
                {
                    dump += "    <empty>    ";
                }
                else
                {
                    dump += b.getBlock().name;
                }
                if (Position.from(x, y, z) == highlight)
                {
                    dump += "</color>";
                }
                dump += " \t";
            }
            dump += "\n";
        }
        return dump;
    }

	/// <summary>
	/// Dumps layers 0 through z inclusive, as x rows by y columns; z must be below sz.
	/// </summary>
	public string debugUpToFloor(byte z) {
		string dump = string.Empty;
		for(byte j = 0; j <= z; j++) {
			for (byte x = 0; x < sx; x++) {
				dump += string.Format ("{0}\t{1}\t", j, x);
				for (byte y = 0; y < sy; y++) {
					Block b = map [x, y, j];	
					if(b == null) {
						dump += ".....null.....";
					} else if (b.isDirty ()) {
						dump += "    xxxxxx    ";
					} else if (b.getBlock() == null) {
						dump += ".....null.....";
					} else {
						dump += b.getBlock().name;
					}
					dump += " \t";
				}
				dump += "\n";
			}
			dump += "\n";
		}
		return dump;
	}

	/// <summary>
	/// Counts cells that are not EMPTY, DIRTY ones included, creating missing cells as DIRTY. The
	/// total is computed once, and later calls return the cached value even after cells change.
	/// </summary>
	public int getBlockCount() {
        if (_lsize >= 0) return _lsize;

        _lsize = 0;
		for (byte i = 0; i < sx; i++) {
			for (byte j = 0; j < sy; j++) {
				for (byte k = 0; k < sz; k++) {
                    if (getBlock(i, j, k).getState() != Block.BLOCK_STATE.EMPTY)
                    {
                        _lsize++;
                    }
				}
			}
		}
        return _lsize;
	}

    /// <summary>
    /// Cached like getBlockCount but skips decor templates. Every non-EMPTY cell must hold a
    /// template, so a DIRTY cell throws here.
    /// </summary>
    public int getBlockCountNoDecor()
    {
        if (_lsizenodecor >= 0) return _lsizenodecor;

        _lsizenodecor = 0;
        for (byte i = 0; i < sx; i++)
        {
            for (byte j = 0; j < sy; j++)
            {
                for (byte k = 0; k < sz; k++)
                {
                    if (getBlock(i, j, k).getState() != Block.BLOCK_STATE.EMPTY && !getBlock(i, j, k).getBlock().decor)
                    {
                        _lsizenodecor++;
                    }
                }
            }
        }
        return _lsizenodecor;
    }

	/// <summary>
	/// Format slots: {0} is the count, {1} the hash of debug() as eight hex digits, and {2} to {4}
	/// the sizes; a 4x3x2 map with 12 non-EMPTY cells gives "12 blocks, 4x3x2, #" followed by the
	/// hash.
	/// </summary>
	public string getlevelstats() {
		return string.Format ("{0} blocks, {2}x{3}x{4}, #{1}", getBlockCount (), 
		             debug().GetHashCode().ToString("X8"), sx, sy, sz);
	}

	/// <summary>
	/// Hashes the debug dump with SH1Hash, so the result reflects the dirty count, cell order and
	/// template text.
	/// </summary>
	public string getChecksum() {
		return UTILS.SH1Hash (debug ());
	}

	/// <summary>
	/// Deserializes the wrapper, allocates a map of the stored size and replays its cells; the map
	/// is finalized only if rebuild gets that far.
	/// </summary>
	public static LevelMap FromJson(string data) {
		LevelMapWrapper wrapper = JsonUtility.FromJson<LevelMapWrapper> (data);
		LevelMap map = new LevelMap (wrapper.x, wrapper.y, wrapper.z);
		map.rebuild (wrapper.array);
		return map;
	}

	/// <summary>
	/// Entries are "x,y,z,name" strings applied in array order through setBlock, so each is checked
	/// against the cells placed before it. An empty name becomes an EMPTY cell; any other name is
	/// looked up as a scene object. The first rejected entry logs a warning and stops, leaving the
	/// map incomplete.
	/// </summary>
	void rebuild (string[] array) {
        byte x, y;

		foreach (string s in array) {
			BlockWrapper bw = new BlockWrapper();
			TITSBlock b = null;
			bw.fromString(s);
			if(!string.IsNullOrEmpty(bw.block))
				b = GameObject.Find(bw.block).GetComponent<TITSBlock>();
			if (!setBlock(b, bw.x, bw.y, bw.z)) {
				Debug.LogWarning("[ENGINE] unsatisified block rule at " + bw.toString ());
				return;
			}
		}
        // The out variables receive y and z; only the x = 0 slice is checked before finalize.
        if (check(out x, out y))
        {
            finalize();
        }
	}

	/// <summary>
	/// Writes every cell in x, y, z order, the same order rebuild replays them. Unity's
	/// object-to-bool conversion yields a null name for an empty cell, which string.Format prints
	/// as nothing. An EMPTY cell at 1,0,2 thus becomes "1,0,2," and reloads as EMPTY; a DIRTY cell
	/// is written the same way. Every cell must exist.
	/// </summary>
	public string ToJson() {
		List<string> blocks = new List<string> (sx * sy * sz);
		for (byte i = 0; i < sx; i++) {
			for (byte j = 0; j < sy; j++) {
				for (byte k = 0; k < sz; k++) {
					TITSBlock b = map [i, j, k].getBlock();
					BlockWrapper w = new BlockWrapper() {x = i, y = j, z = k,
						block = b ? b.name : null
					};
					blocks.Add (w.toString ());
				}
			}
		}
		return JsonUtility.ToJson (new LevelMapWrapper () { array = blocks.ToArray (), x = sx, y = sy, z = sz });
	}



	/// <summary>
	/// Layout read and written by JsonUtility: the three sizes plus one string per cell.
	/// </summary>
	[System.Serializable]
	public struct LevelMapWrapper {
		public byte x,y,z;
		public string[] array;
	}

	/// <summary>
	/// One cell as x, y, z and template name, joined by commas. fromString expects exactly that
	/// layout, and byte.Parse throws on a coordinate that is not an integer from 0 to 255.
	/// </summary>
	[System.Serializable]
	public struct BlockWrapper {
		public byte x,y,z;
		public string block;
		
		public string toString () {
			return string.Format ("{0},{1},{2},{3}", this.x, this.y, this.z, this.block);
		}
		public void fromString(string s) {
			string[] xyzb = s.Split (',');
			x = byte.Parse (xyzb [0]);
			y = byte.Parse (xyzb [1]);
			z = byte.Parse (xyzb [2]);
			block = xyzb [3];
		}
	}

	public bool isNavigable() {
		return IsNavigable (this);
	}

	/// <summary>
	/// Returns false with nothing changed when MapNavigator rejects the map. On success, publishes
	/// this map as the static current level and marks it complete.
	/// </summary>
	public bool finalize() {
		if(TRACE)
			Debug.Log("Finishing map");
		if (!IsNavigable(this))
			return false;
        levelmap = this;
        return complete = true;
	}

    public bool isComplete()
    {
        return complete;
    }

    /// <summary>
    /// Stores root, lets TITSGameBlock prepare, instantiates every SET cell under root, then passes
    /// root to StaticBatchingUtility.Combine. Every cell must exist.
    /// </summary>
    public void draw(Transform root)
    {
		// With TRACE false, an incomplete map is logged and not drawn.
		if (!complete) {
			Debug.LogError ("Map is not complete!");
			if (!TRACE)
				return;
		}
		this.root = root;
		TITSGameBlock.onBeforeDraw ();
		for (byte i = 0; i < sx; i++) {
			for (byte j = 0; j < sy; j++) {
				for (byte k = 0; k < sz; k++) {
					map [i, j, k].instanciate (root, i, j, k);
				}
			}
		}
		StaticBatchingUtility.Combine (root.gameObject);
	}

	/// <summary>
	/// Copies the path into a list and starts MapNavigator with an empty second list and 0.
	/// </summary>
	public bool canNavigate (Position from, params Position[] path) {
        return MapNavigator.canNavigate (this, from, new List<Position>(path), new List<Position>(), 0);
	}

	/// <summary>
	/// Computes distances from 'from' with MapNavigator and indexes the result by 'to'.
	/// </summary>
	public int realDistance(Position from, Position to) {
		return MapNavigator.shortestPathDist (this, from) [to];
	}

    /// <summary>
    /// One grid cell: its state and template, the game block made at draw time, and the wallcount
    /// and direct values written by occlusionPass. New cells start DIRTY.
    /// </summary>
    protected internal class Block
    {

        public Position position;
        public byte wallcount;
        public bool direct;

        private BLOCK_STATE state = BLOCK_STATE.DIRTY;
        private TITSGameBlock gameblock;
        private TITSBlock block;


        private Block() { }
		
		public Block(byte x, byte y, byte z) {
			this.position = Position.from(x,y,z);
		}

        /// <summary>
        /// A null template marks the cell EMPTY instead of SET.
        /// </summary>
        public void affect(TITSBlock block)
        {
            if (block != null)
            {
                this.block = block;
                this.state = BLOCK_STATE.SET;
            }
            else
            {
                this.affectempty();
            }
        }
		
		/// <summary>
		/// Drops both the template and the game block, unlike affectempty, which keeps the game
		/// block, and reset, which changes only the state.
		/// </summary>
		public void clear() {
			this.state = BLOCK_STATE.DIRTY;
			this.gameblock = null;
			this.block = null;
		}

        public void affectempty()
        {
            this.state = BLOCK_STATE.EMPTY;
            this.block = null;
        }

        public void reset()
        {
            this.state = BLOCK_STATE.DIRTY;
        }

        public BLOCK_STATE getState()
        {
            return state;
        }

        public TITSBlock getBlock()
        {
            return block;
        }

        public TITSGameBlock getGameBlock()
        {
            return gameblock;
        }

        /// <summary>
        /// Treats a neighbour off the map like an EMPTY one; DIRTY counts as neither.
        /// </summary>
        public static bool isNullOrEmpty(Block b)
        {
            if (b == null) return true;
            if (b.getState().Equals(BLOCK_STATE.EMPTY)) return true;
            return false;
        }

        public bool isDirty()
        {
            if (getState().Equals(BLOCK_STATE.DIRTY)) return true;
            return false;
        }

		/// <summary>
		/// Only SET cells produce objects. The clone replaces the template in this cell, so later
		/// getBlock calls return the scene instance, and turn0 is then called on that instance to
		/// obtain the game block.
		/// </summary>
		public void instanciate(Transform root, byte x, byte y, byte z) {
			if (this.state.Equals(BLOCK_STATE.SET)) {
				GameObject instance = this.block.cloneAt (root, this.position).gameObject;
				instance.name = block.name;
                this.affect(instance.GetComponent<TITSBlock>());
				this.gameblock = this.block.turn0 (this.position);
			}
		}

        /// <summary>
        /// UNKNOWN shares EMPTY's value 0, so it compares equal to EMPTY everywhere.
        /// </summary>
        public enum BLOCK_STATE
        {
            SET = 1,
            EMPTY = 0,
            UNKNOWN = EMPTY,
            DIRTY = 99
        }

    }


    /// <summary>
    /// Reads one side of self, toward dir. A neighbour off the map or not yet processed gives a
    /// blank result. Otherwise the result carries the neighbour's wallcount to inherit, a flag for
    /// that wallcount being 0, and a wall flag. The wall flag is set when either facing side is a
    /// WALL or DOOR: the neighbour's side toward self, or self's side toward it. Non-EMPTY cells
    /// must hold a template.
    /// </summary>
    private OcclusionUnitPass occlusionPass(Block self, DIRECTION dir)
    {
        Block next = getNeighbourBlock(self, dir);
        bool direct = false, wallhit = false, empty = false;
        byte inherit = 0;
        if (next == null || unprocessed.Contains(next))
        {
            return OcclusionUnitPass.BLANK();
        }
        else
        {
            if (next.wallcount > 0)
            {
                inherit = next.wallcount;
            }
            else
            {
                empty = true;
            }
            wallhit = !next.getState().Equals(Block.BLOCK_STATE.EMPTY) && isOccluder(next.getBlock().getNav(DIRECTIONExt.reverse(dir)));
            direct = !self.getState().Equals(Block.BLOCK_STATE.EMPTY) && isOccluder(self.getBlock().getNav(dir));

        }
        // New takes (wall, direct, inherit), so the empty flag becomes the result's direct flag.
        return OcclusionUnitPass.New(direct || wallhit, empty, inherit);
    }

    private bool isOccluder(TITSBlock.BLOCK_NAV nav)
    {
        return (nav == TITSBlock.BLOCK_NAV.WALL) || (nav == TITSBlock.BLOCK_NAV.DOOR);
    }

    /// <summary>
    /// Handles the ring of unprocessed cells whose sqdistance from the player equals dist. Removal
    /// waits until after the loop, so cells in the same ring never feed each other, whatever their
    /// list order. A cell's wallcount is the largest processed neighbour wallcount, plus 1 if any
    /// processed side has a wall or door. Its direct flag is set when some processed neighbour had
    /// wallcount 0. Example: sides with wallcount 0 (no wall) and 2 (wall between) give wallcount 3
    /// and direct true.
    /// </summary>
    protected void occlusionPass(int dist)
    {
        processed.Clear();
        foreach (Block b in unprocessed)
        {
            
            OcclusionUnitPass pass = OcclusionUnitPass.BLANK();
            if (((b.position - TITSPlayer.getPosition()).sqdistance()) != dist)
            {
                continue;
            }
            pass = pass.Pass(occlusionPass(b, DIRECTION.SOUTH));
            pass = pass.Pass(occlusionPass(b, DIRECTION.NORTH));
            pass = pass.Pass(occlusionPass(b, DIRECTION.WEST));
            pass = pass.Pass(occlusionPass(b, DIRECTION.EAST));
            pass = pass.Pass(occlusionPass(b, DIRECTION.DOWN));
            pass = pass.Pass(occlusionPass(b, DIRECTION.UP));
            b.wallcount = pass.getCount();
            b.direct = pass.direct;
            processed.Add(b);
        }
        foreach (Block b in processed)
        {
            unprocessed.Remove(b);
        }
    }

    /// <summary>
    /// Accumulates the six sides: the flags are ORed and inherit keeps the maximum.
    /// </summary>
    private struct OcclusionUnitPass
    {
        public bool wall, direct;
        public byte inherit;

        public OcclusionUnitPass Pass(OcclusionUnitPass o)
        {
            return new OcclusionUnitPass()
            {
                wall = this.wall || o.wall,
                direct = this.direct || o.direct,
                inherit = System.Math.Max(this.inherit, o.inherit)
            };
        }

        /// <summary>
        /// Adds 1 to the inherited count when any side had a wall; the cast keeps the low byte, so
        /// 255 plus a wall gives 0.
        /// </summary>
        public byte getCount()
        {
            return (byte)(inherit + ((wall) ? 1 : 0));
        }

        public static OcclusionUnitPass BLANK()
        {
            return new OcclusionUnitPass()
            {
                wall = false,
                inherit = 0,
                direct = false
            };
        }

        public static OcclusionUnitPass New(bool w, bool f, byte i)
        {
            return new OcclusionUnitPass()
            {
                wall = w,
                inherit = i,
                direct = f
            };
        }
    }

    /// <summary>
    /// Starts at the player's cell with wallcount 0 and direct true, and queues every other grid
    /// entry. It then handles one ring per squared distance below sx²+sy²+sz², which exceeds the
    /// largest possible offset: a 4x4x2 map runs rings 0 to 35, while its farthest cell sits at
    /// 9+9+1 = 19. Every cell must exist, and the player must be inside the map.
    /// </summary>
    public void occlusionPass()
    {
        Block player = TITSPlayer.getPosition().indexGet(map);
        unprocessed.Clear();
        for (byte i = 0; i < sx; i++)
        {
            for (byte j = 0; j < sy; j++)
            {
                for (byte k = 0; k < sz; k++)
                {
                    unprocessed.Add(map[i,j,k]);
                }
            }
        }
        player.wallcount = 0;
        player.direct = true;
        unprocessed.Remove(player);
        for(int h = 0; h < sx * sx + sy * sy + sz * sz; h++)
        {
            occlusionPass(h);
        }
    }

    public Transform getRoot()
    {
        return root;
    }

    public static LevelMap getLevel()
    {
        return levelmap;
    }

    protected static bool IsNavigable(LevelMap map)
    {
        return MapNavigator.IsNavigable(map);
    }
}
