/*
 * Asset listing furnitures; randomize picks one at random per spot.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Furniture Set", fileName = "FurnitureSet_000")]
public class TITSFurnitureSet : ScriptableObject
{
    public List<TITSFurniture> furnitures;
}
