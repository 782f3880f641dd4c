/*
 * Runs the pre-game screen where the player picks one of three characters and then a level seed
 * before the game starts. Awake reads the stored profile and seed, wraps the seed into the seed
 * range and picks the character index, and Start shows that character. The next and ok buttons act
 * on state: in state 0 they cycle or confirm the character, in state 1 they step the seed or start
 * the game. Online, loadLevel fetches the level, its mission and any high score through chained
 * callbacks, holding _lock until they report back, then draws one proxy copy per non-empty block.
 * Offline it skips level selection and starts the game at once.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Control the Holoportation screen of TiTS Exploration VR
///   It slightly changes the level select, next player controls
/// and start game holographics. 
/// </summary>
public class HoloUIController : MonoBehaviour
{
    [SerializeField]
    protected Transform p_brian;
    [SerializeField]
    protected Transform p_sarah;
    [SerializeField]
    protected Transform p_uruk;
    [SerializeField]
    protected Transform p_level;
    [SerializeField]
    protected Transform t_proxies;
    [SerializeField]
    protected TextMesh info;
    
    /// <summary>
    /// Set by loadLevel while online reads are pending; next and ok do nothing until one of the
    /// callbacks clears it.
    /// </summary>
    private bool _lock = false;

    /// <summary>
    /// Level seed, kept between 1 and the maximum seed; 0 is always mapped to 1.
    /// </summary>
    protected long seed = 1;
    /// <summary>
    /// Character index: 0 brian, 1 sarah, 2 uruk. Cycling only increments the field, and the index
    /// shown is that value modulo 3.
    /// </summary>
    protected int player;    
    /// <summary>
    /// 0 while choosing the character, 1 once ok has moved on to level choice.
    /// </summary>
    protected int state;    

    private void Awake()
    {
        string p = GameState.retr("#player-profile");
        int s = GameState.retrn("#seed");

        // The remote maximum seed is fetched only when online and signed in; otherwise setMaxSeed
        // is not called here.
        if(FGateway.FirebaseManager.isOnlineAndAuthentified())
        {
            RandomManager.setMaxSeed(FGateway.FirebaseManager.getRemoteLong("_max_seed"));
        }

        if(!FGateway.FirebaseManager.isReady())
        {
            Debug.Log("[ENGINE] Online mode not ready. Forcing offline");
            FGateway.FirebaseManager.forceOffline();
        }

        //Seed
        if (s > 0) seed = s%(RandomManager.getMaxSeed()+1);
        // A stored seed above the maximum wraps modulo max+1, and a result of 0 becomes 1. With a
        // maximum of 100, 250 gives 48, and 101 gives 0 and then 1. A stored seed of 0 or less
        // leaves seed at 1.
        if (seed == 0) seed = 1;

        // An unknown profile leaves player at 0, so Start shows and stores brian.
        if ("uruk".Equals(p))
            player = 2;
        else if ("sarah".Equals(p))
        {
            player = 1;
        }
        else if ("brian".Equals(p))
        {
            player = 0;
        }

        // Registers a layer function that always reports GAME_LOW.
        Controller.addLayerControl (() => {return VRUI_LAYER.GAME_LOW;});
    }

    void Start ()
    {
        // The level display stays hidden until loadLevel runs.
        p_level.gameObject.SetActive(false);
        switchPlayer(player);
        info.text = GameState.retrl(FGateway.FirebaseManager.isOnlineAndAuthentified() ? "$startinfo" : "$startinfooffline");
    }

    //Next button
    public void next()
    {
        if (_lock)
            return;

        switch (state)
        {
            case 0:
                switchPlayer();
                break;
            case 1:
                // Steps to the next seed and wraps past the maximum: with a maximum of 100, seed
                // 100 becomes 101 % 101 = 0 and then 1. The new seed is stored before the level is
                // fetched.
                seed = (seed + 1) % (RandomManager.getMaxSeed() + 1);
                if (seed == 0) seed = 1;
                GameState.store("#seed", seed);

                loadLevel();
                break;
        }
    }

    //Ok buttn
    public void ok()
    {
        if (_lock)
            return;

        switch (state)
        {
            case 0:
                // Stored first: offline, loadLevel drops it and starts the game itself.
                GameState.store("#seed", seed);
                loadLevel();
                LogicItem.process("%hideplayer");
                // Set after loadLevel returns; offline, the game has already been started by then.
                state = 1;
                break;
            case 1:                
                // Persists the seed on display so the game starts on it.
                GameState.store("#seed", seed);
                startgame();
                break;
        }
    }

    //Level control
    private void loadLevel()
    {
        // Hides all three character models on both the online and the offline path.
        p_brian.gameObject.SetActive(false);
        p_sarah.gameObject.SetActive(false);
        p_uruk.gameObject.SetActive(false);

        // This path returns before _lock is set, so offline the buttons never lock.
        if (!FGateway.FirebaseManager.isOnlineAndAuthentified())
        {
            Debug.Log("[ENGINE] Offline game. Bypassing level selection");
            GameState.reset("#seed");
            startgame();
            return;
        }

        // Stays set until the retrievelevel callback or the score callback below clears it.
        _lock = true;
        p_level.gameObject.SetActive(true);

        //Destroy old proxies
        foreach (Transform child in p_level)
            GameObject.Destroy(child.gameObject);

        // The loading text's %% placeholder is replaced by the seed, so seed 42 fills in 42.
        info.text = GameState.retrl("loading-level").Replace("%%", "" + seed);
        retrievelevel(seed,
            (bool ok, LevelMap.LevelMapWrapper level, string cmission) =>
            {
                if (ok)
                {
                    // A found level triggers a second read for its high score at scores/<seed>.
                    // Either outcome unlocks the buttons and shows the level, with or without
                    // nickname and score.
                    FirebaseTITSDBAccess.read<FirebaseTITSDBAccess.ScoreData>("scores/" + seed, (bool score_ok, FirebaseTITSDBAccess.ScoreData score_data) =>
                    {
                        if (score_ok)
                        {
                            _lock = false;
                            Debug.Log("[ENGINE] High score found for level " + seed);
                            displayLevelInfos(level, cmission, score_data.score.ToString(), score_data.nickname);
                        }
                        else
                        {
                            _lock = false;
                            Debug.Log("[ENGINE] No score for level " + seed);
                            displayLevelInfos(level, cmission);
                        }
                    });
                }
                else
                {
                    // When the level is not found or can't be read, the buttons unlock and the
                    // info shows the seed count with the new-level text, with no score and no
                    // blocks.
                    _lock = false;

                    info.text = GameState.retrl("levelinfo");
                    GameState.store("__levelinfo", seed + " / " + RandomManager.getMaxSeed() + GameState.retrl("available") + "\n" + GameState.retrl("newlevel"));
                    GameState.reset("__scoreinfo");

                    //Draw nothing and print info
                    LogicItem.process("%showlevel");
                }
            });
    }

    /// <summary>
    /// Fills __levelinfo and __scoreinfo for the %showlevel logic and builds a new root under
    /// p_level holding one proxy per non-empty block; loadLevel destroys p_level's earlier children
    /// before this runs.
    /// </summary>
    private void displayLevelInfos(LevelMap.LevelMapWrapper level, string missioncode, string best = null, string nickname = null)
    {
        // Seed 7 with a maximum of 100 gives "7 / 100", then the localized available text, a
        // newline and the localized mission.
        GameState.store("__levelinfo", seed + " / " + RandomManager.getMaxSeed() + GameState.retrl("available") + "\n" + GameState.retrl(missioncode));        
        info.text = GameState.retrl("levelinfo");

        // nickname is null when no score was found, which clears any score text left from a
        // previous seed.
        if (nickname == null)
        {
            GameState.reset("__scoreinfo");
        }
        else
        {
            GameState.store("__scoreinfo", nickname + "\n" + best);
        }
        

        //Draw the level above those pedestals
        LogicItem.process("%showlevel");

        GameObject root = new GameObject ("root");
        root.transform.SetParent (p_level);
        root.transform.localPosition = Vector3.zero;
        root.transform.localRotation = Quaternion.identity;		
		root.transform.localScale = Vector3.one;
        // Shifts the root back by half the level's extent so the blocks centre on p_level. Block
        // spacing is (-0.09, 0.054, 0.0486) per unit, so a level 10 wide puts blocks from 0 to
        // -0.9 in x while the root sits at +0.45.
        root.transform.localPosition = new Vector3(level.x*-5, level.y*3, level.z*2.7f)*0.09f/5/-2;
		

        // GameObject.Find only returns active objects, so the proxy template's parent is switched
        // on for the loop and off again afterwards.
        t_proxies.gameObject.SetActive(true);
        foreach (string b in level.array)
        {
            LevelMap.BlockWrapper blw = new LevelMap.BlockWrapper();

            //Instantiate block
            GameObject go = null;
            // Entries whose parsed block is null or empty are skipped and leave a gap.
            blw.fromString(b);

            if (!string.IsNullOrEmpty(blw.block))
            {
                go = GameObject.Instantiate(GameObject.Find("proxy_wwwwww"));
                APIGateway.UnityNoShadowNoProbe(go.GetComponent<Renderer>());
                go.transform.SetParent(root.transform);
                go.transform.localRotation = Quaternion.identity;     
				go.transform.localScale = Vector3.one;
                // Same per-axis spacing as the root offset, without the halving.
                Vector3 offset = new Vector3(blw.x * -5, blw.y * 3, blw.z * 2.7f)*0.09f/5;
                go.transform.localPosition = offset;				
            }
        }
        t_proxies.gameObject.SetActive(false);
    }


    private void switchPlayer()
    {
        // Pre-increments the field, so 2 becomes 3 and 3 % 3 shows index 0.
        switchPlayer((++player)%3);
    }

    /// <summary>
    /// Shows one character model, stores its profile name and two-line info text, then runs
    /// %showplayer. An index outside 0 to 2 changes nothing but still runs %showplayer.
    /// </summary>
    private void switchPlayer(int x)
    {
        if(x==0)
        {
            p_brian.gameObject.SetActive(true);
            p_sarah.gameObject.SetActive(false);
            p_uruk.gameObject.SetActive(false);
            GameState.store("#player-profile", "brian");
            GameState.store("__playerinfo", GameState.retrl("$brianckotnha") + "\n" + GameState.retrl("$brianckotnha-class"));
        }
        else if(x==1)
        {
            p_brian.gameObject.SetActive(false);
            p_sarah.gameObject.SetActive(true);
            p_uruk.gameObject.SetActive(false);
            GameState.store("#player-profile", "sarah");
            GameState.store("__playerinfo", GameState.retrl("$sarahvarazahav") + "\n" + GameState.retrl("$sarahvarazahav-class"));
        }
        else if (x==2)
        {
            p_brian.gameObject.SetActive(false);
            p_sarah.gameObject.SetActive(false);
            p_uruk.gameObject.SetActive(true);
            GameState.store("#player-profile", "uruk");
            GameState.store("__playerinfo", GameState.retrl("$uruk") + "\n" + GameState.retrl("$uruk-class"));
        }

        LogicItem.process("%showplayer");
    }

    //Get the level as a JSON object, false if not found
    private void retrievelevel(long seed, Action<bool, LevelMap.LevelMapWrapper, string> oncomplete)
    {
        // Three chained reads follow: existence, level data, then mission. A failure at either of
        // the first two reports false with no level. The level JSON in data.data is parsed only
        // once the mission read returns.
        if (!FGateway.FirebaseManager.isOnline() || !FGateway.FirebaseManager.isAuthentified())
        {
            Debug.Log("[ENGINE] Offline game");
            oncomplete(false, default(LevelMap.LevelMapWrapper), null);
        }
        else
        {
            FirebaseTITSDBAccess.exists("levels/" + seed, (bool ok, bool exists) =>
            {
                if (ok && exists)
                {
                    FirebaseTITSDBAccess.read<FirebaseTITSDBAccess.LevelData>("levels/" + seed, (bool read_ok, FirebaseTITSDBAccess.LevelData data) => 
                    {
                        if(read_ok)
                        {                            
                            Debug.Log("[ENGINE] Read level data (online game)");
                            FirebaseTITSDBAccess.readRaw<string>("levels/" + seed + "/mission", (bool read_mission_ok, string cmission) => {
                                // A mission read that fails still counts as found, with the
                                // mission unknown.
                                LevelMap.LevelMapWrapper level = JsonUtility.FromJson<LevelMap.LevelMapWrapper>(data.data);
                                if(read_mission_ok)
                                {
                                    // An empty mission also falls back to $unknown.
                                    oncomplete(true, level, string.IsNullOrEmpty(cmission)?"$unknown":cmission);
                                }
                                else
                                {
                                    Debug.LogWarning("[ENGINE] Could not read level mission for seed " + seed);
                                    oncomplete(true, level, "$unknown");
                                }
                            });
                        }
                        else
                        {
                            Debug.LogWarning("[ENGINE] Could not read level data for seed " + seed);
                            oncomplete(false, default(LevelMap.LevelMapWrapper), null);
                        }
                    });
                }
                else
                {
                    Debug.Log("[ENGINE] no level data");
                    oncomplete(false, default(LevelMap.LevelMapWrapper), null);
                }
               
            });
        }
    }

    private void startgame()
    {
        LogicItem.process("%startgame");
    }
}
