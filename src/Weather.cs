using UnityEngine;

/// <summary>
/// Weather effects (mist, rain...): refresh tints their renderers with the level's ambiance and
/// passes them its fog.
/// </summary>
public class Weather : MonoBehaviour {

	public static void refresh(Color ambiance, float fog) {
		foreach(Weather w in FindObjectsOfType<Weather>()) {
			foreach(Renderer r in w.GetComponentsInChildren<Renderer>()) {
				r.material.color = ambiance;
				r.material.SetFloat("_Fog", fog);
			}
		}
	}
}
