// The dungeon level (build index 4) and the prefabs the game instantiates by name.
using UnityEngine;

public static partial class Scenes
{
    static void Dungeon()
    {
        PlayerRig();
        Common(true);
    }

    static void RegisterPrefabs()
    {
    }
}
