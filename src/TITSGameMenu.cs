/*
 * Drives a single in-game VR menu that shows the turn, action and life counters, the inventory
 * slots and a clock line, and passes button presses on to TITSGame. Awake caches the child text
 * meshes and the seven item slots, and registers a layer control that reports GAME_LOW while the
 * menu is open. Start fills the static labels and parks the menu hidden. open() checks layer
 * priority, rebuilds the display with refresh() and swipes the root in front of the camera, while
 * close() swipes it out and only parks it when the animation callback fires. Each inventory action
 * calls refresh() afterwards so the slots match the game state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TITSGameMenu : DeferredBehaviour {
	
	private static readonly Vector3 SWIPE_VECTOR = new Vector3(.5f, 1f, 1f);
	private static readonly Vector3 SWIPE_VECTOR_OUT = new Vector3(0f, 1f, 1f);
	private static readonly float D = 0.7f;
	private static readonly float T = 0.1f;	
	
	#region Motion
	#endregion
	
	
	#region Singleton
	
	/// <summary>
	/// Set in Awake, and the static Open and Close go through it, so both need an Awake to have run
	/// first.
	/// </summary>
	private static TITSGameMenu _this = null;
	
	#endregion
	
	
	#region GameSlots
	
	/// <summary>
	/// Seven slots, found in Awake as item0 to item6; inventory items past the seventh get no slot
	/// and are not shown.
	/// </summary>
	private static SpriteRenderer[] itemSlots = new SpriteRenderer[7];
	private static Transform[] recycles = new Transform[7];
    
    [SerializeField]
    protected Color mainColor;

    [SerializeField]
    protected Color equippedColor;

    [SerializeField]
    protected Color disabledColor;
	
	#endregion

	#region UI
	
	private Transform _root;
	private VRUIItem ui;
	private IMScripted _search;
	private TextMesh _gamedata;
	private TextMesh _itemdesc;
	private TextMesh _itemtitle;
	private TextMesh _datetime;
	/// <summary>
	/// Mirrored into GameState under "__menu" by open() and park().
	/// </summary>
	private bool _open = false;
	
	#endregion
	
	
	#region User
	
	/**
	 * close the itemslot menu
	 */
	public void close()
	{
		// _open stays true until the swipe-out callback runs park(), so a second close, or an open
		// during the animation, returns early.
		if(!_open)
			return;

		_this.ui.swipeScale(Vector3.one, SWIPE_VECTOR_OUT);
		_this.ui.swipeY(_this.ui.getCurrentSwapY(), -120f, () => {
			this.park();
		});
	}
	
	/**
	 * open the itemslot menu
	 */
	public void open()
	{
		if(_open)
			return;

		// The menu stays closed while a higher-priority layer is displayed.
		if(!Controller.hasPriorityOverCurrentLayer(VRUI_LAYER.GAME_LOW))
		{
			Debug.LogWarning("Cannot open menu: a layer with higher priority is displayed.");
			return;
		}

		_open = true;
        GameState.store("__menu", _open);

		refresh();
		_root.gameObject.SetActive(true);
		_this.ui.swipeY(120f, 0f);
		_this.ui.swipeScale(SWIPE_VECTOR);
		_this.ui.attach(Controller.getCameraParent(), Controller.getCameraTransform().localPosition, Controller.getPlayerAzimuth());
	}
	
	public static void Open()
	{
		_this.open();
	}
	
	public static void Close()
	{
		_this.close();
	}
	
	#endregion
	
	#region Menu

	public void search()
	{
		LevelMap.getLevel().getTITSBlock(TITSPlayer.getPosition()).search();
		close();
	}
	
	#endregion
	
	#region User
	public override void DeferredUpdate()
	{
		if (!_open)
			return;

		// The elapsed field formats the ticks since the mission start as a clock time, so 90
		// seconds shows as 00:01:30; the score shown adds the kill bonus to the mission score.
		_datetime.text = string.Format("{2}{3} | {0} | {1:HH:mm:ss}\n{4} {5}", DateTime.Now.ToString("HH:mm"), new DateTime(DateTime.Now.Ticks - TITSGame.getTickStart()), GameState.retrl(TITSGame.getMission().getCode()), TITSGame.getMission().getStatusForMenu(), GameState.retrl("score-label"), TITSGame.getMission().getScoreInGame()+TITSGame.getKillBonus());
	}
	
	public void recenter()
	{
		Controller.Recenter();
		Controller.RotateView(0f, -90f);
	}
	
	public void turnleft()
	{
		Controller.RotateView(0f, -120f);
	}
	
	public void turnright()
	{
		Controller.RotateView(0f, 120f);
	}
	
	public void endturn()
	{
		TITSGame.endturn();
		refresh();
	}
	
	public void wait1()
	{
		TITSGame.wait1();
		refresh();
	}
	
	public void itemselect(string i)
	{
		// The slot index arrives from the UI as a string and is parsed with atoi before being
		// passed to TITSGame.
		TITSGame.equipOrUse(i.atoi());
		refresh();
	}
	
	public void itemdrop(string i)
	{
		TITSGame.drop(i.atoi());
		refresh();
	}
	
	public void itemover(string i)
	{
		_itemtitle.text = TITSGame.getItemName(i.atoi());
		_itemdesc.text = TITSGame.getItemDescription(i.atoi());
	}
	
	public void itemovernone()
	{
        if (TITSGame.getPlayerProfile() != null)
        {
            _itemtitle.text = TITSGame.getPlayerProfile().getName();
            _itemdesc.text = TITSGame.getPlayerProfile().getDescription();
        }
        else
        {
            _itemtitle.text = string.Empty;
            _itemdesc.text = string.Empty;
        }
	}
	#endregion
	
	#region private
	
	private void Awake()
	{
		// A second instance only logs the error and then replaces the stored reference.
		if (_this != null)
			Debug.LogError(this + " should be a singleton!");
		
		_this = this;
		ui = GetComponent<VRUIItem>();
		ui.requestCallBack(() => this.close(), 90f);
		
		_root = transform.FindChild("game-menu-root");
		_gamedata = transform.Find("game-menu-root/data").GetComponent<TextMesh>();
		_search = transform.Find("game-menu-root/search").GetComponent<IMScripted>();
		_itemtitle = transform.Find("game-menu-root/description-title").GetComponent<TextMesh>();
		_itemdesc = transform.Find("game-menu-root/description-text").GetComponent<TextMesh>();
		_datetime = transform.Find("game-menu-root/datetime").GetComponent<TextMesh>();
		
		transform.Find("game-menu-root/data").GetComponent<Renderer>().sortingLayerName = ("HUD");
		transform.Find("game-menu-root/labels").GetComponent<Renderer>().sortingLayerName = ("HUD");
		transform.Find("game-menu-root/description-title").GetComponent<Renderer>().sortingLayerName = ("HUD");
		transform.Find("game-menu-root/description-text").GetComponent<Renderer>().sortingLayerName = ("HUD");
		transform.Find("game-menu-root/datetime").GetComponent<Renderer>().sortingLayerName = ("HUD");
		// The menu claims the GAME_LOW layer only while open and reports NONE otherwise.
		Controller.addLayerControl(() => _open ? VRUI_LAYER.GAME_LOW : VRUI_LAYER.NONE);
		
		for (int i = 0; i < itemSlots.Length; i++)
		{
			itemSlots[i] = transform.Find("game-menu-root/item"+i).GetComponent<SpriteRenderer>();
			recycles[i] = itemSlots[i].transform.FindChild("recycle");
			recycles[i].GetComponent<Renderer>().material.color = mainColor;
			itemSlots[i].gameObject.SetActive(false);
		}
		
		itemovernone();
	}
	
	private void Start()
	{
		transform.Find("game-menu-root/labels").GetComponent<TextMesh>().text = string.Format("{0}\n{1}\n{2}", GameState.retr("$menu-turn")
		                                                                                      , GameState.retr("$menu-action")
		                                                                                      , GameState.retr("$menu-life")
		);
		// Parking here hides the root and writes false to "__menu" before any open can happen.
		this.park();
		this.register();
	}
	
	private void park()
	{
		_root.gameObject.SetActive(false);
		_open = false;
		GameState.store("__menu", _open);
	}
	
	private void refresh()
	{
		_gamedata.text = string.Format("{0}\n{1}<size=22>/{2}</size>\n{3}<size=22>/{4}</size>", TITSGame.getTurn(), TITSGame.getRemainingActions(), TITSGame.getPlayerProfile().getActionsPerTurn(), TITSGame.getRemainingLifePoints(), TITSGame.getPlayerProfile().getLifePoints());
		
		List<TITSItem> items = TITSGame.allItems();
		
		// The parent's scale is held at one while each item sets up its slot and is restored
		// afterwards, so the slot setup runs against an unscaled parent.
		Vector3 parentScale = _root.transform.parent.localScale;
		_root.transform.parent.localScale = Vector3.one;
		for (int i = 0; i < itemSlots.Length; i++)
		{
			itemSlots[i].gameObject.SetActive(i < items.Count);
			if (i >= items.Count)
				continue;

			bool equipped = TITSGame.isEquipped(items[i]);

			// Equipped takes precedence over disabled, and an item that can be neither equipped
			// nor used is tinted with disabledColor; the drop icon is hidden only for equipped
			// items.
			Color clr = mainColor;
			if (equipped)
			    clr = equippedColor;
			else if(!TITSGame.canEquip(items[i]) && !TITSGame.canUse(items[i]))
                clr = disabledColor;

			itemSlots[i].sprite = (equipped) ? items[i].getActiveSprite() : items[i].getSprite();
			itemSlots[i].material.color = clr;
			recycles[i].gameObject.SetActive(!equipped);

			items[i].setup(itemSlots[i].gameObject.GetComponent<IMScripted>());
		}

		_root.transform.parent.localScale = parentScale;
		
		// Searching is offered only when the inventory has room and the player's block holds no
		// monster.
		_search.gameObject.SetActive(
			!TITSGame.isInventoryFull() && 
			!TITSPlayer.getBlock().hasMonsters()
		);
		
		itemovernone();
	}
	
	#endregion
}
