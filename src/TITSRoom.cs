using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Room asset for a block: player and beast spots, furniture spots, item bag, door lock and beast
/// probabilities, and knob message placements per direction. Positions are local to the block.
/// </summary>
[CreateAssetMenu(menuName = "Room", fileName = "Room_000")]
public class TITSRoom : ScriptableObject
{
    [System.Serializable]
    public class Spot
    {
        public Vector3 position;
        public Vector3 rotation;
    }

    [System.Serializable]
    public class FurnitureSpot : Spot
    {
        public TITSFurnitureSet set;
    }

    [System.Serializable]
    public class IconOverride : Spot
    {
        public DIRECTION direction;
    }

    [System.Serializable]
    public class Probabilities
    {
        [Range(0, 1)]
        public float lockedDoor; // per west and east door
        public float ennemySpan; // each more beast comes with chance 1 - 1/(span+1)
    }

    public Vector3 playerspan;
    public TITSItemBag itembag;
    public Probabilities probabilities;
    public List<Spot> ennemies;
    public List<FurnitureSpot> furnitures;
    public List<IconOverride> icons;


    /**
     * player spot in a block of this room (block origin if no room)
     **/
    public static Vector3 getPlayerSpanPosition(TITSRoom room)
    {
        return room != null ? room.playerspan : Vector3.zero;
    }

    public static Vector3 getPlayerSpanPosition(TITSRoom room, float height)
    {
        return getPlayerSpanPosition(room) + Vector3.up * height;
    }

    public bool iconOverrideExists(DIRECTION d)
    {
        return getIcon(d) != null;
    }

    public Vector3 getPosition(DIRECTION d)
    {
        return getIcon(d).position;
    }

    public Vector3 getRotation(DIRECTION d)
    {
        return getIcon(d).rotation;
    }

    private IconOverride getIcon(DIRECTION d)
    {
        return icons == null ? null : icons.Find((IconOverride i) => i.direction == d);
    }
}
