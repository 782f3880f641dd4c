/*
 * Clones source into x_repeat lights spaced x_offset apart along local forward and flashes them in
 * turn. Every duration seconds the next light turns on for ttl seconds, facing lookattarget if one
 * is set. After the last light, a pause of 60/tempo seconds restarts the sweep.
 */
using UnityEngine;

public class TrackLightsControl : MonoBehaviour
{
	public Transform source;
	public Transform lookattarget;

	public int x_repeat = 50;
	public float x_offset = 10.0f;

	public float duration = 0.1f;
	public float ttl = 0.1f;
	public float tempo = 60.0f;

	Renderer[] _array;
	int _i;

	private void Awake()
	{
		_array = new Renderer[x_repeat];
		source.SetParent(transform);
		_array[0] = source.GetComponent<Renderer>();
		_array[0].enabled = false;

		for (int i = 1; i < x_repeat; i++)
		{
			Transform tr = Instantiate( source );

			tr.SetParent(transform);

			// Copy i sits i·x_offset ahead, while index 0 is source itself at its own position.
			tr.localPosition = Vector3.forward * i * x_offset;
			tr.localRotation = source.localRotation;
			_array[i] = tr.GetComponent<Renderer>();
			_array[i].enabled = false;
		}
	}

	void Start()
	{
		__switch();
	}

    void __switch()
    {
		if (_i >= x_repeat)
		{
			_i = 0;

			SceneUtils.instance.runIn(60.0f/tempo, __switch);

			return;
		}

		// A light still lit from an earlier pass is skipped rather than rescheduled.
		if ( _array[_i].enabled == false )
		{
			_array[_i].enabled = true;
			if (lookattarget)
				_array[_i].transform.LookAt(lookattarget);

			__switchoff(_i);
		}

		SceneUtils.instance.runIn(duration, __switch);

		_i++;
    }

    void __switchoff(int j)
    {
		// Captures j, not _i, because _i has moved on by the time the delay ends.
		SceneUtils.instance.runIn (ttl, delegate {
			_array [j].enabled = false;
		});
    }
}
