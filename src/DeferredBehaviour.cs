/*
 * Base for components that Controller updates every few frames after register; unregister only
 * sets a flag, and Controller drops the entry.
 */
using UnityEngine;

public abstract class DeferredBehaviour:MonoBehaviour{
	private bool dirty=false;
	
	public abstract void DeferredUpdate();
	protected void unregister(){
		dirty=true;
	}
	protected void register(){
		Controller.register(this);
	}
	public bool unregistered(){
		return dirty;
	}
	public virtual void DisabledUpdate(){
		
	}
}
