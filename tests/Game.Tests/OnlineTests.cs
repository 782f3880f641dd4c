/*
 * Plays the online account, sign-in and score flows against data the Firebase layer keeps as files
 * in a "firebase" folder under the run's data directory. Tests seed remote config and database by
 * writing those files and check results by reading them back. Several runs that share one data
 * directory stand for the same device starting the game again, so sign-in caches and stored scores
 * carry over from one run to the next.
 */
using System;
using System.IO;
using System.Linq;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OnlineTests
{
    /// <summary>
    /// GAME_DATA_DIR is set by Isolated.Run, so this path only exists inside a run.
    /// </summary>
    static string Data(string file) => Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_DIR"), "firebase", file);

    static void Write(string file, string json)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Data(file)));
        File.WriteAllText(Data(file), json);
    }

    /// <summary>
    /// The remote flag makes the game go online; the seed limit shows later as "2 / 20" and the
    /// start value as "msg=hello" in the log.
    /// </summary>
    static void Online() => Write("remote-config.json", "{\"_is_remote\": true, \"_max_seed\": 20, \"_debug_start\": \"hello\"}");

    static string Shown(string name) => GameObject.Find(name).GetComponent<Text>().text;

    static void StartGame()
    {
        Program.Boot();
        // Gives the boot sequence 17.5 seconds of game time, enough to reach the scene the callers
        // then check.
        EngineHost.RunSeconds(17.5f);
    }

    [Fact]
    public void A_new_player_registers_then_is_signed_in_from_the_cache_at_each_start()
    {
        // The same folder is passed to every run below and deleted by hand at the end, since runs
        // given a folder keep it.
        string device = Isolated.NewDataDir();
        Isolated.Run(() =>
        {
            Online();
            StartGame();
            Assert.Equal("userinfo", APIGateway.UnityLevelName());
            Kit.Type("type register-mail alice@example.com", "type register-password secret1", "type register-nickname Alice",
                "click check-nickname", "click register", "wait 2");
            Assert.Equal("title-screen", APIGateway.UnityLevelName());
            Assert.Contains("\"alice\"", File.ReadAllText(Data("database.json")));
            Assert.Equal("alice@example.com", PlayerPrefs.GetString("_online_user_mail"));
            // The password must not reach the saved player preferences.
            Assert.DoesNotContain("secret1", File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_DIR"), "playerprefs.json")));
            Kit.Type("click basic3d", "wait 2");
        }, device);
        Isolated.Run(() =>
        {
            string log = "";
            // The handler is attached before the boot so messages logged during start-up are
            // caught.
            Application.logMessageReceived += (m, s, t) => log += m + "\n";
            StartGame();
            Assert.True(FGateway.FirebaseManager.isOnlineAndAuthentified());
            Assert.Equal("alice", GameState.retr("#nickname"));
            Assert.Contains("msg=hello", log);
            Assert.Equal("gameselection", APIGateway.UnityLevelName());
            Assert.Equal(20, RandomManager.getMaxSeed());
            Assert.Equal(GameState.retrl("$startinfo"), GameObject.Find("info").GetComponent<TextMesh>().text);
        }, device);
        Isolated.Run(() =>
        {
            // the session is gone (the sign-in service's data cleared): the form has the mail only
            File.Delete(Data("session.txt"));
            // The cached user holds a wrong password, yet the first sign-in reports a missing
            // password, so only the mail is put into the form.
            GameSettings.cache(new GameSettings.OnlineUser { mail = "alice@example.com", password = "wrong", nickname = "alice" });
            StartGame();
            Assert.Equal("userinfo", APIGateway.UnityLevelName());
            Kit.Type("click signin", "wait 1");
            Assert.Equal("Password is mandatory", Shown("error"));
            Kit.Type("type signin-password wrong", "click signin", "wait 1");
            Assert.Equal("Wrong password", Shown("error"));
            Kit.Type("type signin-mail nobody@example.com", "click signin", "wait 1");
            Assert.Equal("Unknown user", Shown("error"));
            Kit.Type("type signin-mail alice@example.com", "type signin-password secret1", "click signin", "wait 2");
            Assert.Equal("gameselection", APIGateway.UnityLevelName());
            Assert.DoesNotContain("secret1", File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_DIR"), "playerprefs.json")));
        }, device);
        Directory.Delete(device, true);
    }

    [Fact]
    public void The_account_screen_checks_its_fields_and_the_nickname_and_can_play_offline() => Isolated.Run(() =>
    {
        Online();
        // "bob" is already taken, and checking "Bob" is expected to clash with it.
        Write("database.json", "{\"nicknames\": {\"bob\": {\"uid\": \"someone\"}}}");
        StartGame();
        Assert.False(GameObject.Find("register").GetComponent<Button>().interactable);
        Kit.Type("type register-nickname Bob", "click check-nickname", "wait 1");
        Assert.Equal("Nickname already taken", Shown("error"));
        Assert.False(GameObject.Find("register").GetComponent<Button>().interactable);
        Kit.Type("type register-nickname Robert", "click check-nickname", "wait 1", "click register");
        Assert.Equal("Mail is mandatory", Shown("error"));
        Kit.Type("type register-mail bob@example.com", "click register");
        Assert.Equal("Password is mandatory", Shown("error"));
        // A type command with no text empties the nickname field.
        Kit.Type("type register-password secret1", "type register-nickname", "click register");
        Assert.Equal("Nickname is mandatory", Shown("error"));
        Kit.Type("click offline", "wait 2");
        Assert.Equal("title-screen", APIGateway.UnityLevelName());
        Assert.False(FGateway.FirebaseManager.isOnline());
    });

    [Fact]
    public void Offline_the_game_skips_the_account_screen_and_keeps_the_saved_nickname()
    {
        string device = Isolated.NewDataDir();
        Isolated.Run(() =>
        {
            // No remote config is written here, so the game stays offline and goes straight to the
            // title screen.
            StartGame();
            Assert.Equal("title-screen", APIGateway.UnityLevelName());
            GameState.store("#nickname", "carol");
        }, device);
        Isolated.Run(() =>
        {
            StartGame();
            Assert.False(FGateway.FirebaseManager.isOnline());
            Assert.Equal("carol", GameState.retr("#nickname"));
        }, device);
        Directory.Delete(device, true);
    }

    /// <summary>From the selection: the first OK shows the level, the second starts it; the player
    /// then goes through the first door or not, and is beaten.</summary>
    static void PlayLevelOne(bool move, Action shown = null)
    {
        Kit.Type("lookat ok", "wait 3");
        shown?.Invoke();
        // Looking straight ahead between the two lookat commands makes the second OK a fresh stare
        // rather than a continuation of the first.
        Kit.Type("look 0 0", "wait 1", "lookat ok", "wait 3");
        Assert.Equal("dungeon", APIGateway.UnityLevelName());
        if (move) Kit.Type("lookat knob-east-door", "wait 0.5", "trigger", "wait 0.5", "click choice-root-bg-0", "wait 1");
        EngineHost.Run(() =>
        {
            // Hitting the player until no life is left and then starting a turn ends the level the
            // way a defeat does.
            for (int i = TITSGame.getRemainingLifePoints(); i > 0; i--) TITSGame.hitplayer();
            TITSGame.newturn();
        });
        Kit.Type("wait 1");
    }

    static void Register(string nick)
    {
        StartGame();
        Kit.Type("type register-mail " + nick + "@example.com", "type register-password secret1", "type register-nickname " + nick,
            "click check-nickname", "click register", "wait 2", "click basic3d", "wait 2");
    }

    [Fact]
    public void Levels_and_scores_are_stored_online_and_only_a_higher_score_replaces_the_best()
    {
        string device = Isolated.NewDataDir();
        Isolated.Run(() =>
        {
            Online();
            Register("alice");
            PlayLevelOne(true);
            string db = File.ReadAllText(Data("database.json"));
            Assert.Contains("\"checksums\"", db);
            Assert.Contains("\"levels\"", db);
            Assert.Contains("\"EXPLORE\"", db);
            Assert.Contains("\"score-checksums\"", db);
            Assert.Contains("\"log\"", db);
            Assert.True(GameState.retrb("mission:highscore"));
            Assert.Equal(126, GameState.retrn("mission:score"));
            Assert.Contains(FirebaseAnalytics.Recorded, r => r.Name == "post_score" && Convert.ToInt64(r.Parameters["score"]) == 126);
            Assert.Contains(FirebaseAnalytics.Recorded, r => r.Kind == "screen" && r.Name == "1");
            // Marks the cached online user as stale before the next run starts.
            GameSettings.markOnlineuserCacheDirty();
        }, device);
        Isolated.Run(() =>
        {
            // Moving the session aside makes this run start as a new device with no signed-in
            // user, so a second account can register.
            File.Move(Data("session.txt"), Data("alice-session.txt")); // another device: no session, no cache
            // a mission stored as a number reads as unknown, and the stored level is still drawn
            File.WriteAllText(Data("database.json"), File.ReadAllText(Data("database.json")).Replace("\"EXPLORE\"", "3"));
            Register("bob");
            Assert.Equal("bob", FGateway.FirebaseManager.getUserDisplayName());
            PlayLevelOne(false, () =>
            {
                Assert.EndsWith(GameState.retrl("$unknown"), GameObject.Find("level-info").GetComponent<TextMesh>().text);
                Assert.NotEqual(0, GameObject.Find("level").transform.Find("root").childCount);
            });
            // Bob's 55 is accepted as a valid score but stays below alice's 126, so it is not a
            // new best.
            Assert.Equal(55, GameState.retrn("mission:score"));
            Assert.True(GameState.retrb("mission:validscore"));
            Assert.False(GameState.retrb("mission:highscore"));
            // Putting alice's session back lets the next run sign her in from the cache.
            File.Move(Data("alice-session.txt"), Data("session.txt"), true);
        }, device);
        Isolated.Run(() =>
        {
            StartGame();
            Assert.Equal("alice", FGateway.FirebaseManager.getUserDisplayName());
            Kit.Type("lookat ok", "wait 3");
            Assert.Equal("alice\n126", GameObject.Find("score-info").GetComponent<TextMesh>().text);
            Assert.EndsWith(GameState.retrl("$explore"), GameObject.Find("level-info").GetComponent<TextMesh>().text);
            // Choosing next moves to level 2, and the shown count uses the 20 from the remote
            // config.
            Kit.Type("look 0 0", "wait 1", "lookat next", "wait 3");
            Assert.Equal(2, GameState.retrn("#seed"));
            Assert.StartsWith("2 / 20", GameObject.Find("level-info").GetComponent<TextMesh>().text);
            Kit.Type("look 0 0", "wait 1", "lookat ok", "wait 3");
            Assert.Equal("dungeon", APIGateway.UnityLevelName());
        }, device);
        Isolated.Run(() =>
        {
            // level 1's data swapped for level 2's: the checksum written for it is refused
            var db = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Data("database.json")));
            db["levels"]["1"]["data"] = db["levels"]["2"]["data"].GetValue<string>();
            File.WriteAllText(Data("database.json"), db.ToJsonString());
            string log = "";
            Application.logMessageReceived += (m, s, t) => log += m + "\n";
            Program.Boot();
            // The seed is set after the boot and before any frame runs, so level 1 is played even
            // though the last run moved to level 2.
            GameState.store("#seed", 1);
            EngineHost.RunSeconds(17.5f);
            PlayLevelOne(false);
            Assert.Contains("hash mismatch", log);
            Assert.False(GameState.retrb("mission:validscore"));
            // The refused score leaves the stored best at 126.
            Assert.Contains("\"score\": 126", File.ReadAllText(Data("database.json")));
        }, device);
        Directory.Delete(device, true);
    }
}
