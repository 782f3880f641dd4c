/*
 * On each fixed update, draws one dot per tenth of SceneloadControler's load progress; for
 * example, 0.45 gives 4.
 */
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
		tm.text = new string ('.', (int)(p.progress * 10));
	}

}
