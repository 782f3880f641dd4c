using UnityEngine;

/// <summary>
/// Text and colour of the TextMesh on this object (or a child).
/// </summary>
public class TextMeshManager : MonoBehaviour {

	/// <summary>
	/// Sorting layer a text is drawn in; NONE keeps the renderer's own.
	/// </summary>
	public enum OVERLAY { NONE }

	private TextMesh _tm;

	private TextMesh tm() {
		if(!_tm) {
			_tm = GetComponentInChildren<TextMesh>();
		}
		return _tm;
	}

	public void display(string s) {
		tm().text = s;
	}

	/// <summary>
	/// True when s is the text shown.
	/// </summary>
	public bool Equals(string s) {
		return string.Equals(tm().text, s);
	}

	public Color getCurrentColor() {
		return tm().color;
	}

	public void setColor(Color c) {
		tm().color = c;
	}

	public void setAlpha(float a) {
		tm().color = tm().color.cloneWithAlpha(a);
	}

	/// <summary>
	/// NONE, the only overlay any text is given, keeps the renderer's own sorting layer.
	/// </summary>
	public static void adjustLayer(TextMesh t, OVERLAY o) {
	}
}
