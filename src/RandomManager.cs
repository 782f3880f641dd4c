/*
 * Produces repeatable pseudo-random numbers by hashing a counter that starts at the seed and
 * advances by one per draw, so reseeding replays the same sequence. randomize() runs a pass over
 * each IRandomized object found in the scene: it fills nine tone slots from the sequence, resets
 * every enabled object, lets each randomize, then drops the slots. During that pass, tone-based
 * fetches read the slots or a per-group cache, while outside it integer fetches fall back to
 * direct counter draws. UNSEEDED tones and enginerandom bypass the seed and use Unity's engine
 * random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomManager
{
    /// <summary>
    /// Values 0 to 8 index the nine tone slots filled by randomize(), while GROUP and UNSEEDED take
    /// their own branches in fetch(TITSRandomTone).
    /// </summary>
    public enum TUNE {BASE=0, SECOND=1, MINOR=2, MAJOR=3, FOURTH=4, FIFTH=5, SIXTH=6, SEVENTH=7, RANDOM=8, GROUP=99, UNSEEDED=999}
    private static readonly bool TRACE = false;
    /// <summary>
    /// Per-key values for GROUP tones, filled lazily by fromstore and emptied at the start of each
    /// randomize().
    /// </summary>
    private static Dictionary<string, float> randomstore = new Dictionary<string, float>();
    private static List<IRandomized> addons = new List<IRandomized>();
    private static int _seed = -1;
    /// <summary>
    /// Draw counter: seed() sets it to the seed, and every hashed draw uses it and then adds one.
    /// </summary>
    private static int i = 1;
    private static TITSRandomTone random = TITSRandomTone.getInstance(TUNE.RANDOM);
    /// <summary>
    /// Upper bound on automatic seeds chosen by seed().
    /// </summary>
    private static long MAX_SEED = 9L;
    /// <summary>
    /// Tone slots, non-null only while randomize() runs.
    /// </summary>
    private static float[] fs = null;
    
    private static void refresh() {
        addons.Clear();
        foreach(Type t in typeof(IRandomized).Assembly.GetTypes()) {
            if(!t.IsClass) {
                continue;
            }
            if(typeof(IRandomized).IsAssignableFrom(t)) {
                // With TRACE off this test is false, so every class implementing IRandomized goes
                // to the object search; with TRACE on, non-MonoBehaviour types are only logged.
                if(TRACE && !typeof(MonoBehaviour).IsAssignableFrom(t)) {
                    Debug.LogWarning(t);
                } else {
                    foreach(IRandomized o in UnityEngine.Object.FindObjectsOfType(t)) {
                        addons.Add(o);
                        if(TRACE) {
                            Debug.Log("IRandom: " + o);
                        }
                    }
                }
            }
        }
        // Sorting by ToString fixes the order independently of what FindObjectsOfType returns, so
        // the order of reset and randomize calls, and thus which counter values any draws of
        // theirs receive, stays the same for a given seed.
        addons.Sort((a, b) => { 
            return a.ToString().CompareTo(b.ToString());
        });
    }
    
    public static void reseed() {
        // Restarts the counter at the stored seed so the following draws repeat the sequence from
        // its start.
        RandomManager.seed(_seed);
    }
    
    public static int getseed() {
        return _seed;
    }
    
    public static void seed(int s) {
        i = s;
        RandomManager._seed = i;
        GameState.store("__seed", _seed);
    }
    
    public static void setMaxSeed(long max) {
        MAX_SEED = max;
        debug("MAX_SEED= "+max);
    }

    public static long getMaxSeed() {
        return MAX_SEED;
    }
    
    public static void seed() {
        // Engine random picks a float in [0, MAX_SEED] that is rounded to a whole seed; with the
        // default 9 this is one of 0 to 9.
        RandomManager.seed((int)Math.Round(UnityEngine.Random.Range(0f, MAX_SEED)));
    }

    public static float fetch() {
        return rand(i++);
    }

    public static float fetch(float min, float max) {
        return min+rand(i++)*(max-min);
    }
    
    public static int fetch(int min, int max) {
        // RoundToInt makes both ends reachable but about half as likely: for min 0 and max 2 the
        // draw covers [0, 2), rounding to 0 below 0.5 and to 2 from 1.5.
        return Mathf.RoundToInt(min+rand(i++)*(max-min));
    }
    public static bool fetchbool() {
        return RandomManager.fetchbool(0.5f);
    }

    public static bool fetchbool(float p) {
        return RandomManager.fetch()<=p;
    }

    private static void debug(string s) {
        Debug.Log(string.Format("[Random] [{0}] [{1}] {2}", _seed, i, s));
    }

    [Obsolete]
    public static float fetch(TUNE tune, string group=null) {
        return RandomManager.fetch(TITSRandomTone.getInstance(tune, group));
    }

    public static float fetch(TITSRandomTone tone) {
        // UNSEEDED neither depends on nor advances the seeded counter.
        if(tone.tune==TUNE.UNSEEDED) {
            return RandomManager.enginerandom();
        }
        // RANDOM returns the previous shared value held in its slot and then replaces it with a
        // fresh draw, so consecutive RANDOM calls chain one value behind.
        float f = fs[(int)TUNE.RANDOM];
        // Every tone but UNSEEDED reads fs first, so these branches need randomize() to be
        // running; GROUP gives one value per group name, and BASE to SEVENTH give the same slot
        // value on every call within one pass.
        if(tone.tune==TUNE.GROUP) {
            return RandomManager.fromstore(tone.group);
        } else if(tone.tune!=TUNE.RANDOM) {
            f = fs[(int)tone.tune];
        } else {
            fs[(int)TUNE.RANDOM] = RandomManager.fetch();
        }
        return f;
    }

    public static int fetch(int maxval) {
        // Outside randomize() a plain counter draw is used; inside it the draw goes through the
        // shared RANDOM tone and its chained slot.
        if(RandomManager.fs==null) {
            return RandomManager._fetch(maxval);
        }
        return RandomManager.fetch(RandomManager.random, maxval);
    }
    
    public static byte fetch(byte maxval) {
        return (byte)RandomManager.fetch((int)maxval);
    }
    
    public static int fetch(TITSRandomTone tone, int maxval) {
        // Seeded tone values lie in [0, 1), so flooring gives 0 to maxval - 1.
        return Mathf.FloorToInt(RandomManager.fetch(tone)*maxval);
    }

    public static int enginerandom(int maxval) {
        return Mathf.FloorToInt(UnityEngine.Random.Range(0f, maxval));
    }
    public static float enginerandom() {
        return UnityEngine.Random.value;
    }
    
    private static int _fetch(int max) {
        return (int)Math.Floor(rand(i++) * max);
    }
    
    private static float rand(float co) {
        // Hashes the counter through a scaled sine and keeps the fractional part, giving a value
        // in [0, 1) that is fixed for each counter value.
        return frac(Mathf.Sin(co*45.5432f)*43758.547f);
    }
    
    private static float frac(float f) {
        return Mathf.Abs(f-Mathf.Floor(f));
    }
    
    public static float fromstore(string key) {
        float f;
        // The first request for a key draws and caches a value; later requests return it without
        // advancing the counter.
        if(RandomManager.randomstore.ContainsKey(key)) {
            f = randomstore[key];
        } else {
            f = RandomManager.fetch();
            RandomManager.randomstore.Add(key, f);
        }
        return f;
    }

    public static void randomize() {
        refresh();
        randomstore.Clear();
        // Nine slots, one per tone from BASE to RANDOM, each taking the next draw of the sequence.
        fs = new float[9];
        // The loop index shadows the static counter only here; fetch() still advances the static
        // one.
        for(int i = 0; i<fs.Length ; i++) {
            fs[i] = RandomManager.fetch();
        }

        // Two separate loops, so every enabled object is reset before the first one randomizes.
        foreach(IRandomized r in addons) {
            if(r.isenabled()) {
                r.reset();
            }
        }
        foreach(IRandomized r in addons) {
            if(r.isenabled()) {
                r.randomize();
            }
        }
        // Clearing the slots ends the pass: seeded tone fetches need a new pass, and fetch(int)
        // reverts to direct draws.
        fs = null;
    }

    public static T fetch<T>(List<T> list) {
        T ret = RandomManager.pick<T>(list);
        // Remove drops the first element equal to the pick; on an empty list the default value
        // comes back and nothing is removed.
        list.Remove(ret);
        return ret;
    }

    public static T fetch<T>(T[] list, int size) {
        if(size==0) {
            return default(T);
        }
        int i = RandomManager.fetch(size);
        T ret = list[i];
        // Shifts the tail left over index i; the last slot keeps its old value, so the caller must
        // shrink size. For [a, b, c] with size 3 and i = 1, b is returned and the array becomes
        // [a, c, c].
        for(int j = i; j<size-1; j++) {
            list[j] = list[j+1];
        }
        return ret;
    }

    public static T pick<T>(List<T> list) {
        if(list.Count==0) {
            return default(T);
        }
        // The index comes from fetch(int), so inside randomize() it is drawn through the RANDOM
        // tone.
        return list[RandomManager.fetch(list.Count)];
    }

    public static T pick<T>(List<T> list, TITSRandomTone tone) {
        if(list.Count==0) {
            return default(T);
        }
        return list[RandomManager.fetch(tone, list.Count)];
    }
}
