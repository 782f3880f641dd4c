/*
 * Asset grouping random tones with a pool of materials and a pool of decal textures.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Material Set", fileName = "MaterialSet_000")]
public class TITSMaterialSet : ScriptableObject
{
    public TITSRandomTone materialtone;

    public TITSRandomTone decaltone;
    public TITSRandomTone decaluvtone;

    public Material[] materials;
    public Texture[] decals;
}
