/*
 * Builds each level and sets its lighting mood. A new level request clears the old level, waits
 * one frame, seeds the random generator, and then builds the map. It either generates the map
 * procedurally or, when signed in online, loads the map stored under the seed. Online, it also
 * records a checksum so the run can be scored, and uploads freshly generated maps. Procedural
 * generation places blocks by randomized depth-first backtracking over a 3D grid, and restarts the
 * whole build when it runs out of iterations or finalize fails. Fog and ambiance are static, so
 * the static applyAmbiance helpers, which the player avatar also uses, share the values that reset
 * picked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FGateway;
using Firebase.Analytics;

public class TITSLevelArchitect : MonoBehaviour, IRandomized
{
    [SerializeField]
    private AnimationCurve _lumBoostCurve;
    /// <summary>
    /// Static copy of the serialized curve, filled in Awake, so the static applyAmbiance helpers
    /// can evaluate the luminance boost.
    /// </summary>
    protected static AnimationCurve lumBoostCurve = null;


    public Transform blocksroot;
    public Transform levelroot;

    protected int seed;

    public Color[] ambiances;

    //! DEBUG
    public static readonly bool TRACE = false;
    //! CONF
    private static byte MAXSIZE = 0;
    private static readonly Color FOGCOLOR = new Color(0.16078432f, 0.17254902f, 0.18431373f);
    /// <summary>
    /// Budget of buildlevel calls for one whole generation attempt, counted across all branches
    /// rather than per branch.
    /// </summary>
    private static int MAX_DEPTH = 262144;
    /// <summary>
    /// Number of full regenerations allowed per level request when an attempt ends malformed or on
    /// the iteration budget.
    /// </summary>
    private static int MAX_RETRY = 32;
    /// <summary>
    /// Range of the random fog amount chosen in reset.
    /// </summary>
    private static float MAX_FOG = 0.75f;
    private static float MIN_FOG = 0.1f;
    /// <summary>
    /// Grid cell (x, y, z) where the first starter block is placed.
    /// </summary>
    private static byte XS = 0;
    private static byte YS = 2;
    private static byte ZS = 0;

    //current state
    private LevelMap result;
    /// <summary>
    /// Set when an attempt stopped on the iteration budget or when finalize failed; buildlevel_proc
    /// clears both before it retries.
    /// </summary>
    private bool maxiter;
    private bool malformed;
    //! INERTIA
    private byte retry = 0;
    /// <summary>
    /// Candidate starter blocks; the do-while in buildlevel_proc keeps drawing from this list until
    /// one start succeeds.
    /// </summary>
    private List<TITSBlock> b_start;
    /// <summary>
    /// Call counter checked against MAX_DEPTH; it is reset once per attempt in buildlevel_proc.
    /// </summary>
    private int iter;
    /// <summary>
    /// Until reset runs, fog stays at -1 and ambiance stays black.
    /// </summary>
    private static float fog = -1;
    private static Color ambiance = Color.black;

    /// <summary>
    /// Copies the curve into the static field and pulls the maximum seed from remote config when
    /// signed in online. If Firebase is not ready, the game is forced offline.
    /// </summary>
    void Awake()
    {
        lumBoostCurve = _lumBoostCurve;

        //! Read max seed
        if (FirebaseManager.isOnlineAndAuthentified())
        {
            RandomManager.setMaxSeed(FirebaseManager.getRemoteLong("_max_seed"));
        }

        if (!FirebaseManager.isReady())
        {
            Debug.Log("[ENGINE] Online mode not ready. Forcing offline");
            FirebaseManager.forceOffline();
        }
    }

    public void setmaxsize(string s)
    {
        // The byte cast keeps only the low 8 bits, so an input of 300 becomes 44.
        MAXSIZE = (byte)UTILS.atoi(s);
    }

    public void newlevel(string s)
    {
        newlevel(UTILS.atoi(s));
    }

    /// <summary>
    /// A seed of 0 asks buildlevel for a fresh random seed.
    /// </summary>
    public void newlevel(int seed = 0)
    {
        //destroy old level
        foreach (Transform t in levelroot)
        {
            // Destroy only takes effect at the end of the frame, so the build is deferred to the
            // next frame to run once the old level is gone.
            Destroy(t.gameObject);
        }

        blocksroot.gameObject.SetActive(true);
        SceneUtils.instance.nextFrame(() =>
        {
            // retry is reset only here, so the MAX_RETRY limit covers every regeneration within
            // this request.
            retry = 0;
            buildlevel(seed);
        });
    }

    protected void report(int seed, String err)
    {
        FirebaseManager.logEvent("admin_level_err", new Parameter(FirebaseAnalytics.ParameterLevel, seed), new Parameter("error", err));
    }

    /// <summary>
    /// The RNG is seeded first so that procedural generation is reproducible from the seed. The
    /// offline path launches an unscored game at once. The online path nests asynchronous database
    /// callbacks; lvlmap is captured by those callbacks and assigned inside them.
    /// </summary>
    protected void buildlevel(int seed)
    {
        LevelMap lvlmap = null;

        //! Generate level
        if (seed == 0)
        {
            // Seed 0 means pick a random seed, then read it back so the online lookups use the
            // real value.
            RandomManager.seed();
            seed = RandomManager.getseed();
        }
        else
        {
            RandomManager.seed(seed);
        }

        if (GameState.exists("_maxsize"))
        {
            // A stored _maxsize setting overrides whatever setmaxsize set.
            MAXSIZE = (byte)GameState.retrn("_maxsize");
        }


        //! Handle online/offline level generation
        if (!FirebaseManager.isOnline() || !FirebaseManager.isAuthentified())
        {
            Debug.Log("[ENGINE] procedural generation (offline game)");
            // Offline games are never scored: launchgame defaults canscore to false.
            lvlmap = buildlevel_proc();
            launchgame(lvlmap);
            return;
        }

        // Online, the map stored under levels/<seed> takes precedence over local generation.
        FirebaseTITSDBAccess.exists("levels/" + seed, (ok, exists) =>
        {
            if (ok && exists)
            {
                FirebaseTITSDBAccess.read<FirebaseTITSDBAccess.LevelData>("levels/" + seed, (read_ok, data) =>
                {
                    if (read_ok)
                    {
                        Debug.Log("[ENGINE] read level data (online game)");
                        lvlmap = LevelMap.FromJson(data.data);

                        // A stored map is trusted only if it is complete; scoring then depends on
                        // whether its checksum could be recorded for this user.
                        if (lvlmap.isComplete())
                        {
                            FirebaseTITSDBAccess.store("checksums/" + seed, new FirebaseTITSDBAccess.ChecksumData()
                            {
                                userid = FirebaseManager.getUserId(),
                                checksum = lvlmap.getChecksum()
                            }, (chksum_ok) =>
                            {
                                if (chksum_ok)
                                {
                                    launchgame(lvlmap, true);
                                }
                                else
                                {
                                    Debug.LogWarning("[ENGINE] hash mismatch. local hash: " + lvlmap.getChecksum());

                                    //! report performance hit
                                    report(seed, "hash mismatch");
                                    launchgame(lvlmap, false);
                                }

                            });
                        }
                        else
                        {
                            Debug.LogWarning("[ENGINE] online level data corrupted");

                            //! report performance hit
                            report(seed, "corrupted store");

                            // Corrupted or unreadable stored data falls back to local generation,
                            // and that game is unscored.
                            lvlmap = buildlevel_proc();
                            launchgame(lvlmap, false);
                        }
                    }
                    else
                    {
                        Debug.LogWarning("[ENGINE] Could not read online level data");

                        //! report performance hit
                        report(seed, "read error");

                        lvlmap = buildlevel_proc();
                        launchgame(lvlmap, false);
                    }

                });
            }
            else
            {
                Debug.Log("[ENGINE] procedural generation (no level data)");
                lvlmap = buildlevel_proc();
                // When ok is false the existence check itself failed: the level is played unscored.
                if (ok) //no level data online, creating
                {
                    // The checksum is stored first. The level data is uploaded only if that write
                    // succeeded, and the game launches as a scorable new level only when both
                    // writes pass.
                    FirebaseTITSDBAccess.store("checksums/" + seed, new FirebaseTITSDBAccess.ChecksumData()
                    {
                        userid = FirebaseManager.getUserId(),
                        checksum = lvlmap.getChecksum()
                    }, (chksum_ok) =>
                    {
                        if (chksum_ok)
                        {
                            FirebaseTITSDBAccess.store("levels/" + seed, new FirebaseTITSDBAccess.LevelData()
                            {
                                app_version = APIGateway.UnityApplicationVersionFull(),
                                firstgen_date = FirebaseTITSDBAccess.asString(DateTime.Now),
                                data = lvlmap.ToJson()
                            }, (store_ok) =>
                            {
                                if (!store_ok)
                                {
                                    Debug.LogWarning("[ENGINE] Could not store level data online");

                                    //! report performance hit
                                    report(seed, "store error");

                                    launchgame(lvlmap, false);
                                }
                                else
                                {
                                    launchgame(lvlmap, true, true);
                                }
                            });
                        }
                        else
                        {
                            Debug.LogWarning("[ENGINE] Could not store level checksum");

                            //! report performance hit
                            report(seed, "checksum error");

                            launchgame(lvlmap, false);
                        }


                    });
                }
                else
                {
                    launchgame(lvlmap, false);
                }
            }
        });
    }

    /// <summary>
    /// Starts play on a built map. An incomplete map sends the player back to the title screen.
    /// Otherwise the map is drawn under levelroot, the game starts with the given scoring flags,
    /// and a newlevel event is raised.
    /// </summary>
    protected void launchgame(LevelMap map, bool canscore = false, bool newlevel = false)
    {
        //! check map is valid
        if (!map.isComplete())
        {
            Debug.LogErrorFormat("[ENGINE] Map error: {0}", RandomManager.getseed());
            LogicItem.process(new LogicItem("%load>title-screen"));
            return;
        }

        // RandomManager.reseed runs before drawing and again before newgame.
        RandomManager.reseed();

        //! reset mission
        TITSMission.clearObjective();


        //realize map
        map.draw(levelroot);
        // blocksroot was activated in newlevel for the build and is hidden again once the map is
        // drawn.
        blocksroot.gameObject.SetActive(false);


        RandomManager.reseed();

        TITSGame.newgame(canscore,newlevel);

        LogicItem.process(new LogicItem(transform, "%event:newlevel"));
    }

    /// <summary>
    /// Chooses the dimensions from the seed and collects the starter blocks. It then tries random
    /// starters until one full recursive build succeeds. An attempt that ends malformed or out of
    /// iterations triggers a recursive rebuild, up to MAX_RETRY times per request.
    /// </summary>
    protected LevelMap buildlevel_proc()
    {
        //! build map dimension
        byte av_ys = 5;
        // Worked example: y is fixed at 5. With seed 12, z = 3 + 12 % 5 = 5, and x = min(5 + 2,
        // MAXSIZE / 25). With MAXSIZE 200 this gives x = 7; with MAXSIZE 75 it gives 3, which is
        // below 4, so MAXSIZE is reset to 0 and the default size is used.
        byte av_zs = (byte)(3 + (RandomManager.getseed() % 5));
        //max XS size depends on the rest of the level dimensions
        byte av_xs = (byte)Math.Min(5 + (RandomManager.getseed() % 5), (MAXSIZE / (av_zs * av_ys)));

        //! allow presets to define MAX_SIZE
        if (av_xs < 4)
        {
            //escape normal MAXSIZE control
            MAXSIZE = 0;
        }

        //! if MAXSIZE == 0, use default size
        if (MAXSIZE == 0)
        {
            // Default size 4x5x4, used whenever MAXSIZE is 0.
            av_ys = 5;
            av_zs = 4;
            av_xs = 4;
        }


        Debug.LogFormat("[{0:HH:mm:ss}] [{1}]  Generating level by procedure {2}x{3}x{4}",
            DateTime.Now, RandomManager.getseed(),
            av_xs,
            av_ys,
            av_zs);

        //! generate map
        LevelMap map = new LevelMap(av_xs, av_ys, av_zs);

        //! Setup
        result = null;

        //! Recursive logic
        //! One recursive call per block to connect
        b_start = new List<TITSBlock>();
        // Only blocks flagged as starter may occupy the first cell.
        foreach (TITSBlock b in TITSBlock.AllBlocks())
        {
            if (b.starter)
            {
                b_start.Add(b);
            }
        }

        if (TITSBlock.AllBlocks().Count < 1)
        {
            Debug.LogError("No block found");
            return map;
        }

        if (b_start.Count < 1)
        {
            Debug.LogError("No starter block found");
            return map;
        }

        //! Start recursive logic
        this.iter = 0;
        if (TRACE)
        {
            Debug.Log("level:start-block-count:" + b_start.Count);
        }
        TITSBlock start;
        do
        {
            // A start that fails makes the loop draw another starter; the loop also stops if fetch
            // returns null.
            start = RandomManager.fetch(b_start);
            if (TRACE)
            {
                Debug.Log("level:start-block:" + start);
            }
        } while (start != null && !buildlevel(map, start, XS, YS, ZS));



        // A result exists but is flawed: the flags are cleared and the whole generation runs
        // again, with new dimensions and starter draws taken from the RNG.
        if (result != null)
        {
            if (malformed || maxiter)
            {
                if (++retry < MAX_RETRY)
                {
                    maxiter = false;
                    malformed = false;
                    return buildlevel_proc();
                }
            }

            // Once MAX_RETRY attempts are used up, the last result is returned even if it is
            // malformed or was cut short.
            return result;
        }

        // When no attempt produced a result, the bare map goes to launchgame, whose isComplete
        // check decides what happens.
        return map;
    }

    /// <summary>
    /// Places blk at (x, y, z) and grows the map depth-first. It returns false to make the caller
    /// try another candidate, and true to accept. Once result is set, every caller unwinds without
    /// further work.
    /// </summary>
    protected bool buildlevel(LevelMap map, TITSBlock blk, byte x, byte y, byte z)
    {
        //! Avoid forever
        if ((++iter) > MAX_DEPTH)
        {
            if (TRACE)
            {
                Debug.LogWarningFormat("[ENGINE] [{0},{1},{2}] Max depth reached ({3})", x, y, z, MAX_DEPTH);
            }
            maxiter = true;
            result = map;
            return true;
        }


        //! inspect available blocks
        if (!map.setBlock(blk, x, y, z))
        {
            return false;
        }

        if (TRACE)
        {
            Debug.LogFormat("[{0},{1},{2}]:{3}", x, y, z, blk);
        }

        bool found;
        //! operate and recurse
        if (!map.isDirty(x, y, z) && map.dirtyneighbours(x, y, z, true) < 1)
        {
            byte miny;
            byte maxy;
            bool mapready = map.check(out miny, out maxy);

            //! floor check
            if (z != maxy && !map.checkposits(z))
            {
                return false;
            }

            if (z != maxy && !map.isNavigable())
            {
                return false;
            }

            //! try to finalize level connection with jump
            if (mapready)
            {
                if (TRACE)
                {
                    Debug.LogFormat("------= DONE [{0},{1},{2}]  =------" + map.debug(), x, y, z);
                }

                result = map;
                if (!result.finalize())
                {
                    if (TRACE)
                        Debug.LogWarningFormat("[ENGINE] Malformed map");
                    malformed = true;
                }
                return true;
            }
            else //! jump to lowest level in map
            {
                //! debug
                if (TRACE)
                {
                    Debug.LogFormat("------= JUMP [{0},{1},{2}]  =------" + map.debug(), 0, miny, maxy);
                }

                //! upper climb
                //! Check level
                bool jumpup = !(z == maxy);

                //! Get one block
                TITSBlock up = jumpup ? map.getBlockBelow(0, miny, maxy) : null;

                //! TEST go up
                if (jumpup && up != null)
                    found = buildlevelblock(map, up, up.u_peers, up.u_constraint, null, 0, miny, maxy, "up");
                else
                    found = buildlevelblock(map, null, null, TITSBlock.BLOCK_CONSTRAINT.AUTO, TITSBlock.NorthSpanBlocks(), 0, miny, maxy, ">>>");

                // The jump target is built from the cell (0, miny, maxy) that check returned. It
                // uses the up peers of the block below when not on the top layer; otherwise it
                // uses the north span blocks.
                if (!found) return false;

                return true;
            }
        }


        //! West
        found = buildlevelblock(map, blk, blk != null ? blk.w_peers : null, blk != null ? blk.w_constraint : TITSBlock.BLOCK_CONSTRAINT.AUTO, TITSBlock.WestSpanBlocks(), x, (byte)(y + 1), z, "west");
        // Offsets per direction: west is y+1, east is y-1, north is x+1 and south is x-1. In the
        // default unchecked context, 0 - 1 cast to byte wraps to 255. Any direction that fails
        // fails this block; a set result ends the walk early.
        if (!found) return false;
        if (result != null) return true;

        //! East
        found = buildlevelblock(map, blk, blk != null ? blk.e_peers : null, blk != null ? blk.e_constraint : TITSBlock.BLOCK_CONSTRAINT.AUTO, TITSBlock.EastSpanBlocks(), x, (byte)(y - 1), z, "east");
        if (!found) return false;
        if (result != null) return true;

        //! North
        found = buildlevelblock(map, blk, blk != null ? blk.n_peers : null, blk != null ? blk.n_constraint : TITSBlock.BLOCK_CONSTRAINT.AUTO, TITSBlock.NorthSpanBlocks(), (byte)(x + 1), y, z, "north");
        if (!found) return false;
        if (result != null) return true;

        //! South
        found = buildlevelblock(map, blk, blk != null ? blk.s_peers : null, blk != null ? blk.s_constraint : TITSBlock.BLOCK_CONSTRAINT.AUTO, TITSBlock.SouthSpanBlocks(), (byte)(x - 1), y, z, "south");
        if (!found) return false;
        if (result != null) return true;

        //! NO MATCH !
        return true;
    }

    /// <summary>
    /// Fills the cell (x, y, z) with a neighbour chosen at random for blk. Out-of-bounds cells, and
    /// cells that isDirty reports as not dirty, count as satisfied. If every candidate fails, the
    /// cell is cleared and false is returned so the caller backtracks.
    /// </summary>
    protected bool buildlevelblock(LevelMap map, TITSBlock blk, TITSBlock[] peers, TITSBlock.BLOCK_CONSTRAINT constraint, TITSBlock[] spanpeers, byte x, byte y, byte z, string link)
    {
        if (map.isInBounds(x, y, z))
        {
            List<TITSBlock> matches = null;
            matches = new List<TITSBlock>();
            TITSBlock next = null;

            if (!map.isDirty(x, y, z))
                return true;

            //! get candidates
            if (blk != null)
            {
                // A NONE constraint is only logged and adds no candidates here.
                if (constraint == TITSBlock.BLOCK_CONSTRAINT.NONE) Debug.LogWarning("level:block is not initialized: " + blk);
                if (constraint == TITSBlock.BLOCK_CONSTRAINT.ANY || constraint == TITSBlock.BLOCK_CONSTRAINT.BLOCK)
                {
                    // ANY and BLOCK allow the side's peer list.
                    matches.AddRange(peers);
                }

                // A null candidate leaves the cell empty. ANY allows that only above the ground
                // layer (z > 0); EMPTY always allows it.
                if (constraint == TITSBlock.BLOCK_CONSTRAINT.ANY && z > 0)
                {
                    matches.Add(null);
                }
                else if (constraint == TITSBlock.BLOCK_CONSTRAINT.EMPTY)
                {
                    matches.Add(null);
                }
            }
            else
            {
                // Without a source block, the span blocks are candidates and an empty cell is
                // always allowed.
                if (spanpeers != null)
                {
                    matches.AddRange(spanpeers);
                }
                //! Recurse with candidates
                matches.Add(null);
            }

            // The first candidate whose recursive build accepts ends the search; blocks whose
            // useForGen is false are skipped.
            while (matches.Count > 0)
            {
                next = RandomManager.fetch(matches);
                //! Block instanciate only
                if (next != null && !next.useForGen())
                    continue;

                //! Go deeper
                if (buildlevel(map, next, x, y, z))
                    return true;
            }
        }
        else
        {
            if (TRACE)
            {
                Debug.LogFormat("[{0},{1},{2}]:bound reached", x, y, z);
            }
            return true;
        }

        // Clearing the cell undoes the failed placements so that sibling candidates start from a
        // clean cell.
        map.clear(x, y, z);
        return false;
    }


    //! IRandomized
    public bool isenabled()
    {
        // Reports whether this component is enabled, as part of IRandomized.
        return enabled;
    }

    /// <summary>
    /// Pushes the current static fog and ambiance into the light, the skybox, the fog colour, the
    /// weather, the level, the avatar and the surroundings. It uses whatever reset last chose.
    /// </summary>
    public void randomize()
    {
        //! update light
        GameObject realLight = GameObject.FindGameObjectWithTag("realtime-light");
        // The realtime light's intensity follows the ambiance luminance, so darker tones give a
        // dimmer light.
        realLight.GetComponent<Light>().intensity = UTILS.luminance(ambiance);

        //! update skybox
        RenderSettings.skybox.SetInt("_Rotation", 90 * RandomManager.fetch(5));
        RenderSettings.skybox.SetColor("_Ambiance", ambiance);
        // Worked example: fog 0.5 gives a skybox _Fog of 0.5 * (0.5 + 0.1) = 0.3.
        RenderSettings.skybox.SetFloat("_Fog", fog * (fog + MIN_FOG));
        // The fog colour is the fixed grey tinted by the ambiance, one channel at a time.
        RenderSettings.fogColor = FOGCOLOR * ambiance;

        //forward to weather manager
        Weather.refresh(ambiance, fog);

        applyAmbiance(1f);
        TITSPlayer.applyAmbiance(1f);

        // Surroundings get the raw ambiance, with no adjust factor and no luminance boost.
        foreach (Renderer r in GameObject.Find("level-surroundings").GetComponentsInChildren<Renderer>())
        {
            applyAmbiance(r);
        }
    }


    //! Static utilities
    public static bool isDark()
    {
        // Ambiances with a luminance under 0.55 count as dark.
        return UTILS.luminance(ambiance) < 0.55f;
    }

    /// <summary>
    /// Applies the ambiance, scaled by adjust, to every renderer under the current level's root.
    /// </summary>
    public static void applyAmbiance(float adjust)
    {
        applyAmbiance(LevelMap.getLevel().getRoot(), adjust);
    }

    public static void applyAmbiance(Transform t, float adjust)
    {
        // With the GFX_BOOSTLUM option on, darker or brighter ambiances get extra brightness from
        // the curve, looked up by luminance.
        if (GameParameter.GFX_BOOSTLUM.isEnabled())
            adjust += lumBoostCurve.Evaluate(UTILS.luminance(ambiance));
        Color local_ambiance = UTILS.multiplyValue(ambiance, adjust);
        // Passing true includes inactive renderers, so hidden parts are tinted too.
        foreach (Renderer r in t.GetComponentsInChildren<Renderer>(true))
        {
            applyAmbiance(r, local_ambiance);
        }
    }

    public static void applyAmbiance(Renderer r)
    {
        applyAmbiance(r, ambiance);
    }

    public static void applyAmbiance(Renderer r, Color ambiance)
    {
        // sharedMaterials are the shared material assets, so the change reaches every renderer
        // that uses them.
        foreach (Material m in r.sharedMaterials)
        {
            applyAmbiance(m, ambiance);
        }
    }


    public static void applyAmbiance(Material m)
    {
        applyAmbiance(m, ambiance);
    }

    public static void applyAmbiance(Material m, Color ambiance)
    {
        // A missing material slot is logged and skipped so the other materials still get updated.
        if (m == null)
        {
            Debug.LogError("material is null", m);
            return;
        }

        // Each property is set only when the shader declares it; fog always uses the static fog
        // value.
        if (m.HasProperty("_Ambiance"))
            m.SetColor("_Ambiance", ambiance);

        if (m.HasProperty("_Fog"))
            m.SetFloat("_Fog", fog);
    }

    /// <summary>
    /// Picks a new fog amount and ambiance colour; randomize and the applyAmbiance helpers read
    /// them afterwards.
    /// </summary>
    public void reset()
    {
        // If fetch() returns a value in 0..1, fog falls in 0.1..0.75.
        fog = RandomManager.fetch() * (MAX_FOG - MIN_FOG) + MIN_FOG;
        // The tone picks an index into ambiances, and the colour is then dimmed as fog rises. Fog
        // 0.1 keeps a factor of 1; fog 0.75 gives Lerp(1, 0, 0.65) = 0.35.
        ambiance = (ambiances[RandomManager.fetch(TITSRandomTone.getInstance(RandomManager.TUNE.FIFTH), ambiances.Length)])* Mathf.Lerp(1f,0f,fog-MIN_FOG);
    }
}
