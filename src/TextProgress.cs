using UnityEngine;

public class TextProgress : MonoBehaviour {

	void Awake ()
    {
		tm = GetComponent<TextMesh> ();
	}

    TextMesh tm;

	void FixedUpdate ()
    {
		AsyncOperation p = SceneloadControler.getProgress ();
		if (p == null)
		{
			return;
		}
		int l = (int)(p.progress * 10);
		tm.text = new string ('.', l);
	}

}
