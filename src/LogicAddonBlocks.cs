/*
 * Turns parsed script commands about blocks into work handed to source.def as closures; parse
 * itself runs none of them. Blocks and variables are mostly resolved while parsing, and the
 * closure does only the change. Named bags of block names sit in a static dictionary shared by
 * every instance. init must run before any parse, and a bag must be parsed before the commands
 * that name it, because bag membership is tested while parsing. A command aimed at a bag is
 * rewritten once per member and fed back through LogicItem.process.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class LogicAddonBlocks : ILogicAddon {
  protected LogicItem source;
  /// <summary>
  /// Maps a bag name to its member block names; it is static, so init on any instance resets it for
  /// all.
  /// </summary>
  static Dictionary<string, List<string>> bags;
  public LogicAddonBlocks(){}

  public void init (){
    bags = new Dictionary<string, List<string>> ();
  }

  /// <summary>
  /// vars[0] is the keyword; a keyword with no branch here registers nothing and reports nothing.
  /// </summary>
  public void parse (LogicItem source, string[] vars) {
    this.source = source;
    if (vars[0].Equals ("constraint")) {
      constraint (vars);
    } else if (vars[0].Equals ("bag")){
      bag (vars);
    } else if (vars[0].Equals ("block-nav")){
      navigate (vars);
    } else if (vars[0].Equals ("block-prop")) {
      property (vars);
    } else if (vars [0].Equals ("occlusion-pass")) {
      source.def (() => {
        TITSGameBlock.applyOcclusion ();
      });
    } else if (vars [0].Equals ("unocclude")) {
      source.def (() => {
        TITSGameBlock.removeOcclusion ();
      });
    } else if (vars [0].Equals ("player-moved")) {
      source.def (() => {
        TITSPlayer.instance.onPlayerMoved ();
      });
    } else if (vars [0].Equals ("random-pass")) {
      source.def (() => {
        RandomManager.randomize ();
      });
    } else if (vars [0].Equals ("lastlog")) {
      // The count token is resolved now, but it is read as an int only when the closure runs; the
      // result is stored under the raw text of vars[1].
      var v = Variable.prefetch(vars[2]);
      source.def (() => {
        GameState.store(
          vars[1], 
          TITSGame.last(v.asInt())); 
      });
    } else if (vars[0].Equals("show-action-info")) {
      source.def(()=>{
        TITSActionInfo.enable();
      });
    }
  }

  /// <summary>
  /// The name is registered at once, so later commands can test for it, but members are appended
  /// only when the closure runs; running it twice appends every member again. A repeated bag name
  /// makes Dictionary.Add throw ArgumentException.
  /// </summary>
  void bag (string[] vars){
    var bag = new List<string> ();
    bags.Add (Variable.prefetch (vars [1]).asString (), bag);
    source.def (() => {
      for (int i = 2; i<vars.Length; i++) {
        bag.Add (Variable.prefetch (vars [i]).asString ());
      }
    });
  }

  /// <summary>
  /// A bag in vars[1] takes priority over the property name. An unknown property name registers
  /// nothing.
  /// </summary>
  void property (string[] vars) {
    if (bags.ContainsKey (Variable.prefetch (vars [1]).asString ())){
      source.def (bagtologic (vars));
    } else if ("posit".Equals (vars [2])) {
      var b = findblock (Variable.prefetch (vars, 1));
      var v = Variable.prefetch (vars [3]);
      source.def (() => {
        b.addPosit (v.asString ());
      });
    } else if("span".Equals(vars[2])){
      var b = findblock (Variable.prefetch (vars, 1));
      var v = Variable.prefetch (vars [3]);
      source.def(()=>{
        b.span = v.asBool();
      });
    } else if("decor".Equals(vars[2])){
      var b = findblock (Variable.prefetch (vars, 1));
      var v = Variable.prefetch (vars [3]);
      source.def(()=>{
        b.decor = v.asBool();
      });
    }
  }

  /// <summary>
  /// Members are read from the bag when the closure runs. Each member gives a new command line:
  /// every token followed by a space, with token 1 replaced by the quoted member. For example, vars
  /// ["block-nav","row","north","open"] with bag row = [a, b] yields block-nav "a" north open, then
  /// the same line for b.
  /// </summary>
  Action bagtologic(string[] vars){
    var bagName = Variable.prefetch (vars [1]);
    return () => {
      foreach (var v in bags[bagName.asString()]) {
        var local = string.Empty; 
        for (int i = 0; i < vars.Length; i ++){
          if (i==1) local += "\"" + v + "\"";
          else local += vars [i];
          local += " ";
        }
        LogicItem.process (source.gen (this, local));
      }
    };
  }

  /// <summary>
  /// GameObject.Find returns null for an unknown name, and GetComponent then throws
  /// NullReferenceException.
  /// </summary>
  static TITSBlock findblock (Variable v) {
    return GameObject.Find (v.asString ()).GetComponent<TITSBlock> ();
  }

  /// <summary>
  /// The block is found at parse time, but direction and nav value stay text until the closure
  /// runs, where UTILS.ParseEnum converts them.
  /// </summary>
  void navigate (string[] vars){
    var bvari = Variable.prefetch (vars [1]);
    var bdir = Variable.prefetch (vars [2]);
    var bval = Variable.prefetch (vars [3]);
    if (bags.ContainsKey (bvari.asString ())) {
      source.def (this.bagtologic (vars));
    } else {
      var block = GameObject.Find (bvari.asString ()).GetComponent<TITSBlock> ();
      source.def (() => {
        TITSBlock.BLOCK_DIRECTION dir = UTILS.ParseEnum<TITSBlock.BLOCK_DIRECTION>(bdir.asString ());
        TITSBlock.BLOCK_NAV val = UTILS.ParseEnum<TITSBlock.BLOCK_NAV>(bval.asString());
        block.setNav (dir, val);
      });
    }
  }

  /// <summary>
  /// Forms are tested in this order: propagate or clear in token 1 act on all blocks, "X clear"
  /// clears one block or bag, and four-token forms either set a constraint kind or link two blocks
  /// as peers. Since token 1 is tested first, a block named propagate or clear is read as the
  /// keyword.
  /// </summary>
  void constraint (string[] vars) {
    if ("propagate".Equals (vars [1])) {
      source.def (() => {
        foreach (var b in TITSBlock.AllBlocks ()) {
          b.prepare ();          
        }
        TITSBlock.postprepare ();
      });
    } else if ("clear".Equals (vars [1])) {
      source.def (() => {
        TITSBlock.init();
        foreach (var b in TITSBlock.AllBlocks ()) {
          b.clear ();
        }
      });
    } else if ("clear".Equals (vars [2])) {
      var variable = Variable.prefetch (vars [1]);
      if (bags.ContainsKey (variable.asString ())){
        source.def (bagtologic (vars));
      } else {
        var b1 = GameObject.Find (variable.asString ()).GetComponent<TITSBlock> ();
        source.def (() => {
          b1.clear ();
        });
      }
    } else if (vars.Length == 4) {
      var variable = Variable.prefetch (vars [1]);
      // A bag here is expanded per member, and each expanded line then reaches the single-block
      // branch below.
      if ( bags.ContainsKey (variable.asString ()) && 
        ( "any".Equals (vars [3]) || "empty".Equals (vars [3]) || "blocksoft".Equals (vars [3]) || "block".Equals (vars [3]))) {
        source.def (bagtologic (vars));
      } else if (!bags.ContainsKey (variable.asString ()) && 
        ( "any".Equals (vars [3]) || "empty".Equals (vars [3]) || "blocksoft".Equals (vars [3]) || "block".Equals (vars [3]))) {
        var b1 = GameObject.Find (Variable.prefetch (vars [1]).asString ()).GetComponent<TITSBlock> ();
        if ("any".Equals (vars [3])) constraint(b1,vars[2], TITSBlock.BLOCK_CONSTRAINT.ANY);
        else if ("empty".Equals (vars [3])) constraint(b1,vars[2], TITSBlock.BLOCK_CONSTRAINT.EMPTY);
        else if ("block".Equals (vars [3])) constraint(b1,vars[2], TITSBlock.BLOCK_CONSTRAINT.BLOCK);
        else if ("blocksoft".Equals (vars [3])) constraint(b1,vars[2], TITSBlock.BLOCK_CONSTRAINT.BLOCKSOFT);
      } else { 
        // Token 3 names a second block or bag. With bags on both sides, A = [a1, a2] and B = [b1]
        // turn "constraint A north B" into constraint "a1" north "b1" and constraint "a2" north
        // "b1".
        var vvariable = Variable.prefetch (vars [3]);
        if (bags.ContainsKey (variable.asString ()) && bags.ContainsKey (vvariable.asString ())) {
          source.def (() => {
            foreach (var s in bags[variable.asString()]) {
              foreach (var t in bags[vvariable.asString()]) {
                LogicItem.process (
                    source.gen (this, 
                    string.Format ("constraint \"{0}\" {1} \"{2}\"", s, vars[2], t)));
              }
            }
          });
        } else if (bags.ContainsKey (variable.asString ())){
          source.def (bagtologic (vars));
        } else if (bags.ContainsKey (vvariable.asString ())){
          // Only the right side is a bag, so each member becomes token 3 while token 1 keeps its
          // resolved name.
          source.def (() => {
            foreach (var s in bags[vvariable.asString()]) {
              LogicItem.process (
              source.gen (this, 
                  string.Format ("constraint \"{0}\" {1} \"{2}\"", variable.asString(), vars[2], s)));
            }
          });
        } else {
          var v1 = Variable.prefetch (vars [1]).asString ();
          var v2 = Variable.prefetch (vars [3]).asString ();
          var b1go = GameObject.Find (v1);
          var b2go = GameObject.Find (v2);
          if (b1go == null) LogicItem.Error ("block is null: " + v1);
          else if (b2go == null) {
            source.error ("block is null: " + v2);
            Debug.Log(UTILS.ArrayToString(vars));
          }
          // If either object is missing, nothing is handed to source.def and the pair stays
          // unlinked.
          if (b1go == null || b2go == null) return;
          var b1 = b1go.GetComponent<TITSBlock> ();
          var b2 = b2go.GetComponent<TITSBlock> ();
          if (b1 == null) LogicItem.Error ("block is not a block: " + v1);
          else if (b2 == null) LogicItem.Error ("block is not a block " + v2);
          // Each link is written on both blocks on opposite sides: "a north b" adds b to a's north
          // peers and a to b's south peers.
          source.def (() => {
            if ("north".Equals (vars [2])) {
              addconstraint (ref b1.n_peers, b2);
              addconstraint (ref b2.s_peers, b1);
            } else if ("south".Equals (vars [2])) {
              addconstraint (ref b1.s_peers, b2);
              addconstraint (ref b2.n_peers, b1);
            } else if ("east".Equals (vars [2])) {
              addconstraint (ref b1.e_peers, b2);
              addconstraint (ref b2.w_peers, b1);
            } else if ("west".Equals (vars [2])) {
              addconstraint (ref b1.w_peers, b2);
              addconstraint (ref b2.e_peers, b1);
            }  else if ("up".Equals (vars [2])) {
              addconstraint (ref b1.u_peers, b2);
              addconstraint (ref b2.d_peers, b1);
            } else if ("down".Equals (vars [2])) {
              addconstraint (ref b1.d_peers, b2);
              addconstraint (ref b2.u_peers, b1);
            } else {
              Debug.LogError ("Unknown direction:"+vars[2]);
            }
          });
        }
      }
    } else {
      source.warning ("unknown constraint command: " + vars[1]);
    }
  }

  /// <summary>
  /// The array is rebuilt one longer on each call; null counts as empty, and a peer added twice
  /// appears twice.
  /// </summary>
  void addconstraint(ref TITSBlock[] peers, TITSBlock b2) {
    List<TITSBlock> list;
    if (peers == null) list = new List<TITSBlock>();
    else list = new List<TITSBlock>(peers);
    list.Add(b2);
    peers = list.ToArray();
  }

  /// <summary>
  /// An unknown direction registers nothing and reports nothing.
  /// </summary>
  void constraint(TITSBlock b, string dir, TITSBlock.BLOCK_CONSTRAINT c) {
    if ("north".Equals (dir)) {
      source.def (() => {
        b.n_constraint = c;
      });
    } else if ("south".Equals (dir)) {
      source.def (() => {
        b.s_constraint = c;
      });
    } else if ("east".Equals (dir)) {
      source.def (() => {
        b.e_constraint = c;
      });
    } else if ("west".Equals (dir)) {
      source.def (() => {
        b.w_constraint = c;
      });
    } else if ("up".Equals (dir)) {
      source.def (() => {
        b.u_constraint = c;
      });
    } else if ("down".Equals (dir)) {
      source.def (() => {
        b.d_constraint = c;
      });
    }
  }

}
