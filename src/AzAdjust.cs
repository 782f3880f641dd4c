/*
 * Tagged adjust-azimuth on Awake; each stare calls Controller.RotateView(0, offset).
 */
using UnityEngine;

public class AzAdjust : InteractionManager
{
	public float offset;

	void Awake ()
    {
        setlabel("adjust-azimuth");
    }

	public override void onStared()
	{
        Controller.RotateView(0, offset);
	}
}
