/*
 * Stores a renderer's baked and realtime lightmap index and scale-offset in serialized fields and
 * writes them back later. init captures the values, and Unity calls it through Reset when the
 * component is added or reset. apply restores them, and Awake runs it only when applyonawake is
 * set.
 */
using UnityEngine;

public class KeepLightmapOverClone : MonoBehaviour {
    public bool applyonawake;
    public int index, rindex;
    public Vector4 offset, roffset;
    public void init() {
        index = GetComponent<Renderer>().lightmapIndex;
        offset = GetComponent<Renderer>().lightmapScaleOffset;

        rindex = GetComponent<Renderer>().realtimeLightmapIndex;
        roffset = GetComponent<Renderer>().realtimeLightmapScaleOffset;
    }
    public void apply() {
        GetComponent<Renderer>().lightmapIndex = index;
        GetComponent<Renderer>().lightmapScaleOffset = offset;

        GetComponent<Renderer>().realtimeLightmapIndex = rindex;
        GetComponent<Renderer>().realtimeLightmapScaleOffset = roffset;
    }

    void Awake() {
        if (applyonawake)
            apply();
    }


    void Reset() {
        init();
    }

}
