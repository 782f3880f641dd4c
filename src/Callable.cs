/*
 * Wraps an Action so trigger can fire it later. It also builds teleport actions that, when run,
 * fade-teleport the avatar and clear the menu, unless the avatar is locked.
 */
using System;
using UnityEngine;


[Obsolete]
public class Callable {

	public Action a;
	[Obsolete]
	public Callable (Action action) {
		a = action;
	}
	[Obsolete]
	public static Callable Void = new Callable( delegate { UTILS.nothing(); });

	[Obsolete]
	public virtual void trigger () {
		a();
	}

	private static Action fp;

	public static Action Teleport(Vector3 pos) {
		// The lock is checked each time the action runs, not when it is built.
		return delegate {
			if (!Controller.isAvatarLocked())
			{
				Controller.fadedteleport(pos);
				WEMenuControl.clear();
			}
		};
	}

	public static Action Teleport(Transform pos)
	{
		return delegate
		{
			if (!Controller.isAvatarLocked())
			{
				Controller.fadedteleport(pos);
				WEMenuControl.clear();
			}
		};
	}
}
