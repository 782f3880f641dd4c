/*
 * Asset that stores one Vector3 position, editable in the Unity inspector.
 */
using UnityEngine;

[CreateAssetMenu(menuName="Serialized Vector3", fileName="Vector3_000")]
public class SOV3 : ScriptableObject
{
    public Vector3 position = new Vector3();
}
