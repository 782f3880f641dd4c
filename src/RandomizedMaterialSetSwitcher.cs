/*
 * Randomizes a renderer's materials from MaterialSet components. randomize refreshes the base
 * copy, then for each non-null set i it picks a material into slot i and runs apply. apply draws
 * again from the set's tone and adds texture flips, hue, saturation and decal settings. The static
 * apply overloads also work on TITSMaterialSet assets directly.
 */
using System;
using UnityEngine;

[Obsolete]
public class RandomizedMaterialSetSwitcher : MaterialSetSwitcher, IRandomized {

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

  [Obsolete]
  public void randomize (int i, MaterialSet ms) {
    // Set i always goes to renderer slot i. The MaterialSet fields are copied into a temporary
    // TITSMaterialSet so apply can read its tones, and that copy is destroyed right after.
    this.set (i, i, RandomManager.fetch (TITSRandomTone.getInstance (ms.tune, ms.group), ms.materials.Length));
    var titsset = TITSMaterialSet.CreateInstance<TITSMaterialSet>();
    titsset.decals = ms.decals;
    titsset.materials = ms.materials;
    titsset.decaltone = TITSRandomTone.getInstance (ms.decal, ms.decalgroup);
    titsset.decaluvtone = TITSRandomTone.getInstance (ms.decaluv, ms.decaluvgroup);
    titsset.materialtone = TITSRandomTone.getInstance(ms.tune, ms.group);
    apply(targetRenderer, i, titsset);
    Destroy(titsset);
  }

  static public void apply(Renderer r, TITSMaterialSet[] ms) {
    // A renderer with fewer slots than sets is grown first; any surplus slots are left alone.
    if (ms.Length > r.materials.Length) MaterialSwitcher.resize(r, ms.Length);
    for (int i = 0; i < ms.Length; i ++){
      apply (r, i, ms[i]);
    }
  }

  static public void apply (Renderer r, int index, TITSMaterialSet ms) {
    var m = ms.materials [ RandomManager.fetch (ms.materialtone, ms.materials.Length)];
    if (m != null) {
      UTILS.switchMaterial (r, index, m);
      TITSLevelArchitect.applyAmbiance (m);
      var scale = m.GetTextureScale ("_MainTex");
      // For a material flagged with _ReverseUV, each axis of the main texture scale is negated
      // when its two-way draw is nonzero.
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
          m.SetFloat ("_Hue", RandomManager.fetch (ms.materialtone.subgroup ("hue")));
        }
        if (m.GetFloat("_RandomSat") > 0) {
          m.SetFloat ("_Sat", RandomManager.fetch (ms.materialtone.subgroup ("sat")));
        }
      }
      if (ms.decals != null && ms.decals.Length > 0 && m.HasProperty("_DecalTex")) {
        m.SetTexture ("_DecalTex", ms.decals [RandomManager.fetch (ms.decaltone, ms.decals.Length)]);
        scale.x = RandomManager.fetch (ms.decaltone.subgroup ("offset_x"));
        scale.y = RandomManager.fetch (ms.decaltone.subgroup ("offset_y"));
        m.SetTextureOffset ("_DecalTex", scale);
        // A draw of 0.5 gives 0.5 * 0.3 + 0.06 = 0.21 on both axes before flips, and likewise
        // alpha 0.5 * 0.7 + 0.1 = 0.45.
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

  public void reset () {}

}
