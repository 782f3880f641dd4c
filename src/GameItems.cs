/*
 * Keeps a static registry of named items and a list of the ones found, with each found flag
 * mirrored into GameState under the item's variable name. Items are added once with define, then
 * storeItem and removeItem look them up by name and update GameState and the list. Selection is
 * one static item, and selecting unselects the other found items. Each item holds primary and
 * secondary LogicItem actions, which kind() summarises as an accept mode for InteractiveObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameItems{
    public class Item{
		private string name;
		protected string varname;
		protected Sprite sprite;
		protected bool selected;
		
		protected bool enableinteraction;
		protected string primaryhint;
		protected LogicItem[] primary;
		protected string secondaryhint;
		protected LogicItem[] secondary;
		
		public Item(
			string name,
			string varname){
			this.name=name;
			// The stored variable gets a ":found" suffix, e.g. "key" becomes "key:found", which
			// storeItem and removeItem use in GameState.
			this.varname=varname+":found";

			// Sprite is loaded from "Items/" plus the item name.
			sprite=APIGateway.UnityLoadSprite("Items/"+name);


		}
		public void enableInteraction(bool b){
			enableinteraction=b;
		}
		public void setPrimary(LogicItem[] lia,string hint){
			primaryhint=hint;
			primary=lia;
		}
		public void setSecondary(LogicItem[] lia,string hint){
			secondaryhint=hint;
			secondary=lia;
		}
		
		public string getDisplayName(){
			return GameState.convert(name,GameState.SCOPE.PARAMETER);
		}
        public string getVarName(){
			return varname;
        }
		public string getName(){
			return name;
		}
		public Sprite getSprite(){
			return sprite;
		}
		public void select(){
			selected=true;
			GameItems.select(this);
		}
		public void unselect(){
			selected=false;
			GameItems.unselect();
		}
		/// <summary>
		/// Compares names with the static selection, so it reflects whichever item GameItems
		/// currently holds as selected.
		/// </summary>
		public bool isSelected(){
            if (GameItems.selected == null)
            {
                return false;
            }else{
                return name.Equals(GameItems.selected.name);
            }
		}

		public string getPrimaryHint(){
			return primaryhint;
		}
		public string getSecondaryHint(){
			return secondaryhint;
		}
		public void pprocess(InteractiveObject source){
			if(primary!=null){
				LogicItem.process(primary,source);
			}
		}
		public void sprocess(InteractiveObject source){
			if(secondary!=null){
				LogicItem.process(secondary,source);
			}
		}

		/// <summary>
		/// No interaction or no primary action gives NONE; primary plus secondary gives DIRECT_OFF;
		/// primary only gives P_LEFT_ONLY.
		/// </summary>
		public InteractiveObject.EVENT_ACCEPT kind(){
			if(!enableinteraction || primary==null){
				return InteractiveObject.EVENT_ACCEPT.NONE;
			}
			if(secondary!=null){
				return InteractiveObject.EVENT_ACCEPT.DIRECT_OFF;
			}else{
				return InteractiveObject.EVENT_ACCEPT.P_LEFT_ONLY;
			}
		}
		public string toString(){
			return name+"/"+selected;
		}
	}
	/// <summary>
	/// Used as the initial capacity of FOUND_ITEMS; Add can grow the list past it.
	/// </summary>
	public static readonly byte MAX_ITEMS=8;
	/*
	 * select current item;
	 */
	protected static Item selected;
	protected static Item active;

	private static Dictionary<string,Item> ALL_ITEMS=new Dictionary<string, Item>();
	private static List<Item> FOUND_ITEMS=new List<Item>(MAX_ITEMS);
	
	protected static void select(Item item){
		for (int i = 0; i< FOUND_ITEMS.Count; i++) {
			if(FOUND_ITEMS[i].getName().Equals(item.getName())){
				continue;
			}
			FOUND_ITEMS[i].unselect();
		}
		// Set after the loop because each unselect in it clears the static selection.
		selected=item;
	}
	
	protected static void unselect(){
		selected=null;
	}

	public static void activate(Item i){
		active=i;
	}
	public static Item getActiveItem(){
		return active;
	}
	/// <summary>
	/// A duplicate name keeps the first definition and only logs.
	/// </summary>
	public static void define(Item i){
		if(ALL_ITEMS.ContainsKey(i.getName())){
			Debug.LogWarning("Item seems to be delcared several times:"+i.getName());
			return;
		}
        ALL_ITEMS.Add(i.getName(), i);
	}

	public static bool exists(string name){
		foreach (string k in ALL_ITEMS.Keys) {
			Debug.Log(k);
		}
		return ALL_ITEMS.ContainsKey(name);
	}
	/// <summary>
	/// A null or unknown name logs an error and returns null, which storeItem and removeItem pass
	/// on.
	/// </summary>
	public static Item getItem(string name){
		Item i=null;
		if(name!=null){
			ALL_ITEMS.TryGetValue(name,out i);
		}
		if(i==null){
			Debug.LogError("Requested item not found: "+name);
			return null;
		}
		return i;
    }
    
    
    public static Item storeItem(string name){
		Item i=getItem(name);
		if(i==null){
			return null;
		}
		GameState.store (i.getVarName(),1);
		// An item already found is listed once, so one removeItem takes it out of the list.
		if(!FOUND_ITEMS.Contains(i))
			FOUND_ITEMS.Add(i);
		return i;
    }
    
    /// <summary>
    /// Clears the GameState flag, drops the selection if it was this item, removes it from the
    /// list, then calls AugmentedPlayerManager.resetallitems.
    /// </summary>
    public static Item removeItem(string name){
		Item i=getItem(name);
		if(i==null){
			return null;
		}
		GameState.reset(i.getVarName());
		if(i.isSelected()){
			i.unselect();
		}
		FOUND_ITEMS.Remove(i);
		AugmentedPlayerManager.resetallitems();
		return i;
    }
	
	public static List<Item> getFoundItems(){
		return FOUND_ITEMS;
	}

	public static void initialize(){
		FOUND_ITEMS.Clear();
		ALL_ITEMS.Clear();
	}
}
