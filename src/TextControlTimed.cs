using UnityEngine;

/// <summary>
/// Typewriter text on the TextMesh of this object (or a child): display types a new text out at
/// CPS characters a second; pass shows the rest at once; disable clears it.
/// </summary>
public class TextControlTimed : MonoBehaviour {

	private static readonly float CPS = 40f;

	private TextMesh _tm;
	private string _text = string.Empty;
	private float _shown;
	private bool _on;

	private TextMesh tm() {
		if(!_tm) {
			_tm = GetComponentInChildren<TextMesh>();
		}
		return _tm;
	}

	/// <summary>
	/// The same text again does not restart the typing.
	/// </summary>
	public void display(string s) {
		if(s==null) {
			s = string.Empty;
		}
		if(_on && s.Equals(_text)) {
			return;
		}
		_text = s;
		_shown = 0f;
		_on = true;
		refresh();
	}

	public void disable() {
		_on = false;
		_text = string.Empty;
		_shown = 0f;
		refresh();
	}

	public void pass() {
		_shown = _text.Length;
		refresh();
	}

	public bool isFullyDisplayed() {
		return _shown>=_text.Length;
	}

	/// <summary>
	/// A text is shown and typed out completely.
	/// </summary>
	public bool isDisplayed() {
		return _on && isFullyDisplayed();
	}

	void Update() {
		if(_on && !isFullyDisplayed()) {
			_shown += Time.deltaTime*CPS;
			refresh();
		}
	}

	private void refresh() {
		tm().text = _text.Substring(0, Mathf.Min((int)_shown, _text.Length));
	}
}
