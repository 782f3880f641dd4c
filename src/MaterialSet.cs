/*
 * Holds candidate materials and decals, plus a tune and group for each of the material, decal and
 * decal UV random choices.
 */
using UnityEngine;
using System;

[Obsolete]
public class MaterialSet : MonoBehaviour {
  
  public Material[] materials;
  public Texture[] decals;

  public RandomManager.TUNE tune = RandomManager.TUNE.RANDOM;
  public string group = string.Empty;
  
  public RandomManager.TUNE decal = RandomManager.TUNE.RANDOM;
  public string decalgroup = string.Empty;

  public RandomManager.TUNE decaluv = RandomManager.TUNE.RANDOM;
  public string decaluvgroup = string.Empty;

}
