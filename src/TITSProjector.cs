using UnityEngine;

/// <summary>
/// Placement and settings of a projector: the block light spot, or a furniture shadow.
/// </summary>
[CreateAssetMenu(menuName = "Projector", fileName = "Projector_000")]
public class TITSProjector : ScriptableObject
{
    public Vector3 position;
    public Vector3 rotation;

    public float fov = 30f;
    public float far = 10f;
    public Material material;
    public int ignoremask;
}
