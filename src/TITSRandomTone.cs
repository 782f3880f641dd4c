using UnityEngine;

/// <summary>
/// Which random value a draw takes while RandomManager.randomize runs: one of the shared tune slots,
/// a named group (same value for every user of the group), a fresh draw, or the engine's random.
/// </summary>
[System.Serializable]
public class TITSRandomTone
{
    public RandomManager.TUNE tune = RandomManager.TUNE.RANDOM;
    public string group;

    public static TITSRandomTone getInstance(RandomManager.TUNE tune, string group = null)
    {
        return new TITSRandomTone() { tune = tune, group = group };
    }

    /// <summary>
    /// Tone of a second property drawn along this one (e.g. "hue"): users of the same tone share its
    /// value. RANDOM and UNSEEDED tones stay as they are.
    /// </summary>
    public TITSRandomTone subgroup(string sub)
    {
        if (tune == RandomManager.TUNE.RANDOM || tune == RandomManager.TUNE.UNSEEDED)
            return this;

        return getInstance(RandomManager.TUNE.GROUP, tune + ":" + group + ":" + sub);
    }
}
