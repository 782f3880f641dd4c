/*
 * Describes one level block that serves as a template for procedural generation: navigation per
 * direction, plus constraints per direction with peer lists naming which blocks may sit beside it.
 * Static init collects the active blocks sorted by name, and each block's prepare resolves its
 * AUTO constraints. postprepare reads those resolved constraints to build the span lists per
 * direction and the distinct posit ids. cloneAt copies a template into the level, turn0 binds the
 * copy to its game block, randomize fills it with furniture from its room, and onOcclusionPass
 * toggles its visibility from distance and wall count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class TITSBlock : MonoBehaviour, IRandomized
{

    /// <summary>
    /// BLOCKED and NOT_NAVIGABLE share WALL's value, so all three compare equal.
    /// </summary>
    public enum BLOCK_NAV
    { 
        WALL = 0, 
        OPEN = 1, 
        DOOR = 2, 
        
        UNOCCLUDED_WALL = 9, 
        UNKNOWN = 99, 
        BLOCKED = WALL,
        NOT_NAVIGABLE = WALL,

    }

    /// <summary>
    /// NONE has the same value as AUTO, so any test against AUTO also matches NONE.
    /// </summary>
    public enum BLOCK_CONSTRAINT
    { 
        EMPTY = -100,   // Must be empty
        AUTO = 0,       // Default bahvior. Generator decides if it can go or not
        NONE = AUTO,    // AUTO left unresolved by prepare()
        BLOCK = 1,      // Wall behin it must be blocked
        BLOCKSOFT = 10, // Hints generator block as priority
        ANY = 999       // No constraint
    };

    public enum BLOCK_DIRECTION
    { 
        NORTH, 
        SOUTH, 
        WEST, 
        EAST,
        UP, 
        DOWN
    }

    protected static readonly Vector3 BLOCK_STEP = new Vector3(-5, 3, 2.7f);
    /// <summary>
    /// Holds the same components as BLOCK_STEP with the last two swapped.
    /// </summary>
    public static readonly Vector3 BLOCK_STEP_R = new Vector3(-5, 2.7f, 3);
    /// <summary>
    /// Gates every trace log in this class.
    /// </summary>
    public static readonly bool TRACE = false;

	[System.NonSerialized]
    public bool span = false;
    
	/// <summary>
	/// Starter blocks are left out of all four span lists.
	/// </summary>
	public bool starter = false;

    /// <summary>
    /// A non-decor block whose sides are all walls makes prepare warn.
    /// </summary>
    [System.NonSerialized]
    public bool decor = false;

    public List<TITSRoom> alternative_rooms;

    /// <summary>
    /// Optional; when set, randomize places a light object at its position and rotation, and
    /// furniture shadows depend on that light.
    /// </summary>
    public TITSProjector projectorlight;


    [System.NonSerialized]
    protected List<string> posit;

    private static List<TITSBlock> allblocks = null;
    private static TITSBlock[] north_span_blocks = null;
    private static TITSBlock[] south_span_blocks = null;
    private static TITSBlock[] west_span_blocks = null;
    private static TITSBlock[] east_span_blocks = null;
    private static string[] all_posits = null;

    /// <summary>
    /// Blocks within this many steps stay visible through walls in onOcclusionPass, and their
    /// furniture shows when no wall lies between.
    /// </summary>
    public byte minOcclusionDistance = 5;

    [System.NonSerialized]
    public BLOCK_CONSTRAINT n_constraint;
    [System.NonSerialized]
    public TITSBlock[] n_peers;

    [System.NonSerialized]
    public BLOCK_CONSTRAINT s_constraint;
    [System.NonSerialized]
    public TITSBlock[] s_peers;

    [System.NonSerialized]
    public BLOCK_CONSTRAINT w_constraint;
    [System.NonSerialized]
    public TITSBlock[] w_peers;

    [System.NonSerialized]
    public BLOCK_CONSTRAINT e_constraint;
    [System.NonSerialized]
    public TITSBlock[] e_peers;

    [System.NonSerialized]
    public BLOCK_CONSTRAINT u_constraint;
    [System.NonSerialized]
    public TITSBlock[] u_peers;

    [System.NonSerialized]
    public BLOCK_CONSTRAINT d_constraint;
    [System.NonSerialized]
    public TITSBlock[] d_peers;

    [System.NonSerialized]
    public BLOCK_NAV north;
    [System.NonSerialized]
    public BLOCK_NAV south;
    [System.NonSerialized]
    public BLOCK_NAV west;
    [System.NonSerialized]
    public BLOCK_NAV east;

    [System.NonSerialized]
    public BLOCK_NAV up;
    [System.NonSerialized]
    public BLOCK_NAV down;


    /// <summary>
    /// Private and not serialized, so Instantiate gives a clone true again; cloneAt then sets it
    /// false.
    /// </summary>
    private bool istemplate = true;

    // hold reference to room within generation
    private TITSGameBlock gameblock;


    /// <summary>
    /// Replaces any earlier binding. randomize dereferences gameblock, so this must run before it.
    /// </summary>
    public TITSGameBlock turn0(Position p) {
        gameblock = new TITSGameBlock(this, p);
        return gameblock;
    }

    /// <summary>
    /// Sets a special lights depending of the room and randomize furnitures according to spots
    /// </summary>
    public void randomize()
    {

        // With no room, the block keeps whatever furniture it already had.
        TITSRoom room = gameblock.getRoom();

        if (room == null) return;
        
        Transform furnroot = transform.FindChild("furnitures-root");

        GameObject lightGo = null;

        if (furnroot)
        {
            // Any earlier furniture is discarded, so repeated calls rebuild from scratch.
            GameObject.Destroy(furnroot.gameObject);
        }

        furnroot = APIGateway.UnityInstanciate("furnitures-root", transform, Vector3.zero, Vector3.zero).transform;
        // The occlusion pass finds this root by name.
        furnroot.gameObject.layer = 14; //Imp Furnitures


        if (projectorlight != null)
        {
            lightGo = APIGateway.UnityInstanciate(name + "_light", furnroot, projectorlight.position, projectorlight.rotation);
        }


        if(TRACE)
            Debug.Log("--" + this + " - " + room, this);

        gameblock.resetIMFurnitures();

        // Setting the _nodecor flag skips all furniture but still leaves an empty root, the light
        // and a reset furniture list.
        if (!GameState.retrb("_nodecor"))
        {

            for (int i = 0; i < room.furnitures.Count; i++)
            {

                GameObject spot = APIGateway.UnityInstanciate(name + "_furniture_" + i, furnroot, room.furnitures[i].position, room.furnitures[i].rotation);
                TITSFurniture f;

                // One furniture is picked at random per spot. A null pick leaves the spot empty
                // and warns only when the set has no entries.
                f = RandomManager.pick(room.furnitures[i].set.furnitures);

                if (f == null)
                {
                    if (room.furnitures[i].set.furnitures.Count < 1)
                    {
                        Debug.LogWarningFormat(spot, "{0} list is empty or null", room.furnitures[i].set);
                    }

                    continue;
                }


                if (f.itembag != null)
                {

                    // Allows at most one mission objective: it is skipped when one already exists
                    // or when this block is nearer the player than MIN_SEEK_DISTANCE.
                    if (f.itembag.isMission())
                    {
                        if (TITSMission.objectiveExists())
                            continue;

                        if(LevelMap.getLevel().realDistance(TITSPlayer.getPosition(), gameblock.getPosition()) < TITSGame.CONF.MIN_SEEK_DISTANCE)
                        {
                            if(TRACE)
                                Debug.Log("Objective must be farther out");
                            continue;
                        }
                    }

                    // The interactive child sits on the mesh's bounds centre: that centre is
                    // scaled by one plus f.scale and rotated by f.rotation before f.position is
                    // added.
                    GameObject coln = APIGateway.UnityInstanciate(spot.name + "_" + f.mesh.name + "_IO", spot.transform, f.position + (Quaternion.Euler(f.rotation) * Vector3.Scale(f.mesh.bounds.center, Vector3.one + f.scale)), f.rotation);
                    IMFurniture imf = coln.AddComponent<IMFurniture>();
                    BoxCollider box = coln.AddComponent<BoxCollider>();

                    imf.link(TITSItemBag.instanciateBag(gameblock, f.itembag));

                    gameblock.addFurniture(imf);

                    // The box covers the full scaled bounds; extents (0.5, 1, 0.5) with scale (1,
                    // 0, 0) give a size of (2, 2, 1).
                    box.size = Vector3.Scale(f.mesh.bounds.extents * 2, Vector3.one + f.scale);
                }

                if(TRACE)
                    Debug.LogFormat(spot, "--- {0} {1} {2}", spot, f.mesh, f.materialsets.Count);


                // The visible mesh is nested under the spot, and any shadow made below is nested
                // under this mesh object.
                spot = APIGateway.UnityInstanciate(spot.name + "_" + f.mesh.name, spot.transform, f.position, f.rotation);
                MeshFilter filter = spot.AddComponent<MeshFilter>();
                MeshRenderer render = spot.AddComponent<MeshRenderer>();


                


                // f.scale is an offset added to the unit scale, so zero leaves the mesh at its own
                // size.
                spot.transform.localScale += f.scale;


                APIGateway.UnityNoShadowNoProbe(render);

                filter.sharedMesh = f.mesh;

                if (f.materialsets.Count < f.mesh.subMeshCount)
                {
                    Debug.LogWarningFormat(spot, "{0} mesh has more materials ({1}) than defined MaterialSet ({2})", f.mesh, f.mesh.subMeshCount, f.materialsets.Count);
                }


                RandomizedTITSMaterialSetSwitcher.apply(render, f.materialsets.ToArray());


                
                if (f.shadow != null && lightGo != null)
                {
                    spot = APIGateway.UnityInstanciate(spot.name + "_" + f.mesh.name + "_shadow", spot.transform, f.mesh.bounds.center, Vector3.zero);
                    // The shadow starts at the mesh centre and moves toward the light by the
                    // length of the bounds' extents, then takes the furniture's shadow offset and
                    // rotation.
                    spot.transform.position = Vector3.MoveTowards(spot.transform.position, lightGo.transform.position, f.mesh.bounds.extents.magnitude);
                    spot.transform.Translate(spot.transform.rotation * f.shadow.position);
                    spot.transform.LookAt(spot.transform.parent.position + (spot.transform.rotation * f.mesh.bounds.center));
                    spot.transform.Rotate(f.shadow.rotation);
                    Projector proj = spot.AddComponent<Projector>();
                    proj.fieldOfView = f.shadow.fov;
                    proj.material = f.shadow.material;
                    proj.ignoreLayers = f.shadow.ignoremask;
                    proj.farClipPlane = f.shadow.far;
                    proj.ignoreLayers = f.shadow.ignoremask;

                }
                
            }

        }


        // Merges the meshes under the root for static batching, so these objects are not meant to
        // move afterwards.
        StaticBatchingUtility.Combine(furnroot.gameObject);
        
        

    }

    public bool isenabled() {
        // Templates never count as enabled, even when the component is.
        return enabled && !istemplate;
    }


    public void reset() //exclusive to IMBlock instances
    {
       
    }

    public void onOcclusionPass(byte wallcount, int distance, bool direct)
    {
        Transform furnroot = transform.FindChild("furnitures-root");

        // The block shows when at most one wall intervenes, the view is direct, or it lies within
        // minOcclusionDistance; two walls at distance 3 with a minimum of 5 still show.
        gameObject.SetActive(wallcount <= 1 || direct || distance <= minOcclusionDistance);


        if (furnroot) { // must always be heard no matter what
            // Inactive furniture is included so its readiness updates even while hidden; only
            // distance 0 marks it ready.
            IMFurniture[] ifurns = furnroot.GetComponentsInChildren<IMFurniture>(true);
            foreach (IMFurniture ifurn in ifurns) {
                ifurn.getManager().setReady(distance == 0);
            }

            // Furniture shows at distance 0, or within range with no wall. The two-wall example
            // above hides it.
            furnroot.gameObject.SetActive(distance == 0 || (distance <= minOcclusionDistance && wallcount == 0));
        }
    }

    public static void init() {
        // Reuses the existing list, so references returned earlier by AllBlocks stay current after
        // a re-init.
        if (allblocks != null) allblocks.Clear();
        else allblocks = new List<TITSBlock>();
        // FindObjectsOfType returns only active objects, so disabled blocks are not registered.
        allblocks.AddRange(FindObjectsOfType<TITSBlock>());
        // Sorting by name gives a fixed order that does not depend on the order FindObjectsOfType
        // returns.
        allblocks.Sort((TITSBlock a, TITSBlock b) => { return a.name.CompareTo(b.name); });
    }

    public static void postprepare() {
        List<TITSBlock> n_span = new List<TITSBlock>();
        List<TITSBlock> s_span = new List<TITSBlock>();
        List<TITSBlock> w_span = new List<TITSBlock>();
        List<TITSBlock> e_span = new List<TITSBlock>();
        List<string> posits = new List<string>();

        // A block joins a direction's span list unless its opposite side is constrained to BLOCK:
        // the north list checks the south constraint and the west list the east one.
        foreach (TITSBlock b in allblocks) {
            if (!b.s_constraint.Equals(BLOCK_CONSTRAINT.BLOCK) && !b.starter)
                n_span.Add(b);

            if (!b.n_constraint.Equals(BLOCK_CONSTRAINT.BLOCK) && !b.starter)
                s_span.Add(b);

            if (!b.e_constraint.Equals(BLOCK_CONSTRAINT.BLOCK) && !b.starter)
                w_span.Add(b);

            if (!b.w_constraint.Equals(BLOCK_CONSTRAINT.BLOCK) && !b.starter)
                e_span.Add(b);

            if (b.posit != null) {
                foreach (string p in b.posit) {
                    if (!posits.Contains(p)) {
                        if (TRACE)
                            Debug.Log("Adding new posit: " + b.posit);

                        posits.Add(p);
                    }
                }
            }

        }

        if (TRACE) {
            Debug.Log("north-span:" + TITSBlock.toString(n_span.ToArray()));
            Debug.Log("south-span:" + TITSBlock.toString(s_span.ToArray()));
            Debug.Log("west-span:" + TITSBlock.toString(w_span.ToArray()));
            Debug.Log("east-span:" + TITSBlock.toString(e_span.ToArray()));
        }

        north_span_blocks = n_span.ToArray();
        south_span_blocks = s_span.ToArray();
        west_span_blocks = w_span.ToArray();
        east_span_blocks = e_span.ToArray();
        all_posits = posits.ToArray();

    }


    public void addPosit(string id) {
        if(posit == null) posit = new List<string>();
        posit.Add(id);
    }

    public List<string> getPosits() {
        return posit;
    }

    #region IRandomized

    /// <summary>
    /// Inactive blocks are excluded from generation.
    /// </summary>
    public bool useForGen() {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Initialize the random block and convert AUTO constraint to boolean constraints
    /// </summary>
    public void prepare() {
        
        // AUTO becomes ANY when that side lists no peers and BLOCK when it lists any; each of the
        // six sides is handled the same way.
        if (n_constraint == BLOCK_CONSTRAINT.AUTO)
            n_constraint = (n_peers == null || n_peers.Length == 0) ? BLOCK_CONSTRAINT.ANY : BLOCK_CONSTRAINT.BLOCK;

        else if (n_constraint == BLOCK_CONSTRAINT.ANY && (n_peers == null || n_peers.Length == 0))
            Debug.LogWarning("Constraint set to any with no block constraint");


        if (s_constraint == BLOCK_CONSTRAINT.AUTO)
            s_constraint = (s_peers == null || s_peers.Length == 0) ? BLOCK_CONSTRAINT.ANY : BLOCK_CONSTRAINT.BLOCK;

        else if (s_constraint == BLOCK_CONSTRAINT.ANY && (s_peers == null || s_peers.Length == 0))
            Debug.LogWarning("Constraint set to any with no block constraint");


        if (e_constraint == BLOCK_CONSTRAINT.AUTO)
            e_constraint = (e_peers == null || e_peers.Length == 0) ? BLOCK_CONSTRAINT.ANY : BLOCK_CONSTRAINT.BLOCK;

        else if (e_constraint == BLOCK_CONSTRAINT.ANY && (e_peers == null || e_peers.Length == 0))
            Debug.LogWarning("Constraint set to any with no block constraint");


        if (w_constraint == BLOCK_CONSTRAINT.AUTO)
            w_constraint = (w_peers == null || w_peers.Length == 0) ? BLOCK_CONSTRAINT.ANY : BLOCK_CONSTRAINT.BLOCK;

        else if (w_constraint == BLOCK_CONSTRAINT.ANY && (w_peers == null || w_peers.Length == 0))
            Debug.LogWarning("Constraint set to any with no block constraint");

        
        if (u_constraint == BLOCK_CONSTRAINT.AUTO)
            u_constraint = (u_peers == null || u_peers.Length == 0) ? BLOCK_CONSTRAINT.ANY : BLOCK_CONSTRAINT.BLOCK;

        else if (u_constraint == BLOCK_CONSTRAINT.ANY && (u_peers == null || u_peers.Length == 0))
            Debug.LogWarning("Constraint set to any with no block constraint");
        

        if (d_constraint == BLOCK_CONSTRAINT.AUTO)
            d_constraint = (d_peers == null || d_peers.Length == 0) ? BLOCK_CONSTRAINT.ANY : BLOCK_CONSTRAINT.BLOCK;

        else if (d_constraint == BLOCK_CONSTRAINT.ANY && (d_peers == null || d_peers.Length == 0))
            Debug.LogWarning("Constraint set to any with no block constraint");


        // Counts walled directions; six or more suggests the block is only decor.
        if (!decor)
        { 
            int n = 0;
            foreach (DIRECTION d in DIRECTIONExt.ALL)
            {

                if (getNav(d) == BLOCK_NAV.WALL || getNav(d) == BLOCK_NAV.UNOCCLUDED_WALL)
                    n++;

            }
            if (n >= 6)
                Debug.LogWarningFormat("[ENGINE] {0} : should be marked as decor", name);

        }

    }

    /// <summary>
    /// A direction outside the six cases changes nothing.
    /// </summary>
    public void setNav(BLOCK_DIRECTION dir, BLOCK_NAV nav) {
        switch (dir) {

            case BLOCK_DIRECTION.DOWN:
                down = nav;
                break;

            case BLOCK_DIRECTION.EAST:
                east = nav;
                break;

            case BLOCK_DIRECTION.NORTH:
                north = nav;
                break;

            case BLOCK_DIRECTION.SOUTH:
                south = nav;
                break;

            case BLOCK_DIRECTION.UP:
                up = nav;
                break;

            case BLOCK_DIRECTION.WEST:
                west = nav;
                break;

        }
    }

    [Obsolete]
    public BLOCK_NAV getNav(BLOCK_DIRECTION dir) {
        switch (dir) {

            case BLOCK_DIRECTION.DOWN:
                return down;

            case BLOCK_DIRECTION.EAST:
                return east;
             
            case BLOCK_DIRECTION.NORTH:
                return north;
              
            case BLOCK_DIRECTION.SOUTH:
                return south;
              
            case BLOCK_DIRECTION.UP:
                return up;
               
            case BLOCK_DIRECTION.WEST:
                return west;

            default:

                // Reached only for an undefined enum value.
                return BLOCK_NAV.UNKNOWN;
        }
    }

    public BLOCK_NAV getNav(DIRECTION dir) {
        // Arguments run north, south, east, west, up, down, with UNKNOWN as the fallback.
        return DIRECTIONExt.NSEWUDSwitch<BLOCK_NAV>(dir, north, south, east, west, up, down, BLOCK_NAV.UNKNOWN);
    }

    public void clear() {

        // Back to AUTO with empty peer lists, so the next prepare turns every side into ANY.
        n_constraint = BLOCK_CONSTRAINT.AUTO;
        s_constraint = BLOCK_CONSTRAINT.AUTO;
        e_constraint = BLOCK_CONSTRAINT.AUTO;
        w_constraint = BLOCK_CONSTRAINT.AUTO;
        u_constraint = BLOCK_CONSTRAINT.AUTO;
        d_constraint = BLOCK_CONSTRAINT.AUTO;

        n_peers = new TITSBlock[0];
        s_peers = new TITSBlock[0];
        w_peers = new TITSBlock[0];
        e_peers = new TITSBlock[0];
        u_peers = new TITSBlock[0];
        d_peers = new TITSBlock[0];
    }

    public bool isTemplate() {
        return istemplate;
    }
    #endregion

    #region statics

    public static string toString(TITSBlock[] peers) {
        // Names are joined with a trailing space; an empty array gives an empty string.
        string r = string.Empty;
        foreach (TITSBlock p in peers) {
            r += p.name + " ";
        }
        return r;
    }

    public static bool ConstraintMatch(TITSBlock[] peers, TITSBlock[] topeers) {
        // Two empty lists match. One empty list never matches a non-empty one, since the loop then
        // finds no common object.
        if (peers.Length == 0 && topeers.Length == 0)
            return true;

        foreach (TITSBlock p in peers) {

            foreach (TITSBlock p1 in topeers) {
                // Blocks match by GameObject, so two components on one object count as the same
                // block.
                if (p.gameObject.Equals(p1.gameObject))
                    return true;
            }

        }

        return false;
    }

    public static bool ConstraintMatch(TITSBlock peer, TITSBlock[] topeers, BLOCK_CONSTRAINT c) {
        // With no allowed peers the constraint decides: ANY always passes, BLOCK needs a
        // neighbour, EMPTY needs none, and AUTO or BLOCKSOFT fail.
        if (topeers.Length == 0) {
            if (c.Equals(BLOCK_CONSTRAINT.ANY)) {
                return true;
            } else if (c.Equals(BLOCK_CONSTRAINT.BLOCK) && peer != null) {
                return true;
            } else if (c.Equals(BLOCK_CONSTRAINT.EMPTY) && peer == null) {
                return true;
            }
            return false;
        }

        // Otherwise the neighbour must be one of the listed peers; it is dereferenced here, so it
        // must not be null.
        for (int i = 0; i < topeers.Length; i++) {
            if (peer.gameObject.Equals(topeers[i].gameObject))
                return true;
        }

        return false;
    }

    /// <summary>
    /// These getters return the data built by init and postprepare and are null before those run.
    /// </summary>
    public static List<TITSBlock> AllBlocks() {
        return allblocks;
    }

    public static TITSBlock[] NorthSpanBlocks() {
        return north_span_blocks;
    }

    public static TITSBlock[] SouthSpanBlocks() {
        return south_span_blocks;
    }

    public static TITSBlock[] WestSpanBlocks() {
        return west_span_blocks;
    }

    public static TITSBlock[] EastSpanBlocks() {
        return east_span_blocks;
    }

    public static string[] allposits() {
        return all_posits;
    }

    public Transform cloneAt(Transform parent, Position position) {
        // Only logs; a non-template is still cloned.
        if (!istemplate) Debug.LogErrorFormat(this, "{0} must be a template", this);
         
        Renderer[] cmps = GetComponentsInChildren<Renderer>(); //mark cmp to readd lightmap after clone

        // Markers already present are kept, so later clones of the same template skip re-adding
        // them.
        foreach(Renderer cmp in cmps)
        {
            if (cmp.gameObject.GetComponent<KeepLightmapOverClone>() != null)
                continue;

            KeepLightmapOverClone kl = cmp.gameObject.AddComponent<KeepLightmapOverClone>();
            kl.init();
        }
        
        
        // Instantiate copies only serialized state, so cloneto copies the NonSerialized nav and
        // span fields afterwards.
        GameObject clone = Instantiate(gameObject);
        TITSBlock cloneblock = clone.GetComponent<TITSBlock>();
        clone.transform.SetParent(parent);
        clone.transform.position = position.toWorld();
        clone.transform.localRotation = Quaternion.identity;
        
        cloneblock.istemplate = false;

        cloneto(this, cloneblock);

        // Each renderer in the clone carries a copied marker, which restores its lightmap and is
        // then removed; the template keeps its own.
        foreach(Renderer cmp in clone.GetComponentsInChildren<Renderer>()) //mark cmp to readd lightmap after clone
        {
            KeepLightmapOverClone klo = cmp.gameObject.GetComponent<KeepLightmapOverClone>();
            klo.apply();
            Destroy(cmp.gameObject.GetComponent<KeepLightmapOverClone>());
        }

        return clone.transform;
    }

    protected void cloneto(TITSBlock from, TITSBlock to) {
        to.north = from.north;
        to.south = from.south;
        to.west = from.west;
        to.east = from.east;
        to.up = from.up;
        to.down = from.down;
        to.span = from.span;
    }




    /// <summary>
    /// Based on direction, translate coordinates
    /// </summary>
	[Obsolete]
	public static void translate (ref byte i, ref byte j, ref byte k, BLOCK_DIRECTION dir)
	{
		// Byte arithmetic wraps: SOUTH from i = 0 gives 255, and NORTH from 255 gives 0.
		switch(dir) {
		case BLOCK_DIRECTION.NORTH:
			i = (byte)(i+1);
			break;

		case BLOCK_DIRECTION.SOUTH:
			i = (byte)(i-1);
			break;

		case BLOCK_DIRECTION.WEST:
			j = (byte)(j+1);
			break;

		case BLOCK_DIRECTION.EAST:
			j = (byte)(j-1);
			break;

		case BLOCK_DIRECTION.DOWN:
			k = (byte)(k-1);
			break;

		case BLOCK_DIRECTION.UP:
			k = (byte)(k+1);
			break;

		}
	}

    [Obsolete]
    public static BLOCK_DIRECTION reverse(BLOCK_DIRECTION dir) {
        switch (dir) {

            case BLOCK_DIRECTION.NORTH:
                return BLOCK_DIRECTION.SOUTH;
                

            case BLOCK_DIRECTION.SOUTH:
                return BLOCK_DIRECTION.NORTH;
                

            case BLOCK_DIRECTION.WEST:
                return BLOCK_DIRECTION.EAST;
                

            case BLOCK_DIRECTION.EAST:
                return BLOCK_DIRECTION.WEST;
                

            case BLOCK_DIRECTION.DOWN:
                return BLOCK_DIRECTION.UP;
                

            case BLOCK_DIRECTION.UP:
                return BLOCK_DIRECTION.DOWN;
                

            // Undefined values log an error and fall back to NORTH.
            default:
                Debug.LogError("Unknow direction");
                return BLOCK_DIRECTION.NORTH;
        }
    }
    #endregion
}
