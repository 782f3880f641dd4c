/*
 * Swaps one material slot of a renderer, at position index, between entries of a material list and
 * a snapshot of the renderer's materials taken at preparation. It also has static helpers to copy
 * or resize a renderer's material array.
 */
using UnityEngine;
using System;

public class MaterialSwitcher : MonoBehaviour {

	public Renderer targetRenderer;
	public Material[] materials;

	public int index;

	public bool prepareOnStart = true;

	Material[] _base;

	void Start(){
		if(prepareOnStart)
			prepare();
	}

	/// <summary>
	/// Must run before restorematerial, since _base is only filled here.
	/// </summary>
	protected void prepare(){
		if(targetRenderer == null)
			targetRenderer = GetComponent<Renderer>();
		_base = getMaterialCopy( targetRenderer );
	}

	public static Material[] getMaterialCopy( Renderer r ){
		Material[] m = new Material[ r.materials.Length ];
		r.materials.CopyTo( m, 0 );
		return m;
	}

	public void restorematerial(){
		UTILS.switchMaterial( targetRenderer, index, _base[index] );
	}

	public void setmaterial(string sindex){
		set( sindex.atoi() );
	}

	public void set( int sindex ){
		// Only the upper bound is checked. An out-of-range index is logged and ignored.
		if(sindex >= materials.Length){
			Debug.LogErrorFormat(this, "{0} is out of bound", sindex);
			return;
		}
		UTILS.switchMaterial( targetRenderer, index, materials[sindex] );
	}

	/// <summary>
	/// size must be at least the current count, or CopyTo throws. Any extra slots stay null.
	/// </summary>
	public static void resize(Renderer r, int size){
		Material[] m = new Material[ size ];
		r.materials.CopyTo( m, 0 );
		r.materials = m;
	}
	public static void resizeShared(Renderer r, int size){
		Material[] m = new Material[ size ];
		r.sharedMaterials.CopyTo( m, 0 );
		r.sharedMaterials = m;
	}

}
