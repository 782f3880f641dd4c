/*
 * Asset that stores a Vector3 position and a Vector3 rotation.
 */
using UnityEngine;

[CreateAssetMenu(menuName="Serialized Vector6", fileName="Vector6_000")]
public class SOV6 : ScriptableObject
{
    public Vector3 position = new Vector3();
    public Vector3 rotation = new Vector3();
}
