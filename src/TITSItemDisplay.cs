using UnityEngine;

/// <summary>
/// HUD notice of the dungeon game: an icon and a text (a turn, damage, a find...) shown for
/// SHOW_TIME seconds; a new notice replaces the one shown. Needs the children
/// item-display-root/icon (SpriteRenderer) and item-display-root/text (TextMesh).
/// </summary>
public class TITSItemDisplay : MonoBehaviour {

	private static readonly float SHOW_TIME = 3f;

	private static TITSItemDisplay _this;

	private Transform _root;
	private SpriteRenderer _icon;
	private TextMesh _text;
	private float _until;

	/// <summary>
	/// icon names a sprite (death, nothing-icon, game-start, game-turn, game-success).
	/// </summary>
	public static void displaymessage(string icon, string text) {
		show(APIGateway.UnityLoadSprite(icon), text);
	}

	/// <summary>
	/// A found item (its sprite and name), or the nothing icon when null.
	/// </summary>
	public static void display(TITSItem item) {
		if(item==null) {
			displaymessage("nothing-icon", GameState.retr("$nothing"));
		} else {
			show(item.getSprite(), GameState.retr("$"+item.name.ToLower()));
		}
	}

	private static void show(Sprite s, string text) {
		_this._icon.sprite = s;
		_this._text.text = text;
		_this._root.gameObject.SetActive(true);
		_this._until = Time.time+SHOW_TIME;
	}

	private void Awake() {
		_this = this;
		_root = transform.FindChild("item-display-root");
		_icon = _root.FindChild("icon").GetComponent<SpriteRenderer>();
		_text = _root.FindChild("text").GetComponent<TextMesh>();
		_root.gameObject.SetActive(false);
	}

	private void Update() {
		if(_root.gameObject.activeSelf && Time.time>=_until) {
			_root.gameObject.SetActive(false);
		}
	}
}
