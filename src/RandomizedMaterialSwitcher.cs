/*
 * Each call to randomize runs prepare, then sets one material from the MaterialSwitcher list,
 * picked through the tone.
 */
using System;

using UnityEngine;

[Obsolete]
public class RandomizedMaterialSwitcher : MaterialSwitcher, IRandomized {
  public TITSRandomTone tone;

  public bool isenabled() {
    return enabled;
  }

  public void randomize () {
    this.prepare ();
    this.set (RandomManager.fetch (this.tone, this.materials.Length));
  }

  public void reset () {
      
  }
}
