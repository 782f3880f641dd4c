/*
 * Swaps materials on one renderer from a list of material sets. prepare runs from Start unless
 * prepareOnStart is off. It picks the renderer if none is assigned and keeps a copy of its
 * materials, which restorematerial puts back slot by slot, so prepare must run before
 * restorematerial.
 */
using System;

using UnityEngine;
using UnityEngine.Assertions;

[Obsolete]
public class MaterialSetSwitcher : MonoBehaviour {

  public Renderer targetRenderer;
  public MaterialSet[] materials;
  private Material[] _base;
  public bool prepareOnStart = true;

  void Start () {
    if (this.prepareOnStart) this.prepare ();
  }

  protected void prepare () {
    if (this.targetRenderer == null)
      this.targetRenderer = GetComponent<Renderer> ();
    this._base = MaterialSwitcher.getMaterialCopy (this.targetRenderer);
  }

  public void restorematerial () {
    for (int i = 0; i < this._base.Length; i++) {
      UTILS.switchMaterial (this.targetRenderer, i, this._base [i]);
    }
  }

  /// <summary>
  /// Puts materials[set].materials[sindex] into renderer slot. Out-of-range indices are logged, and
  /// nothing is put.
  /// </summary>
  public Material set (int slot, int set, int sindex) {
    // Only upper bounds are checked; a negative index reaches the arrays and throws.
    if (set >= this.materials.Length) {
      Debug.LogErrorFormat (this, "{0} is out of bound", set);
      return null;
    }
    if (sindex >= materials[set].materials.Length) {
      Debug.LogErrorFormat (this, "{0} is out of bound", sindex);
      return null;
    }
    if (this.materials[set].materials[sindex] == null) {
      return null;
    }
    UTILS.switchMaterial( //not sure if change on shared material has effect on original scriptableobj.
      this.targetRenderer, 
      slot, 
      this.materials[set].materials[sindex]
    );
    return this.getMaterial (slot);
  }

  /// <summary>
  /// Reads the renderer's materials array, so the returned material is whatever is now in that
  /// slot.
  /// </summary>
  protected Material getMaterial (int index) {
    if (index >= this.targetRenderer.materials.Length) {
      Debug.LogErrorFormat (this, "{0} is out of bound", index, this);
      return null;
    }
    return this.targetRenderer.materials[index];
  }

}
