using UnityEngine;
using System.Collections.Generic;
using System;

/**
 * Runtime block instance in the level. Should hold runtime variables
 * that have a modifiable state during the gameplay.
 */
public class TITSGameBlock
{
	/// <summary>
	/// Position of the block with the highest noise this turn; it is only updated when a block
	/// strictly exceeds maxnoise, so on ties the first block parsed wins.
	/// </summary>
	private static Position noisestposition;
	private static int maxnoise = 0;
	/// <summary>
	/// Positions of blocks with stairs (open up or down navigation), keyed by floor Z. It is shared
	/// by all blocks and cleared in onBeforeDraw.
	/// </summary>
	private static Dictionary<sbyte, List<Position>> stairsblock = new Dictionary<sbyte, List<Position>>();

	/// <summary>
	/// Set once a third-profile monster has been spawned. It is reset in onBeforeStartGame, so at
	/// most one such conversion happens per game start.
	/// </summary>
	private static bool typec = false;

	private List<IMFurniture> imfurnitures = new List<IMFurniture>();
	private List<TITSIMMonster> monsters = new List<TITSIMMonster>();

	private locks locks_state = new locks();

	private TITSItemBag roombag;
	private TITSBlock parent;
	private TITSRoom room;
	private Position position;
	private byte noise;

	/**
	 * get the semantic position of this block
	 */
	public Position getPosition()
	{
		return position;
	}

	/**
	 * get this block related room descriptor
	 */
	public TITSRoom getRoom()
	{
		return room;
	}

	/**
	 * reset the registered assignable STL to the room bag
	 */
	public void resetIMFurnitures()
	{
		imfurnitures.Clear();
	}

	/**
	 * add a new STL service to this particular room
	 */
	public void addFurniture(IMFurniture f)
	{
		imfurnitures.Add(f);
	}

	/**
	 * test if the requested navigation is possible
	 */
	public TITSBlock.BLOCK_NAV getNav(DIRECTION dir)
	{
		return dir.NSEWUDSwitch(parent.north, parent.south, parent.east, parent.west, parent.up, parent.down, TITSBlock.BLOCK_NAV.WALL);
	}

	/**
	 * whether this level is a span block (which has additionnal text instructions)
	 */
	public bool isSpan()
	{
		return parent.span;
	}

	/**
	 * get the transform of the underlying object (for negosiation)
	 */
	public Transform getTransform()
	{
		return parent.transform;
	}

	/**
	 * get all the monsters currently in this room
	 */
	public List<TITSIMMonster> getMonsters()
	{
		return monsters;
	}

	public bool hasMonsters()
	{
		return monsters.Count > 0;
	}

	/**
	 * instanciate a new game block, assuming the level is fully constructed
	 */
	public TITSGameBlock(TITSBlock block, Position p)
	{
		this.position = p;

		this.parent = block;
		// The room may be null. In that case the block keeps an empty item bag and skips the lock,
		// stairs and monster setup.
		this.room = RandomManager.pick(block.alternative_rooms);

		// Every block gets a roombag, even with no room or no room itembag, so search() and add()
		// can always use roombag.
		if (this.room == null || this.room.itembag == null)
		{
			this.roombag = TITSItemBag.instanciateBag(this, null);
		}

		if (this.room == null)
			return;

		if (this.room.itembag != null)
		{
			this.roombag = TITSItemBag.instanciateBag(this, this.room.itembag);
		}

		// Only west and east doors are rolled as locked, each with probability lockedDoor. The
		// other directions are set open, and down keeps the struct default, which is 0 (OPEN).
		this.locks_state.set(DIRECTION.NORTH, LOCK_STATE.OPEN);
		this.locks_state.set(DIRECTION.SOUTH, LOCK_STATE.OPEN);
		this.locks_state.set(DIRECTION.WEST, RandomManager.fetchbool(this.room.probabilities.lockedDoor) ? LOCK_STATE.LOCKED : LOCK_STATE.OPEN);
		this.locks_state.set(DIRECTION.EAST, RandomManager.fetchbool(this.room.probabilities.lockedDoor) ? LOCK_STATE.LOCKED : LOCK_STATE.OPEN);
		this.locks_state.set(DIRECTION.NORTH, LOCK_STATE.OPEN);
		this.locks_state.set(DIRECTION.UP, LOCK_STATE.OPEN);

		if (this.getNav(DIRECTION.UP) == TITSBlock.BLOCK_NAV.OPEN  ||
		    this.getNav(DIRECTION.DOWN) == TITSBlock.BLOCK_NAV.OPEN  
		   )
		{
			// Blocks are grouped by floor so getStairsPositions can return every stairs block on a
			// given Z.
			sbyte l = this.position.Z();
			if (!stairsblock.ContainsKey(l))
			{
				stairsblock.Add (l, new List<Position> ());
			}
			stairsblock [l].Add (this.position);
		}
	}

	//performed on game start
	private void _onstartgame()
	{
		if (this.room == null)
			return;

		if (GameState.retrb("_noennemy"))
			return;

		// Open blocks near the player start empty. That means within squared distance 9 on the
		// player's floor, or within 4 on another floor. Closed blocks are always populated.
		if (!this.isClosed())
		{
			if (this.isOnPlayerFloor() && this.position.sqdistance(TITSPlayer.getPosition()) < 9)
				return;
			if (!this.isOnPlayerFloor() && this.position.sqdistance(TITSPlayer.getPosition()) < 4)
				return;
		}
		
		int maxA = 0;
		int maxB = 0;
		int maxC = 0;

		// Each extra enemy continues with probability eprob = 1 - 1/(span+1). For example, span 3
		// gives 0.75 per step, capped by the room's enemy slot count.
		float eprob = 1f - (1f / (this.room.probabilities.ennemySpan + 1f));
		for (int i = 0; RandomManager.fetchbool(eprob) && i < this.room.ennemies.Count; i++)
		{
			maxA++;
		}

		// Only closed or off-floor blocks can upgrade monsters. Each success turns two A monsters
		// into one B.
		if (this.isClosed() || !this.isOnPlayerFloor())
		{
			bool test = true;
			while (test && maxA >= 2)
			{
				test = RandomManager.fetchbool(TITSMonsterProfile.CONF.OSCILLATION_RATE);
				if (test)
				{
					maxA -= 2; maxB++;
				}
			}

			test = true;
			// Each success turns two Bs, or one B plus one A, into a single C. Once typec becomes
			// true, no other block in this game start can make a C.
			while (!typec && test && maxA + maxB >= 2 && maxB >= 1)
			{
				test = RandomManager.fetchbool(TITSMonsterProfile.CONF.OSCILLATION_RATE);
				if (test)
				{
					typec = true;
					if (maxB >= 2)
						maxB -= 2;
					else
					{
						maxB -= 1;
						maxA -= 1;
					}
					maxC += 1;
				}
			}
		}


		// Names add an index offset across the three loops, so each monster in a room gets a
		// distinct suffix from 0 to maxA+maxB+maxC-1.
		for (int i = 0; i < maxA; i++)
		{
			this.monsterin
			(
				TITSIMMonster.span
				(APIGateway.UnityLoadScriptableObject<TITSMonsterProfile>(TITSMonsterProfile.CONF.PROFILE0)
					, this, TITSMonsterProfile.CONF.PROFILE0 + this.room.name+"_"+i)
			);
		}
		for (int i = 0; i < maxB; i++)
		{
			this.monsterin
			(
				TITSIMMonster.span
				(APIGateway.UnityLoadScriptableObject<TITSMonsterProfile>(TITSMonsterProfile.CONF.PROFILE1), 
					this, TITSMonsterProfile.CONF.PROFILE1 + this.room.name+"_"+(i+maxA))
			);
		}
		for (int i = 0; i < maxC; i++)
		{
			this.monsterin
			(
				TITSIMMonster.span
				(APIGateway.UnityLoadScriptableObject<TITSMonsterProfile>(TITSMonsterProfile.CONF.PROFILE2), 
					this, TITSMonsterProfile.CONF.PROFILE2 + this.room.name+"_"+(i+maxA+maxB))
			);
		}
	}

	//when the turn has ended
	private void _newturn()
	{
		//update noise level
		//	decreasing automatically if not replenished
		//	increasing if replenishment has been made
		int noisemod = noise 
			- 1
			+ (monsters.Count > 0 ? 1 : 0)
		;

		noise = (byte) Mathf.Clamp(noisemod, 0, 255);
		if (noise > maxnoise)
		{
			maxnoise = noise;
			noisestposition = position;
		} 
	}

	private void _beastsping()
	{
		// The list is copied because ping and play may make monsters leave or die, which removes
		// them from `monsters` during the iteration.
		List<TITSIMMonster> monsters_ = new List<TITSIMMonster>(monsters);
		for (int i = 0; i < monsters_.Count; i++)
		{
			monsters_[i].ping();
		}
	}

	//when all beasts have played (we need private variables init)
	private void _beaststurn()
	{
		List<TITSIMMonster> monsters_ = new List<TITSIMMonster>(monsters);
		for (int i = 0; i < monsters_.Count; i++)
		{
			monsters_[i].play(false);
		}
	}

	//when all beasts have played (we need to set digest messages and deathstates)
	private void _onbeaststurnend()
	{
		refreshMonstersTransform();
		_applybeastocclusion();
	}

	//when the player has moved (set lights constraint)
	private void _onplayermove()
	{
		refreshMonstersTransform();
		_applybeastocclusion();
		
		if (this.isPlayerInside())
		{
			GameObject light = GameObject.FindGameObjectWithTag("realtime-light");
			Transform oldParent = light.transform.parent;

			if (parent.projectorlight)
			{
				light.transform.SetParent(parent.transform);
				light.transform.localPosition = parent.projectorlight.position;
				// The light is aimed from the projector at the player's spawn point in this room.
				// It is reparented temporarily so that localPosition is taken relative to the
				// block.
				light.transform.LookAt(parent.transform.position+getPlayerSpanPosition());
				light.transform.SetParent(oldParent);
			}
			else
			{
				light.transform.SetParent(null);
				light.transform.eulerAngles = new Vector3(90, 0, 0);
				light.transform.SetParent(oldParent);
			}
		}
	}

	//apply monster occlusion to game block and contained monsters based on position
	private void _applyocclusion()
	{
		parent.onOcclusionPass(LevelMap.getLevel().getWallCount(position), TITSPlayer.getPosition().sqdistance(position), LevelMap.getLevel().isDirect(position));
		_applybeastocclusion();
	}

	//apply monster occlusion to contained monsters based on position
	private void _applybeastocclusion()
	{
		refreshMonstersOcclusion(LevelMap.getLevel().getWallCount(position), !GameState.retrb("_occlude"));
	}

	//remove occlusion from game block and contained monsters
	private void _removeocclusion()
	{
		parent.onOcclusionPass(0, 0, true);
		refreshMonstersOcclusion(0, true);
	}

	/**
	 * refresh the world space transform of all contained monsters
	 */
	private void refreshMonstersTransform()
	{
		for (int i = 0; i < monsters.Count; i++)
			refreshMonstersTransform(monsters[i]);
	}

	/**
	 * refresh the occlusion pass for all contained monsters
	 */
	private void refreshMonstersOcclusion(byte wc, bool force)
	{
		for (int i = 0; i < monsters.Count; i++)
			refreshMonsterOcclusion(monsters[i], wc, force);
	}

	/**
	 * refresh the world space transform of a particular monster contained in this block
	 */
	private void refreshMonstersTransform(TITSIMMonster m)
	{
		// A monster's pose slot is its index in `monsters`. Removing a monster shifts the indices
		// of those after it, and monsterin caps the count to room.ennemies.Count so the index
		// stays valid.
		m.pose(room.ennemies[monsters.IndexOf(m)].position, TITSPlayer.instance.getWorldPosition(0), parent.transform.forward);
	}

	/**
	 * refresh the occlusion pass for a particular monster contained in this block
	 */
	private void refreshMonsterOcclusion(TITSIMMonster m, byte wc, bool force = false)
	{
		m.onOcclude(wc, isOnPlayerFloor(), force);
	}

	/**
	 * whether this block is on the current player floor
	 */
	public bool isOnPlayerFloor()
	{
		return this.position.Z() == TITSPlayer.getPosition().Z();
	}

	/**
	 * whether the player is inside this block
	 */
	public bool isPlayerInside()
	{
		return this == TITSPlayer.getBlock();
	}

	/**
	 * get the number of walls occluded from the player
	 */
	public byte getWallCount()
	{
		return LevelMap.getLevel().getWallCount(position);
	}

	/**
	 * add a noise marker to this level
	 */
	public void addNoise(byte lvl)
	{
		// This byte addition is not clamped. A sum above 255 wraps around to a low value.
		noise += lvl;
	}

	/**
	 * get the current noise level of this block
	 */
	public byte getNoise()
	{
		return noise;
	}

	/**
	 * accept a beast if the room has enough capacity
	 */
	public bool canaccept(TITSIMMonster m)
	{
		if (this.room == null || this.room.ennemies == null)
			return false;
		
		return monsters.Count < room.ennemies.Count;
	}
	
	/**
	 * accept a beast if the room has enough capacity
	 */
	public void monsterin(TITSIMMonster m)
	{
		// This dereferences room without a null check. Callers should check canaccept first, which
		// also handles a null room.
		if (monsters.Count >= room.ennemies.Count)
		{
			Debug.LogError("Cannot add any more monster", this.parent);
			return;
		}
		
		monsters.Add(m);
		m.getRoot().SetParent(parent.transform);
		refreshMonstersTransform(m);
	}

	public void monsterdies(TITSIMMonster m)
	{
		monsters.Remove(m);
	}

	/**
	 * send a beast away
	 */
	public void monsterleaves(TITSIMMonster m)
	{
		monsters.Remove(m);
	}

	/**
	 * get the span position for player construction (beasts span to this position + some noise)
	 */
	public Vector3 getPlayerSpanPosition()
	{
		return TITSRoom.getPlayerSpanPosition(this.room);
	}

	[Obsolete]
	public Vector3 getPlayerSpanPosition(float height)
	{
		return TITSRoom.getPlayerSpanPosition(this.room, height);
	}

	/* lock states and transitions */
	public enum LOCK_STATE
	{
		OPEN = 0,
		LOCKED = 1,
		UNKNOWN = 99
	}

	public struct locks
	{
		private LOCK_STATE north,
		south,
		west,
		east,
		up,
		down;

		public void set(DIRECTION dir, LOCK_STATE state)
		{
			switch (dir)
			{
			case DIRECTION.NORTH:
				this.north = state;
				break;
			case DIRECTION.SOUTH:
				this.south = state;
				break;
			case DIRECTION.WEST:
				this.west = state;
				break;
			case DIRECTION.EAST:
				this.east = state;
				break;
			case DIRECTION.DOWN:
				this.down = state;
				break;
			case DIRECTION.UP:
				this.up = state;
				break;
			}
		}

		public LOCK_STATE get(DIRECTION dir)
		{
			// The parameter order is north, south, east, west, matching NSEWUDSwitch. Directions
			// not covered there give UNKNOWN.
			return dir.NSEWUDSwitch(north, south, east, west, up, down, LOCK_STATE.UNKNOWN);
		}
	}

	/* functional blocks */
	private bool isLocked(DIRECTION dir)
	{
		if (getNav(dir) != TITSBlock.BLOCK_NAV.DOOR)
			return false;
		return locks_state.get(dir) == LOCK_STATE.LOCKED;
	}

	//test if this block is closed in the given direction
	private bool isClosed(DIRECTION dir)
	{
		if (getNav(dir) == TITSBlock.BLOCK_NAV.OPEN)
			return false;

		if (getNav(dir) == TITSBlock.BLOCK_NAV.UNOCCLUDED_WALL)
			return true;

		if (getNav(dir) == TITSBlock.BLOCK_NAV.WALL)
			return true;

		return locks_state.get(dir) == LOCK_STATE.LOCKED;
	}

	//test if this block is closed (no doors, no stairs)
	public bool isClosed()
	{
		// The block counts as closed only if no direction is passable from both sides. A missing
		// neighbour counts as passable when this side is open.
		for (int i = 0; i < DIRECTIONExt.ALL.Length; i++)
		{
			TITSGameBlock b = LevelMap.getLevel().getTITSBlock(position + DIRECTIONExt.ALL[i]);
			bool ret = !this.isClosed(DIRECTIONExt.ALL[i]);
			if (b != null)
				ret = ret && !b.isClosed(DIRECTIONExt.reverse(DIRECTIONExt.ALL[i]));
			if (ret)
				return false;
		}
		return true;
	}

	/**
	 * test if this block is closed by specifying them from a relataive block
	 */
	public bool isLocked(TITSGameBlock to)
	{
		// Only blocks at a unit offset are accepted. Any other block logs a warning and is
		// reported as unlocked.
		if (!(to.getPosition() - position).isDirection())
		{
			Debug.LogWarning("Can only check door state for neighboor blocks");
			return false;
		}
		
		DIRECTION dir = (to.getPosition() - position).toDirection();

		if (this.isLocked(dir))
		    return true;
		
		if (to.isLocked(DIRECTIONExt.reverse(dir)))
		    return true;
		
		return false;
	}

	/**
	 * unlock a particular door
	 */
	public void unlock(DIRECTION dir)
	{
		locks_state.set(dir, LOCK_STATE.OPEN);
	}

	/**
	 * search an item in this block
	 */
	public void search(IMFurniture origin = null)
	{
		// The search order is room bag, then the furniture that started the search, then the other
		// furniture. The first item found is reported, and null is reported if nothing is found.
		TITSItem i = roombag.search();
		if (i != null)
		{
			TITSGame.itemsearched(i);
			return;
		}
		
		if (origin != null)
		{
			i = origin.getItemBag().search();
			if (i != null)
			{
				TITSGame.itemsearched(i);
				return;
			}
		}
		
		for (int j = 0; j < imfurnitures.Count; j++)
		{
			if (imfurnitures[j] == origin)
			        continue;
			
			i = imfurnitures[j].getItemBag().search();
			if (i != null)
			{
				TITSGame.itemsearched(i);
				return;
			}
		}
		
		TITSGame.itemsearched(null);
	}

	/**
	 * add an item to this room
	 */
	public void add(TITSItem item)
	{
		roombag.add(item);
	}

	/**
	 * test if this block has completed the turn
	 * its monsters might still need to be playing
	 */
	public bool isTurnComplete()
	{
		for (int i = 0; i < monsters.Count; i++)
		{
			if(!monsters[i].isTurnComplete())
			    return false;
		}
		
		return true;
	}

	public bool canNavigateTo(DIRECTION dir, bool passdoors, bool climbstairs, bool ignorelock = false)
	{
		// Only UP needs climbstairs; DOWN is allowed regardless.
		if (!climbstairs && dir == DIRECTION.UP)
			return false;
		
		//1. check map on this side
		if (getNav(dir) == TITSBlock.BLOCK_NAV.UNKNOWN || getNav(dir) == TITSBlock.BLOCK_NAV.UNOCCLUDED_WALL || getNav(dir) == TITSBlock.BLOCK_NAV.WALL)
			return false;
		
		if (getNav(dir) == TITSBlock.BLOCK_NAV.DOOR)
		{
			if (!passdoors)
				return false;
			
			if (!ignorelock && locks_state.get(dir) == LOCK_STATE.LOCKED)
				return false;
		}
		
		//2. check map on neighboor
		if (!LevelMap.getLevel().isInBounds(position + dir))
			return false;
		
		TITSGameBlock o = LevelMap.getLevel().getTITSBlock(position + dir);
		if (o.getNav(DIRECTIONExt.reverse(dir)) == TITSBlock.BLOCK_NAV.UNKNOWN || o.getNav(DIRECTIONExt.reverse(dir)) == TITSBlock.BLOCK_NAV.UNOCCLUDED_WALL || o.getNav(DIRECTIONExt.reverse(dir)) == TITSBlock.BLOCK_NAV.WALL)
			return false;
		
		if (o.getNav(DIRECTIONExt.reverse(dir)) == TITSBlock.BLOCK_NAV.DOOR)
		{
			if (!passdoors)
				return false;
			
			if (!ignorelock && o.locks_state.get(DIRECTIONExt.reverse(dir)) == LOCK_STATE.LOCKED)
				return false;
		}
		
		return true;
	}

	/**
	 * returns whether the specified position is reachable from here
	 */
	public bool isAxisNavigable(Position target, bool passdoors = false, bool passbeasts = true)
	{
		Position offset = this.position - target;
		Position current = this.position;
		
		//not on the same floor
		if (offset.Z() != 0)
			return false;
		
		//not on the same axis
		if (Mathf.Min(Mathf.Abs(offset.X()), Mathf.Abs(offset.Y())) != 0)
			return false;
		
		// Each step moves one cell toward the target along the shared axis. Every step must be
		// navigable, and when passbeasts is false, intermediate blocks with monsters block the
		// path.
		while ((target - current).sqdistance() > 0)
		{
			TITSGameBlock o = LevelMap.getLevel().getTITSBlock(current);
			
			Position np = Position.movetowards(current, target, 1);
			DIRECTION dir = (np - current).toDirection();
			
			if (!o.canNavigateTo(dir, passdoors, true))
				return false;
			
			if (!passbeasts && position != current && o.hasMonsters())
				return false;
			
			current = current + dir;
		}
		
		return true;
	}

	public static Position getNoisestPosition()
	{
		return noisestposition;
	}

	public static void onBeforeDraw()
	{
		stairsblock.Clear();
		// Resets noise tracking before a new level is drawn. This must run before any turn
		// processing uses maxnoise or stairsblock.
		maxnoise = 0;

		LevelMap.getLevel().parseGameBlocks((TITSGameBlock b) => 
		{//for each block in the game
			b.noise = 0;
		});
	}

	public static void onBeforeStartGame()
	{
		typec = false;

		LevelMap.getLevel().parseGameBlocks((TITSGameBlock b) => 
		{//for each block in the game
			b._onstartgame();
		});
	}

	public static void onPlayerMove()
	{
		LevelMap.getLevel().occlusionPass();
		
		LevelMap.getLevel().parseGameBlocks((TITSGameBlock b) => 
		{//for each block in the game
			b._onplayermove();
		});
	}

	public static void applyOcclusion()
	{
		LevelMap.getLevel().parseGameBlocks((TITSGameBlock b) => 
		{//for each block in the game
			b._applyocclusion();
		});
	}

	public static void removeOcclusion()
	{
		LevelMap.getLevel().parseGameBlocks((TITSGameBlock b) => 
		{//for each block in the game
			b._removeocclusion();
		});
	}

	/**
	 * Called after the player has performed its action
	 */
	public static void onPlayerPerformedAction()
	{
		TITSIMMonster.resetcount();
		
		LevelMap.getLevel().parseGameBlocks((TITSGameBlock b) => 
		{//for each block in the game
			b._beastsping();
		});
	}

	/**
	 * Processes all noise changes and beasts and sound blocks
	 */
	public static void onNewTurn()
	{
		// maxnoise is reset below any noise each turn so noisestposition follows the current turn's
		// loudest block (the first parsed when all are silent) and does not keep a past peak.
		maxnoise = -1;
		AugmentedPlayerManager.discardMC();

		//1. update noise levels in block
		LevelMap.getLevel().parseGameBlocks((TITSGameBlock b) => 
		{//for each block in the game
			b._newturn();
		});
		
		//2. update beast states
		LevelMap.getLevel().parseGameBlocks((TITSGameBlock b) => 
		{//for each block in the game
			b._beaststurn();
		});
		
		//2bis. more, there is a special variable in which beasts may request
		//extension or reduction of player patience :
		TITSGame.processDirtyBeasts();
		
		//3. update player state
		LevelMap.getLevel().parseGameBlocks((TITSGameBlock b) => 
		{//for each block in the game
			b._onbeaststurnend();
		});
	}

	public static List<Position> getStairsPositions(sbyte level)
	{
		// This throws if no stairs block was registered on that floor.
		return stairsblock[level];
	}
}
