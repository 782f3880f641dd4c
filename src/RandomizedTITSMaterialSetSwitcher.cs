/*
 * Randomizes the materials of one renderer from TITSMaterialSet assets. prepare runs from Start
 * and from each randomize. It picks the renderer if none is set and copies its materials, so
 * restore can put a slot back. randomize walks the sets in order and fills slot i for each
 * non-null set i, first through set and then through apply. apply makes its own material pick from
 * the set's tone and randomizes texture flips, hue, saturation and the decal.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class RandomizedTITSMaterialSetSwitcher : MonoBehaviour, IRandomized {

  public Renderer targetRenderer;
  public TITSMaterialSet[] materials;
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


  public bool isenabled() {
    return enabled;
  }

  public void randomize () {
    this.prepare ();
    for (int i = 0; i < this.materials.Length; i++) {
      if (this.materials [i] != null) {
        this.randomize (i, this.materials [i]);
      }
    }
  }
  
  public void randomize (int i, TITSMaterialSet ms) {
    // apply writes its own pick into the same slot, so the slot ends with apply's choice unless
    // that pick is null.
    this.set (i, i, RandomManager.fetch (ms.materialtone, ms.materials.Length));
    apply(targetRenderer, i, ms);
  }

  static public void apply(Renderer r, TITSMaterialSet[] ms) {
    // A renderer with fewer slots than sets is grown first.
    if (ms.Length > r.materials.Length) MaterialSwitcher.resize(r, ms.Length);
    for (int i = 0; i < ms.Length; i ++){
      apply (r, i, ms[i]);
    }
  }

  static public void apply (Renderer r, int index, TITSMaterialSet ms) {
    // A null set is logged against the renderer's object, and the slot is left as it was.
    if (ms == null) {
      Debug.LogWarning(string.Format("No material set defined for {0}", r.gameObject), r);
      return;
    }
    var m = ms.materials [ RandomManager.fetch (ms.materialtone, ms.materials.Length)];
    if (m != null) {
      UTILS.switchMaterial (r, index, m);
      TITSLevelArchitect.applyAmbiance (m);
      // The same vector is reused later for the decal offset and scale, but each use overwrites
      // both components.
      var scale = m.GetTextureScale ("_MainTex");
      if (m.HasProperty("_ReverseUV")) {
        if (m.GetFloat("_ReverseUV") > 0) {
          if (RandomManager.fetch (ms.materialtone.subgroup ("_symetry_x"), 2) > 0) scale.x = scale.x * -1;
          if (RandomManager.fetch (ms.materialtone.subgroup ("_symetry_y"), 2) > 0) scale.y = scale.y * -1;
          m.SetTextureScale ("_MainTex", scale);
        }
      } else {
        Debug.LogWarning ("Material is not using a TITS shader : " + m, m);
      }
      if (m.HasProperty("_Hue")) {
        if (m.GetFloat("_RandomHue") > 0) {
          // Hue and saturation are drawn only when the material's _RandomHue or _RandomSat flag is
          // above zero.
          m.SetFloat ("_Hue", RandomManager.fetch (ms.materialtone.subgroup ("hue")));
        }
        if (m.GetFloat("_RandomSat") > 0) {
          m.SetFloat ("_Sat", RandomManager.fetch (ms.materialtone.subgroup ("sat")));
        }
      }
      if (ms.decals != null && ms.decals.Length > 0 && m.HasProperty("_DecalTex")) {
        // The decal index and offset come from decaltone; the scale, flips and alpha come from
        // decaluvtone.
        m.SetTexture ("_DecalTex", ms.decals [RandomManager.fetch (ms.decaltone, ms.decals.Length)]);
        scale.x = RandomManager.fetch (ms.decaltone.subgroup ("offset_x"));
        scale.y = RandomManager.fetch (ms.decaltone.subgroup ("offset_y"));
        m.SetTextureOffset ("_DecalTex", scale);
        scale.x = RandomManager.fetch (ms.decaluvtone.subgroup ("scale")) * 0.3f + 0.06f;
        scale.y = scale.x;
        if (RandomManager.fetch (ms.decaluvtone.subgroup ("symetry_x"), 2) > 0) scale.x = scale.x * -1;
        if (RandomManager.fetch (ms.decaluvtone.subgroup ("symetry_y"), 2) > 0) scale.y = scale.y * -1;
        m.SetTextureScale ("_DecalTex", scale);
        if (m.HasProperty ("_DecalAlpha")) {
          m.SetFloat ("_DecalAlpha", RandomManager.fetch(ms.decaluvtone.subgroup("alpha")) * 0.7f + 0.1f);
        }
      }
    } else {
      Debug.LogWarning ("null material");
    }
  }

  public void reset () {
      
  }

  /// <summary>
  /// An index out of range is logged, and nothing is put.
  /// </summary>
  public Material set (int slot, int set, int sindex) {
    if (set >= this.materials.Length) {
      Debug.LogErrorFormat (this, "{0} is out of bound", sindex);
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
  /// _base is filled by prepare, so restore needs prepare to have run, and the slot must lie within
  /// the copied array.
  /// </summary>
  public void restore (int slot) {
    UTILS.switchMaterial(
      this.targetRenderer, 
      slot, 
      this._base[slot]
    ); 
  }

  /// <summary>
  /// Reads the material back from the renderer after the swap rather than returning the set's
  /// asset.
  /// </summary>
  protected Material getMaterial (int index) {
    if (index >= this.targetRenderer.materials.Length) {
      Debug.LogErrorFormat (this, "{0} is out of bound", index, this);
      return null;
    }
    return this.targetRenderer.materials[index];
  }

}
