/*
 * Asset describing one furniture piece: mesh, local offsets with scale added to one, material
 * sets, optional shadow and item bag.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Furniture", fileName = "Furniture_000")]
public class TITSFurniture : ScriptableObject
{
    public Mesh mesh;
    public Vector3 position;
    public Vector3 rotation;
    public Vector3 scale;

    public List<TITSMaterialSet> materialsets;

    public TITSProjector shadow;
    public TITSItemBag itembag;
}
