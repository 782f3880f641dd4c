/*
 * Drives the game's logic language, its parsing helpers, its grid positions and the head-gesture
 * reader through the engine host, each test in a fresh isolated run. Logic lines are run on the
 * engine loop the way the game runs its events, and results are read back from GameState.
 * Scene-free tests register an empty scene first; tests that need real objects open the
 * game-selection scene through Kit. Gesture tests feed typed head commands and then read the
 * AxisProcessor flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LogicTests
{
    /// <summary>
    /// Registers an empty scene 0 under the given name and loads it, so logic can run with no game
    /// objects; the name matters when a level logic file is looked up by scene name.
    /// </summary>
    static void Empty(string name = "logic")
    {
        EngineHost.RegisterScene(0, name, () => { });
        EngineHost.LoadFirstScene();
    }

    /// <summary>
    /// Runs all lines as one list in a single call, so a break or an unknown command in one line
    /// also stops the lines after it.
    /// </summary>
    static void L(params string[] lines) =>
        EngineHost.Run(() => LogicItem.process(lines.Select(l => new LogicItem(l)).ToArray()));

    static void Run(LogicItem li) => EngineHost.Run(() => LogicItem.process(li));

    static string V(string key) => GameState.retr(key);

    /// <summary>
    /// Sends the commands first and only then looks up the AxisProcessor, so callers can keep the
    /// returned object and re-read its flags after later commands.
    /// </summary>
    static AxisProcessor Head(params string[] commands)
    {
        Kit.Type(commands);
        return UnityEngine.Object.FindObjectOfType<AxisProcessor>();
    }

    // ---- jobs ----

    [Fact]
    public void Scene_utils_fetch_a_file_into_a_variable_and_fast_forward_the_level_clock() => Isolated.Run(() =>
    {
        Empty();
        // Asks for 2 seconds of level time at ten times speed; half a second on the loop is
        // expected to finish the jump and restore the scale to 1.
        L("seek 2 10");
        Assert.Equal(10, Time.timeScale);
        EngineHost.RunSeconds(0.5f);
        Assert.Equal(1, Time.timeScale);
        Assert.InRange(Time.timeSinceLevelLoad, 2, 3);
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "hello");
        // The second URL points at a missing file, so its result is expected under the ":error"
        // key rather than in the variable.
        L("fetchurl _t " + new Uri(file).AbsoluteUri, "fetchurl _u file:///nowhere/x.txt");
        // Fetches finish over later frames, so frames are pumped until both results appear or 10
        // seconds of wall time pass.
        for (var clock = System.Diagnostics.Stopwatch.StartNew(); clock.ElapsedMilliseconds < 10000 && (V("_t:loaded") == null || V("_u:error") == null);) EngineHost.Frame();
        File.Delete(file);
        Assert.Equal("hello", V("_t"));
        Assert.Equal("1", V("_u:error"));
    });

    // ---- the logic language ----

    [Fact]
    public void Tokens_read_words_quoted_text_variables_at_run_time_labels_and_null() => Isolated.Run(() =>
    {
        Empty();
        // The list checks each token form: a known label replaces "$hi", an unknown label stays as
        // literal text, an unset variable in parentheses gives null, and a store with no value
        // gives "1".
        L("store _w word", "store _q \"two words\"", "store $hi Hello", "store _l $hi", "store _m $nolabel",
          "store _v (_unset)", "store _flag");
        Assert.Equal("word", V("_w"));
        Assert.Equal("two words", V("_q"));
        Assert.Equal("Hello", V("_l"));
        Assert.Equal("$nolabel", V("_m"));
        Assert.Null(V("_v"));
        Assert.Equal("1", V("_flag"));
        // The item is built while _w is still "word" but run after it changes, so reading
        // "changed" shows that parenthesised variables are read at run time, not when the item is
        // parsed.
        var late = new LogicItem("store _r (_w)");
        L("store _w changed");
        Run(late);
        Assert.Equal("changed", V("_r"));
    });

    [Fact]
    public void Control_flow_commands_pick_branches_wrap_switches_and_loop() => Isolated.Run(() =>
    {
        Empty();
        // Switch wraps its index over the branch count and writes the wrapped value back: 4 over
        // three branches gives 1, so "b" runs, and dec _k from unset gives -1, which wraps to 2
        // and runs "c". Expand replaces _p's text "_q" with _q's value, "target".
        L("store _c 1",
          "if _c {store _if then} {store _if else}",
          "if _unset {store _if2 then} {store _if2 else}",
          "ifnot _c {store _ifnot ran}",
          "ifeq _c 2 {store _eq then} {store _eq else}",
          "ifgt _c 0.5 {store _gt then} {store _gt else}",
          "store _s 4", "switch _s {store _sw a} {store _sw b} {store _sw c}",
          "for 3 _i {cat _cat (_i) -}",
          "store _p _q", "store _q target", "expand _p",
          "add _n 2.5", "dec _d",
          "store _who bob", "subscope _who {store _who x;store _sub (_who)}",
          "dec _k", "switch _k {store _sw2 a} {store _sw2 b} {store _sw2 c}");
        Assert.Equal("then", V("_if"));
        Assert.Equal("else", V("_if2"));
        Assert.Null(V("_ifnot"));
        Assert.Equal("else", V("_eq"));
        Assert.Equal("then", V("_gt"));
        Assert.Equal("b", V("_sw"));
        Assert.Equal("1", V("_s"));
        // The loop counts from 0 to 2 and each pass appends the counter and a dash.
        Assert.Equal("0-1-2-", V("_cat"));
        Assert.Equal("target", V("_p"));
        Assert.Equal(2.5f, GameState.retrf("_n"));
        Assert.Equal("-1", V("_d"));
        // The store of "x" inside the subscope does not change what (_who) reads there, so _sub
        // gets the outer "bob".
        Assert.Equal("bob", V("_sub"));
        Assert.Equal("c", V("_sw2"));
        Assert.Equal("2", V("_k"));
    });

    [Fact]
    public void Blocks_run_dynamic_code_anew_and_break_or_an_unknown_command_stops_the_list() => Isolated.Run(() =>
    {
        Empty();
        L("store _code \"inc _z\"");
        // The same item runs twice with different _code, so "do" rereads its text each time: inc
        // gives 1, then add 5 gives 6.
        var dyn = new LogicItem("do (_code)");
        Run(dyn);
        L("store _code \"add _z 5\"");
        Run(dyn);
        Assert.Equal("6", V("_z"));
        // A break ends the block and also the rest of the list, so neither _after nor the
        // following _next is stored.
        L("do {store _before 1;break;store _after 1}", "store _next 1");
        Assert.Equal("1", V("_before"));
        Assert.Null(V("_after"));
        Assert.Null(V("_next"));
        // An unknown command stops the list as a break does.
        L("frobnicate 1", "store _unk 1");
        Assert.Null(V("_unk"));
    });

    [Fact]
    public void Delay_runs_its_block_later_while_the_list_goes_on() => Isolated.Run(() =>
    {
        Empty();
        // The list goes on past both delays: a block with no time runs on the next frame and the
        // 0.5 one later, so the text grows "a", "ab", "abc".
        L("delay 0.5 {cat _o c}", "delay {cat _o b}", "cat _o a");
        Assert.Equal("a", V("_o"));
        EngineHost.Frame();
        Assert.Equal("ab", V("_o"));
        EngineHost.RunSeconds(0.5f);
        Assert.Equal("abc", V("_o"));
    });

    [Fact]
    public void Random_addons_pick_choices_draw_percent_chances_and_ranges() => Isolated.Run(() =>
    {
        Empty();
        // Thirty picks are expected to hit every choice. The 50 percent draw stores 0 or 1, so 200
        // draws should sum near 100, and a 100 percent chance always runs its block.
        L("for 30 _i {random.pick _p a b c;cat _all (_p);random.pick {cat _bl x} {cat _bl y}}",
          "for 200 _i {random _t 50;add _sum (_t)}", "random 100 {store _r 1}");
        Assert.Equal("abc", string.Concat(V("_all").Distinct().OrderBy(c => c)));
        Assert.Equal("xy", string.Concat(V("_bl").Distinct().OrderBy(c => c)));
        Assert.InRange(GameState.retrf("_sum"), 70, 130);
        Assert.Equal("1", V("_r"));
        var one = new List<float>();
        for (int i = 0; i < 40; i++)
        {
            // One bound draws from 0 to 5 and two bounds from 2 to 3; over 40 draws the one-bound
            // values should reach below 1 and above 4.
            L("random.floatrange _f 5", "random.floatrange _g 2 3");
            one.Add(GameState.retrf("_f"));
            Assert.InRange(GameState.retrf("_g"), 2, 3);
        }
        Assert.InRange(one.Min(), 0, 1);
        Assert.InRange(one.Max(), 4, 5);
    });

    [Fact]
    public void Transform_addons_toggle_objects_and_send_messages() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        L("transform.setactive next 0");
        // GameObject.Find skips inactive objects, so the hidden one is reached through its
        // parent's transform.
        Assert.False(GameObject.Find("holo").transform.Find("next").gameObject.activeSelf);
        L("transform.setactive next 1", "transform.sendmesg level-info display \"A B\"");
        Assert.True(GameObject.Find("next").activeSelf);
        Assert.Equal("A B", GameObject.Find("level-info").GetComponent<TextMesh>().text);
    });

    [Fact]
    public void A_logic_file_folds_multi_line_events_and_the_level_file_comes_before_common() => Isolated.Run(() =>
    {
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "logic_logic-test.txt");
        // The file is written under Resources before the scene named "logic-test" loads and is
        // removed in the finally block. Items record zero-based line indexes: "store _lvl 1" is
        // index 1 and "inc _z" index 13. Lines starting with "#" or "//" are dropped, the "do
        // {...}" block over four lines folds into one item, and "stray 1", after a blank line with
        // no "%" header, is not expected to become an event.
        File.WriteAllText(file, "%system:startup\nstore _lvl 1\n\n%fold\n# note\ndo {\ninc _y;\ninc _y\n}\n// note\ninc _y;\n\n%next\ninc _z\n\nstray 1\n");
        try
        {
            Empty("logic-test");
            EngineHost.Run(LogicFileReader.INIT);
        }
        finally { File.Delete(file); }
        LogicItem[] startup = LogicItem.at("%system:startup");
        Assert.Equal("logic_logic-test:1:store _lvl 1", startup[0].getSrc());
        // The level file's item comes first and the common file's items for the same event follow.
        Assert.True(startup.Length > 1 && startup.Skip(1).All(i => i.getSrc().StartsWith("logic_common:")));
        Assert.Equal(2, LogicItem.at("%fold").Length);
        Assert.Equal("logic_logic-test:13:inc _z", Assert.Single(LogicItem.at("%next")).getSrc());
        EngineHost.Run(() => LogicItem.process("%fold"));
        // Running %fold gives 3 because the folded block increments twice and the separate line
        // once.
        Assert.Equal("3", V("_y"));
        Assert.DoesNotContain(LogicFileReader.getKeys(), k => k.Contains("stray"));
    });

    // ---- helpers of the engine side ----

    [Fact]
    public void Utils_parse_numbers_flags_ids_enums_and_hashes() => Isolated.Run(() =>
    {
        // atoi reads a leading integer and stops at the first other character, so "3.7" gives 3,
        // while text with no digits and null give 0.
        Assert.Equal(12, "12abc".atoi());
        Assert.Equal(-7, " -7".atoi());
        Assert.Equal(3, "3.7".atoi());
        Assert.Equal(0, "abc".atoi());
        Assert.Equal(0, ((string)null).atoi());
        Assert.Equal(1.5f, UTILS.atof("1.5s"));
        Assert.Equal(-0.5f, UTILS.atof("-.5"));
        Assert.Equal(100f, UTILS.atof("1e2"));
        // The comma is not a decimal separator here, so parsing stops at it and "1,5" reads as 1.
        Assert.Equal(1f, UTILS.atof("1,5"));
        Assert.Equal(0f, UTILS.atof("x"));
        // Any nonzero number is true, matching is case-insensitive for "TRUE", and words such as
        // "yes" are false.
        Assert.True(UTILS.atob("TRUE") && UTILS.atob("1") && UTILS.atob("0.5"));
        Assert.False(UTILS.atob("false") || UTILS.atob("0") || UTILS.atob("yes") || UTILS.atob(null));
        // Ids are trimmed and lowercased, apostrophes dropped and spaces turned to dashes; a
        // leading "$" and the characters "%", ":" and ">" are kept, while a "$" inside the text is
        // dropped.
        Assert.Equal("killem-all", UTILS.toIdString(" KILL'EM ALL"));
        Assert.Equal("$hello-world", UTILS.toIdString("$Hello World"));
        Assert.Equal("%a:b>c", UTILS.toIdString("%a:b>c"));
        Assert.Equal("ab", UTILS.toIdString("a$b"));
        foreach (string s in new[] { "KILL'EM ALL", "$Hello World", "#a b" })
            Assert.Equal(UTILS.toIdString(s), UTILS.toIdString(UTILS.toIdString(s)));
        Assert.Equal(DIRECTION.WEST, UTILS.ParseEnum<DIRECTION>("west"));
        Assert.Throws<ArgumentException>(() => UTILS.ParseEnum<DIRECTION>("nowhere"));
        Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", UTILS.SH1Hash("abc"));
        // The range test includes its bound: the point is exactly 5 away, so 5 passes and 4.9
        // fails.
        Assert.True(UTILS.isinrange(Vector3.zero, new Vector3(3, 4, 0), 5));
        Assert.False(UTILS.isinrange(Vector3.zero, new Vector3(3, 4, 0), 4.9f));
        Empty();
        EngineHost.Run(() =>
        {
            var from = new GameObject("from").transform;
            var to = new GameObject("to").transform;
            // A yaw of 90 faces +x, and the target at (1, 0, -1) lies 45 degrees off that heading;
            // the angle is compared to 3 decimals.
            from.eulerAngles = new Vector3(0, 90, 0);
            to.position = new Vector3(1, 0, -1);
            Assert.Equal(45f, UTILS.getTransformsAngle(from, to), 3);
        });
    });

    [Fact]
    public void Positions_step_reverse_subtract_key_dictionaries_and_map_to_the_world() => Isolated.Run(() =>
    {
        Position o = Position.from(1, 2, 3);
        // Steps map NORTH/SOUTH to x, WEST/EAST to y and UP/DOWN to z, with WEST moving +y and
        // EAST -y.
        Assert.Equal(Position.from(2, 2, 3), o + DIRECTION.NORTH);
        Assert.Equal(Position.from(0, 2, 3), o + DIRECTION.SOUTH);
        Assert.Equal(Position.from(1, 3, 3), o + DIRECTION.WEST);
        Assert.Equal(Position.from(1, 1, 3), o + DIRECTION.EAST);
        Assert.Equal(Position.from(1, 2, 4), o + DIRECTION.UP);
        Assert.Equal(Position.from(1, 2, 2), o + DIRECTION.DOWN);
        foreach (DIRECTION d in DIRECTIONExt.ALL)
        {
            Assert.Equal(o, o + d + d.reverse());
            Assert.True(((o + d) - o).isDirection());
            Assert.Equal(d, ((o + d) - o).toDirection());
        }
        Assert.Equal(Position.from(-1, 1, 0), Position.from(0, 3, 3) - o);
        Assert.False(Position.from(1, 1, 0).isDirection());
        Assert.Throws<ArgumentException>(() => Position.from(2, 0, 0).toDirection());
        // Positions made separately must match as dictionary keys, so equality and hashing go by
        // value.
        var seen = new Dictionary<Position, int> { [o] = 1, [Position.from(-1, 0, 0)] = 2 };
        Assert.Equal(1, seen[Position.from(1, 2, 3)]);
        Assert.Equal(2, seen[Position.from(0, 0, 0) + DIRECTION.SOUTH]);
        Assert.False(seen.ContainsKey(Position.from(3, 2, 1)));
        Assert.True(o != Position.from(1, 2, 4) && !o.Equals(null));
        // From (1,2,3) towards (5,-4,3) one step moves one unit on each axis that differs, giving
        // (2,1,3).
        Assert.Equal(Position.from(2, 1, 3), Position.movetowards(o, Position.from(5, -4, 3), 1));
        Assert.Equal(new Vector3(-5, 8.1f, -6), o.toWorld());
        Assert.Equal("e", DIRECTION.EAST.NSEWUDSwitch("n", "s", "e", "w", "u", "d"));
        // A value outside the six directions returns the extra default argument.
        Assert.Equal("?", ((DIRECTION)9).NSEWUDSwitch("n", "s", "e", "w", "u", "d", "?"));
    });

    // ---- gestures ----

    [Fact]
    public void The_horizon_allows_looking_up_but_not_far_down_and_a_stare_needs_a_still_gaze() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        // Looking 60 up still counts as the horizon but not as the strict horizon; 30 down passes
        // and 50 down does not.
        var ap = Head("look 0 60");
        Assert.True(ap.islookinghorizon);
        Assert.False(ap.islookinghorizonstrictly);
        Assert.False(ap.isstaring);
        Head("look 0 -30");
        Assert.True(ap.islookinghorizon);
        Head("look 0 -50");
        Assert.False(ap.islookinghorizon);
        // A 2-degree shift after 0.2 seconds still counts as a still gaze, so the stare is
        // expected.
        Head("look 0 10", "wait 0.2", "look 2 10");
        Assert.True(ap.islookinghorizonstrictly);
        Assert.True(ap.isstaring);
    });

    [Fact]
    public void A_held_head_roll_past_the_threshold_counts_and_high_z_widens_it() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        // With no flick detection a roll of 20 either way counts at once, 5 does not, and 12 does.
        var ap = Head("look 0 0 20");
        Assert.True(ap.islhead);
        Head("look 0 0 -20");
        Assert.True(ap.isrhead && !ap.islhead);
        Head("look 0 0 5");
        Assert.False(ap.islhead || ap.isrhead);
        Head("look 0 0 12");
        Assert.True(ap.islhead);
        EngineHost.Run(() => AxisProcessor.setHighZ(true));
        // Levelling first clears the earlier roll; with high z on, the same roll of 12 no longer
        // counts.
        Head("look 0 0 0", "look 0 0 12");
        Assert.False(ap.islhead);
    });

    [Fact]
    public void Flicks_are_seen_only_with_flick_detection_on_and_only_when_quick() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        // Flick detection starts off, so the first flick sets no tilt; it is turned on by storing
        // the parameter and applying it.
        var ap = Head("flick left");
        Assert.False(ap.islefttilt);
        L("store __INPUT_USE_FLICK 1", "parameter:apply __INPUT_USE_FLICK");
        Head("flick left");
        Assert.True(ap.islefttilt);
        // A tilt lasts one frame and is cleared by the next.
        Head("frames 1");
        Assert.False(ap.islefttilt);
        Head("flick right");
        Assert.True(ap.isrighttilt);
        // With flicks on, a held roll is not counted after 0.3 seconds but is after 0.8, so a slow
        // roll is not mistaken for a flick.
        Head("look 0 0 30", "wait 0.3");
        Assert.False(ap.islhead);
        Head("wait 0.5");
        Assert.True(ap.islhead);
        Head("look 0 0 0");
        Assert.False(ap.islefttilt);
    });
}
