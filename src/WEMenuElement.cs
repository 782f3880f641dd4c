/*
 * Base for menu entries, with an empty refresh hook that screens call every frame.
 */
using UnityEngine;

public class WEMenuElement
{
	public virtual void refresh()
	{

	}
}
